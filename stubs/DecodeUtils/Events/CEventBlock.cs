// Stand-in for DecodeUtils.Events.CEventBlock of the outside DecodeUtils library: a batch of
// events one decoder hands to its output strategy.
using System.Collections.Generic;

namespace DecodeUtils.Events
{
    public class CEventBlock
    {
        public CEventBlock()
        {
            EventList = new List<CEventBase>();
        }

        public string DecoderName { get; set; }

        /// <summary>Series name when it differs from the decoder name; null otherwise.</summary>
        public string LineName { get; set; }

        public EDecoderType BlockType { get; set; }

        /// <summary>0, 1, 2... in sending order; -1 marks the end of a decoder's output.</summary>
        public int NumberOfBlock { get; set; }

        /// <summary>Set on the last block a decoder sends for a trace.</summary>
        public bool IsLastBlock { get; set; }

        public List<CEventBase> EventList { get; set; }

        /// <summary>Display threshold of a low-level series; plain traces give none.</summary>
        public int? Thresholds { get; set; }

        /// <summary>True when the event dates are nanoseconds, as in every plain trace.</summary>
        public bool DateUnitIsNs()
        {
            return true;
        }
    }
}
