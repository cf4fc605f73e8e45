/*
 * Plain data object sent through the messenger when display units change; it holds the etu flag,
 * the per-frequency flag and the fc value.
 */
using GalaSoft.MvvmLight.Messaging;

namespace SymeRex.Messages
{
    public class UnitChangedMessage
    {
        public bool     IsEtuActivated              { get; set; }
        public bool     IsEPerFrequencyActivated    { get; set; }
        /// <summary>
        /// Integer fc value that goes with the per-frequency unit setting.
        /// </summary>
        public int      Fc                          { get; set; }

        /// <summary>
        /// The isPerFrequency argument is stored in IsEPerFrequencyActivated; all three values
        /// remain settable after construction.
        /// </summary>
        public UnitChangedMessage(bool isEtuActivated, bool isPerFrequency,  int fc)
        {
            IsEtuActivated              = isEtuActivated;
            IsEPerFrequencyActivated    = isPerFrequency;
            Fc                          = fc;
        }
    }
}
