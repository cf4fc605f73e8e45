// Stand-in for DecodeUtils.Events.CEvent of the outside DecodeUtils library: a decoded frame with
// its error status.
using DecodeUtils.Enums;

namespace DecodeUtils.Events
{
    public class CEvent : CEventBase
    {
        public EErrorCode Status { get; set; }
    }
}
