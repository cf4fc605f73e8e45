namespace SymeRex.Controls
{
    /// <summary>
    /// enum used to represent the statistiques Etutime
    /// </summary>
    public enum Timeunit
    {
        /// <summary>
        /// Explicit values fix each unit's number, so any stored or mapped values stay stable if
        /// members are reordered.
        /// </summary>
        Ns = 0,
        Clk = 1,
        Etu = 2,
        PerFc = 3
    }
}
