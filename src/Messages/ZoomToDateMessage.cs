using GalaSoft.MvvmLight.Messaging;

namespace SymeRex.Messages
{
    /// <summary>
    /// Content is the date (ns) the viewport is centred on.
    /// </summary>
    public class ZoomToDateMessage : GenericMessage<double>
    {
        public ZoomToDateMessage(double date)
            : base(date)
        {
        }
    }
}
