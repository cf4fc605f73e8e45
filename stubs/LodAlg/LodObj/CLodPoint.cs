// Stand-in for LodAlg.LodObj.CLodPoint of the outside LodAlg library: one point of a lane, at a
// date (X, ns) with a value (Y) and the text shown for it.
namespace LodAlg.LodObj
{
    public class CLodPoint
    {
        public CLodPoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public CLodPoint(double x, double y, string str) : this(x, y)
        {
            Str = str;
        }

        public double X { get; private set; }

        public double Y { get; private set; }

        /// <summary>The title of the point.</summary>
        public string Str { get; set; }

        /// <summary>The direction index of the sender.</summary>
        public int Sender { get; set; }

        public bool IsError { get; set; }

        /// <summary>The short timing label of a high-level event.</summary>
        public string HighLevelIntervalStr { get; set; }
    }
}
