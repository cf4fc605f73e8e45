// Stand-in for the low-level output of the outside DecodeUtils library: one sample of a low-level
// series (field, clock, etu, current...) that the entry decoder hands to the low-level drawer.
namespace DecodeUtils.Events
{
    internal class CSampleEvent : CEventBase
    {
        public string Series { get; set; }
        public double Value { get; set; }
        public string Title { get; set; }
    }
}
