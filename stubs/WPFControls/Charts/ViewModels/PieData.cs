// Stand-in for WPFControls.Charts.ViewModels.PieData of the outside WPFControls library: one
// slice of a pie chart (legend, share, label and colour).
using System.Windows.Media;

namespace WPFControls.Charts.ViewModels
{
    public class PieData
    {
        public PieData(string legend, double value, string title, Color color)
        {
            Legend = legend;
            Value = value;
            Title = title;
            Color = color;
        }

        public string Legend { get; private set; }

        public double Value { get; private set; }

        public string Title { get; private set; }

        public Color Color { get; private set; }
    }
}
