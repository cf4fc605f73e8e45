using GalaSoft.MvvmLight.Messaging;

namespace SymeRex.Messages
{
    /// <summary>
    /// A timeline's display position moving from OldValue to NewValue; receivers act only when
    /// PropertyName is "Order".
    /// </summary>
    public class TimelineLinePositionChangeMessage : PropertyChangedMessage<int>
    {
        public TimelineLinePositionChangeMessage(int oldValue, int newValue, string propertyName)
            : base(oldValue, newValue, propertyName)
        {
        }
    }
}
