// Stand-in for LodAlg.LodObj.CLodElement of the outside LodAlg library: what a lane draws, one
// event or level from Date to EndDate, or neighbours merged into one (Type _group).
using LodAlg.LodEnum;

namespace LodAlg.LodObj
{
    public class CLodElement
    {
        public ELodElementType Type { get; set; }

        public double Date { get; set; }

        public double EndDate { get; set; }

        public double Duration
        {
            get { return EndDate - Date; }
        }

        /// <summary>The value of a level; the lowest value of a group.</summary>
        public double MinValue { get; set; }

        /// <summary>The value of a level; the highest value of a group.</summary>
        public double MaxValue { get; set; }

        /// <summary>The title of the event or level; null for a group.</summary>
        public string Str { get; set; }

        /// <summary>The direction index of the sender; -1 for a group of several senders.</summary>
        public int Sender { get; set; }

        /// <summary>Whether the event (or one in the group) is in error.</summary>
        public bool IsError { get; set; }

        /// <summary>The short timing label of a high-level event; null for a group.</summary>
        public string HighLevelIntervalStr { get; set; }
    }
}
