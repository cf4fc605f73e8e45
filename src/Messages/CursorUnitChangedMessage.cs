namespace SymeRex.Messages
{
    /// <summary>
    /// Tells the cursors the unit flags and the fc value together, so each cursor reformats its
    /// date from one message. UnitChangedMessage carries the same for the other receivers.
    /// </summary>
    public class CursorUnitChangedMessage
    {
        public bool     IsEtuActivated              { get; set; }
        public bool     IsEPerFrequencyActivated    { get; set; }
        public int      Fc                          { get; set; }

        public CursorUnitChangedMessage(bool isEtuActivated, bool isPerFrequency, int fc)
        {
            IsEtuActivated              = isEtuActivated;
            IsEPerFrequencyActivated    = isPerFrequency;
            Fc                          = fc;
        }
    }
}
