// Stand-in for the pie chart control of the outside WPFControls library: the plainest control that
// shows the slices of a PieChartsViewModel (through its ItemTemplate) and shows them again each
// time the view model's NotifyRefresh announces new slices.
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WPFControls.Charts.ViewModels;

namespace WPFControls.Charts
{
    public class PieChart : ItemsControl
    {
        public static readonly DependencyProperty PieProperty =
            DependencyProperty.Register("Pie", typeof(PieChartsViewModel), typeof(PieChart), new PropertyMetadata(null, OnPieChanged));

        public PieChartsViewModel Pie
        {
            get { return (PieChartsViewModel)GetValue(PieProperty); }
            set { SetValue(PieProperty, value); }
        }

        private static void OnPieChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var chart = (PieChart)d;
            if (e.OldValue != null)
                ((PieChartsViewModel)e.OldValue).PropertyChanged -= chart.OnPieRefreshed;
            if (e.NewValue != null)
                ((PieChartsViewModel)e.NewValue).PropertyChanged += chart.OnPieRefreshed;
            chart.ShowSlices();
        }

        private void OnPieRefreshed(object sender, PropertyChangedEventArgs e)
        {
            // The view model may be refreshed from a worker thread.
            Dispatcher.BeginInvoke(new System.Action(ShowSlices));
        }

        private void ShowSlices()
        {
            // A copy, so the slices shown do not change under the control while they are rebuilt.
            ItemsSource = Pie == null ? null : Pie.PiesData.ToList();
        }
    }
}
