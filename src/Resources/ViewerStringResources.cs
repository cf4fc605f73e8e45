namespace SymeRex.Resources
{
    /// <summary>
    /// Fixed strings that the viewer parts compare with one another rather than show.
    /// </summary>
    public static class ViewerStringResources
    {
        #region Constants

        /// <summary>
        /// Decoder (and protocol) name of the marker that closes a decoding, so every part that
        /// receives the events can tell the end from a real protocol.
        /// </summary>
        public const string EndOfDecoding = "End of decoding";

        #endregion
    }
}
