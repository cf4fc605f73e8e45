/*
 * Messenger notification that carries the EventDetailRowViewModel selected in the detail grid,
 * tagged with a string that receivers compare.
 */
using GalaSoft.MvvmLight.Messaging;
using SymeRex.ViewModel;

namespace SymeRex.Messages
{
    public class DetailGridRowChangedMessage : NotificationMessage<EventDetailRowViewModel>
    {
        /// <summary>
        /// Receivers compare the notification text with this value to tell a selection change in
        /// the detail grid from other notifications.
        /// </summary>
        public const string SelectionChangedFromDetailGrid  = "DetailGridSelectionChanged";

        public DetailGridRowChangedMessage(EventDetailRowViewModel content, string notification) : 
            base(content, notification)
        { }
        /// <summary>
        /// These overloads add the sender, and optionally the target, and pass them unchanged to
        /// the base message.
        /// </summary>
        public DetailGridRowChangedMessage(object sender, EventDetailRowViewModel content, string notification) :
            base(sender, content, notification)
        { }
        public DetailGridRowChangedMessage(object sender, object target, EventDetailRowViewModel content, string notification) :
            base(sender, target, content, notification)
        { }
    }
}
