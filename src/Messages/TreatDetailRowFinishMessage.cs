/*
 * Messenger notification with no content of its own, used to signal that processing of detail rows
 * has finished.
 */
using GalaSoft.MvvmLight.Messaging;

namespace SymeRex.Messages
{

    internal class TreatDetailRowFinishMessage : NotificationMessage
    {
        /// <summary>
        /// Only the notification string is set; the other overloads also forward a sender and a
        /// target.
        /// </summary>
        public TreatDetailRowFinishMessage(string notification) : 
            base(notification)
        { }
        public TreatDetailRowFinishMessage(object sender, string notification) :
            base(sender, notification)
        { }
        public TreatDetailRowFinishMessage(object sender, object target, string notification) :
            base(sender, target, notification)
        { }
    }
}
