// Stand-in for DecodeUtils.CEventType of the outside DecodeUtils library: the name of an event's
// kind (e.g. "REQA", "I-Block", "SELECT"), used for grouping and filtering.
namespace DecodeUtils
{
    public class CEventType
    {
        public string EventType { get; set; }
    }
}
