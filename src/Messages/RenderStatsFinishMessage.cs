/*
 * Messenger notification with no content of its own, used to signal that rendering of statistics
 * has finished.
 */
using GalaSoft.MvvmLight.Messaging;

namespace SymeRex.Messages
{
    internal class RenderStatsFinishMessage : NotificationMessage
    {
        /// <summary>
        /// Only the notification string is set; the other overloads also forward a sender and
        /// optionally a target.
        /// </summary>
        public RenderStatsFinishMessage(string notification) : 
            base(notification)
        { }
        public RenderStatsFinishMessage(object sender, string notification) :
            base(sender, notification)
        { }
        public RenderStatsFinishMessage(object sender, object target, string notification) :
            base(sender, target, notification)
        { }
    }
}
