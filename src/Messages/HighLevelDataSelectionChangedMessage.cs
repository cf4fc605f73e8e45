using GalaSoft.MvvmLight.Messaging;
using LodAlg.LodObj;

namespace SymeRex.Messages
{
    /// <summary>
    /// Content is the newly selected element. The viewport moves to it only when IsMoveNeeded is
    /// set, and also scales to its duration when IsZoomNeeded is set.
    /// </summary>
    public class HighLevelDataSelectionChangedMessage : GenericMessage<CLodElement>
    {
        public bool IsMoveNeeded { get; set; }
        public bool IsZoomNeeded { get; set; }

        public HighLevelDataSelectionChangedMessage(CLodElement element, bool isMoveNeeded, bool isZoomNeeded)
            : base(element)
        {
            IsMoveNeeded = isMoveNeeded;
            IsZoomNeeded = isZoomNeeded;
        }
    }
}
