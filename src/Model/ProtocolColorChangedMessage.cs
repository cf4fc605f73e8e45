/*
 * A MVVM Light notification announcing a protocol color change, carrying the protocol's type name.
 */
using GalaSoft.MvvmLight.Messaging;

namespace SymeRex.Model
{
    public class ProtocolColorChangedMessage : NotificationMessage
    {
        public ProtocolColorChangedMessage(string name)
            : base(name)
        {

        }
    }
}
