// Stand-in for Xceed.Wpf.AvalonDock.Layout.LayoutPanel of the outside docking library: panes and
// panels side by side (Horizontal) or one above the other (Vertical).
using System.Windows.Controls;

namespace Xceed.Wpf.AvalonDock.Layout
{
    public class LayoutPanel : LayoutGroup<LayoutElement>
    {
        private Orientation _orientation;

        public Orientation Orientation
        {
            get { return _orientation; }
            set
            {
                _orientation = value;
                NotifyLayoutChanged();
            }
        }
    }
}
