namespace SymeRex.ViewModel
{
    /// <summary>
    /// Sent when a trace load ends: FromSuperimpose tells whether two traces were loaded together,
    /// CorrectlyLoaded whether the load succeeded.
    /// </summary>
    public class LoadCompleteMessage
    {
        public bool FromSuperimpose { get; set; }
        public bool CorrectlyLoaded { get; set; }

        public LoadCompleteMessage(bool fromSuperimpose, bool correctlyLoaded)
        {
            FromSuperimpose = fromSuperimpose;
            CorrectlyLoaded = correctlyLoaded;
        }
    }
}
