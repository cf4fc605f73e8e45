// Stand-in for the timings of DecodeUtils.Events of the outside DecodeUtils library: measured
// times of an event, keyed by name (e.g. "FDT PCD to PICC", "tFSOFF"), in nanoseconds.
using System.Collections.Generic;

namespace DecodeUtils.Events
{
    public class CEventTiming
    {
        public CEventTiming()
        {
            TimingsDetails = new Dictionary<string, CTimingDetail>();
            TimingShortLabel = string.Empty;
        }

        /// <summary>Short text drawn next to the event, e.g. "FDT 86400 ns".</summary>
        public string TimingShortLabel { get; set; }

        public Dictionary<string, CTimingDetail> TimingsDetails { get; set; }
    }

    public class CTimingDetail
    {
        public CTimingDetail(double timingValue)
        {
            TimingValue = timingValue;
        }

        public double TimingValue { get; set; }
    }
}
