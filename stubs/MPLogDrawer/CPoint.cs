// Stand-in for MPLogDrawer.CPoint of the outside MPLogDrawer library: one point of a low-level
// series (date, value, date in ETU).
namespace MPLogDrawer
{
    public class CPoint
    {
        public CPoint(double xValue, double yValue, double etuValue)
        {
            XValue = xValue;
            YValue = yValue;
            EtuValue = etuValue;
        }

        public double XValue { get; set; }
        public double YValue { get; set; }

        /// <summary>The date in ETU; 0 when the trace gives no clock to convert with.</summary>
        public double EtuValue { get; set; }

        /// <summary>The sample's title (e.g. "3.57 MHz" on the clock series).</summary>
        public string Title { get; set; }

        public byte OtherIndication { get; set; }
        public byte Sender { get; set; }
        public bool IsError { get; set; }
    }
}
