// Stand-in for DecodeUtils.Events.MPMLite.MpmLiteDetailedEvent of the outside DecodeUtils
// library: a plain copy of an event kept with the project's HighLevelData.
using System;

namespace DecodeUtils.Events.MPMLite
{
    [Serializable]
    public class MpmLiteDetailedEvent
    {
        public string ProtocolName { get; set; }
        public string EventType { get; set; }
        public string Sender { get; set; }
        public double EventDate { get; set; }
        public double EventDateEnd { get; set; }
        public byte[] Data { get; set; }
        public string Error { get; set; }
    }
}
