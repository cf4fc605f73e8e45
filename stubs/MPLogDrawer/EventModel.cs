// Stand-in for MPLogDrawer.EventModel of the outside MPLogDrawer library: the low-level points that
// CMPLogDrawer gets from the trace being decoded, by series, until the viewer takes them.
using System.Collections.Generic;
using System.Linq;

namespace MPLogDrawer
{
    public static class EventModel
    {
        private static readonly object Lock = new object();
        private static readonly List<string> Keys = new List<string>();
        private static readonly Dictionary<string, List<CPoint>> Pending = new Dictionary<string, List<CPoint>>();

        static EventModel()
        {
            DateUnitIsNs = true;
        }

        /// <summary>Whether the point dates are nanoseconds.</summary>
        public static bool DateUnitIsNs { get; internal set; }

        /// <summary>Set once the entry decoder has sent its last block.</summary>
        public static bool IsDecodingEnded { get; internal set; }

        /// <summary>The series seen so far, in order of appearance.</summary>
        public static List<string> PointKeys()
        {
            lock (Lock)
                return Keys.ToList();
        }

        /// <summary>The points of the series added since the previous call (each point is given once).</summary>
        public static List<CPoint> GetPoints_Lod(string serieName)
        {
            lock (Lock)
            {
                List<CPoint> points;
                if (!Pending.TryGetValue(serieName, out points))
                    return new List<CPoint>();
                Pending[serieName] = new List<CPoint>();
                return points;
            }
        }

        internal static void Clear()
        {
            lock (Lock)
            {
                Keys.Clear();
                Pending.Clear();
                IsDecodingEnded = false;
            }
        }

        internal static void Add(string serieName, CPoint point)
        {
            lock (Lock)
            {
                List<CPoint> points;
                if (!Pending.TryGetValue(serieName, out points))
                {
                    Keys.Add(serieName);
                    points = new List<CPoint>();
                    Pending.Add(serieName, points);
                }
                points.Add(point);
            }
        }
    }
}
