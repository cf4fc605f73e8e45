using GalaSoft.MvvmLight.Messaging;

namespace SymeRex.Messages
{
    /// <summary>
    /// Sent when a protocol's visibility changes. A receiver that needs the protocol reads it from
    /// Sender, which is null when the message is built from the notification alone.
    /// </summary>
    public class ProtocolVisibilityChangedMessage : NotificationMessage
    {
        public const string ProtocolVisibilityChanged = "ProtocolVisibilityChanged";

        public ProtocolVisibilityChangedMessage(string notification)
            : base(notification)
        {
        }

        public ProtocolVisibilityChangedMessage(object sender, string notification)
            : base(sender, notification)
        {
        }
    }
}
