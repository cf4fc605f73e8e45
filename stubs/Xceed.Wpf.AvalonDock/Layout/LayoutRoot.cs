// Stand-in for Xceed.Wpf.AvalonDock.Layout.LayoutRoot of the outside docking library: the top of
// a layout tree, holding the root panel, and the link to the docking manager that shows it.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Markup;

namespace Xceed.Wpf.AvalonDock.Layout
{
    [ContentProperty("RootPanel")]
    public class LayoutRoot : LayoutElement
    {
        private LayoutPanel _rootPanel;

        public LayoutRoot()
        {
            RootPanel = new LayoutPanel();
        }

        public LayoutPanel RootPanel
        {
            get { return _rootPanel; }
            set
            {
                if (_rootPanel != null && _rootPanel.Parent == this)
                    _rootPanel.Parent = null;
                _rootPanel = value;
                if (_rootPanel != null)
                    _rootPanel.Parent = this;
                OnLayoutChanged();
            }
        }

        internal DockingManager Manager { get; set; }

        internal override IEnumerable<LayoutElement> ChildElements
        {
            get { return _rootPanel != null ? new LayoutElement[] { _rootPanel } : Enumerable.Empty<LayoutElement>(); }
        }

        internal void OnLayoutChanged()
        {
            if (Manager != null)
                Manager.UpdateLayoutView();
        }
    }
}
