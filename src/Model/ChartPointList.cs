using LodAlg;
using LodAlg.LodObj;
using MPLogDrawer;

namespace SymeRex.Model
{
    /// <summary>
    /// The low-level points of one timeline, held in its level-of-detail data.
    /// </summary>
    public class ChartPointList
    {
        public CLodAlgorithm LodData { get; set; }

        /// <summary>
        /// Each point goes straight into LodData, so nothing waits for the last point of a
        /// decoding (flushData) to become visible.
        /// </summary>
        public void AddEvent(CPoint point, string title, bool flushData)
        {
            LodData.AddPoint(new CLodPoint(point.XValue, point.YValue, title)
            {
                Sender = point.Sender,
                IsError = point.IsError
            });
        }
    }
}
