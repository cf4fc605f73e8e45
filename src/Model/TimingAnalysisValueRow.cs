/*
 * A timing analysis row with statistics for one measure: a total, a display color, the minimum and
 * maximum each with the date it occurred, the average and the unit. The name goes to the base row.
 */
using System;
using System.Windows.Media;

namespace SymeRex.Model
{
    public class TimingAnalysisValueRow : TimingAnalysisRow
    {
        public TimingAnalysisValueRow(String name, int total, Color color, Double min, double minDate, Double avg, Double max, double maxDate, String unit)
            : base(name)
        {
            Total = total;
            Color = color;
            Min = min;
            MinDate = minDate;
            Avg = avg;
            Max = max;
            MaxDate = maxDate;
            Unit = unit;
        }

        public int Total { get; set; }
        public Color Color { get; set; }
        public Double Min { get; set; }
        public Double MinDate { get; set; }
        public Double Avg { get; set; }
        public Double Max { get; set; }
        public Double MaxDate { get; set; }
        public String Unit { get; set; }
    }
}
