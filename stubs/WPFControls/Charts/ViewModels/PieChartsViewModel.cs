// Stand-in for WPFControls.Charts.ViewModels.PieChartsViewModel of the outside WPFControls
// library: the slices of one pie chart; NotifyRefresh tells a bound chart to redraw them.
using System.Collections.Generic;
using System.ComponentModel;

namespace WPFControls.Charts.ViewModels
{
    public class PieChartsViewModel : INotifyPropertyChanged
    {
        private readonly List<PieData> _piesData = new List<PieData>();

        public event PropertyChangedEventHandler PropertyChanged;

        public IList<PieData> PiesData
        {
            get { return _piesData; }
        }

        public void NotifyRefresh()
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs("PiesData"));
        }

        public void Cleanup()
        {
            _piesData.Clear();
            NotifyRefresh();
        }
    }
}
