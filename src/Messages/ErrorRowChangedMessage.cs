using GalaSoft.MvvmLight.Messaging;
using SymeRex.Model.Statistiques;

namespace SymeRex.Messages
{
    /// <summary>
    /// Carries the selected EventError to whoever registers for this message type through the MVVM
    /// Light messenger.
    /// </summary>
    public class ErrorRowChangedMessage : NotificationMessage<EventError>
    {
        /// <summary>
        /// Notification text that receivers can compare to tell apart a selection change coming
        /// from the errors tab.
        /// </summary>
        public const string SelectionChangedFromErrorsTab  = "ErrorSelectionChanged";

        public ErrorRowChangedMessage(EventError content, string notification) : 
            base(content, notification)
        { }
        public ErrorRowChangedMessage(object sender, EventError content, string notification) :
            base(sender, content, notification)
        { }
        public ErrorRowChangedMessage(object sender, object target, EventError content, string notification) :
            base(sender, target, content, notification)
        { }
    }
}
