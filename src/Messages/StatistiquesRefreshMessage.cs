/*
 * Messenger notification with no content of its own that asks receivers to refresh the statistics.
 */
using GalaSoft.MvvmLight.Messaging;

namespace SymeRex.Messages
{
    public class StatistiquesRefreshMessage : NotificationMessage
    {
        /// <summary>
        /// The parameterless form sends an empty notification string, so receivers can react to the
        /// message type alone.
        /// </summary>
        public StatistiquesRefreshMessage() : this(string.Empty)
        { }
        /// <summary>
        /// The overloads below also let the sender, and optionally a target, be passed to the base
        /// message.
        /// </summary>
        public StatistiquesRefreshMessage(string notification) : 
            base(notification)
        { }
        public StatistiquesRefreshMessage(object sender, string notification) :
            base(sender, notification)
        { }
        public StatistiquesRefreshMessage(object sender, object target, string notification) :
            base(sender, target, notification)
        { }
    }
}
