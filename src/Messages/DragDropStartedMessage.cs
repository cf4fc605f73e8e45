using GalaSoft.MvvmLight.Messaging;

namespace SymeRex.Messages
{
    /// <summary>
    /// Content is true when a cursor drag starts and false when it ends.
    /// </summary>
    public class DragDropStartedMessage : GenericMessage<bool>
    {
        public DragDropStartedMessage(bool started)
            : base(started)
        {
        }
    }
}
