/*
 * Messenger notification with no content of its own, used to signal that a render has finished.
 */
using GalaSoft.MvvmLight.Messaging;

namespace SymeRex.Messages
{
    internal class RenderFinishMessage : NotificationMessage
    {
        /// <summary>
        /// Only the notification string is set; the sender and target stay unset.
        /// </summary>
        public RenderFinishMessage(string notification) : 
            base(notification)
        { }
        public RenderFinishMessage(object sender, string notification) :
            base(sender, notification)
        { }
        public RenderFinishMessage(object sender, object target, string notification) :
            base(sender, target, notification)
        { }
    }
}
