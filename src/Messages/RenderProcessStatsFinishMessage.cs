/*
 * Messenger notification with no content of its own, used to signal that rendering of process
 * statistics has finished.
 */
using GalaSoft.MvvmLight.Messaging;

namespace SymeRex.Messages
{
    internal class RenderProcessStatsFinishMessage : NotificationMessage
    {
        /// <summary>
        /// Only the notification string is set; the overloads below also forward a sender and a
        /// target.
        /// </summary>
        public RenderProcessStatsFinishMessage(string notification) : 
            base(notification)
        { }
        public RenderProcessStatsFinishMessage(object sender, string notification) :
            base(sender, notification)
        { }
        public RenderProcessStatsFinishMessage(object sender, object target, string notification) :
            base(sender, target, notification)
        { }
    }
}
