using System.Collections.Generic;
using GalaSoft.MvvmLight.Messaging;
using SymeRex.ViewModel;

namespace SymeRex.Messages
{
    /// <summary>
    /// Content is the row asked for together with its related rows; the selected one is shown in
    /// a detail pane.
    /// </summary>
    public class DetailViewRequestedMessage : NotificationMessage<List<EventDetailRowViewModel>>
    {
        public DetailViewRequestedMessage(List<EventDetailRowViewModel> rows, string notification)
            : base(rows, notification)
        {
        }
    }
}
