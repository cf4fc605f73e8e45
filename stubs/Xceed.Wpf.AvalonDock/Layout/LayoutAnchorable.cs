// Stand-in for Xceed.Wpf.AvalonDock.Layout.LayoutAnchorable of the outside docking library: a tool
// window that can be docked, auto-hidden to the side bar, hidden or floating.
using System.Linq;

namespace Xceed.Wpf.AvalonDock.Layout
{
    public class LayoutAnchorable : LayoutContent
    {
        public LayoutAnchorable()
        {
            // A tool window is hidden by its close button unless it is made closable.
            CanClose = false;
        }

        internal bool IsAutoHidden { get; set; }

        internal bool IsHidden { get; set; }

        /// <summary>
        /// Switches between docked in its pane and collapsed to the manager's side bar.
        /// </summary>
        public void ToggleAutoHide()
        {
            IsAutoHidden = !IsAutoHidden;
            NotifyLayoutChanged();
        }

        internal void Hide()
        {
            IsHidden = true;
            NotifyLayoutChanged();
        }

        /// <summary>
        /// Adds this anchorable to the manager's layout: into the anchorable pane holding the most
        /// anchorables, or a new pane at the right of the root panel when there is none.
        /// </summary>
        public void AddToLayout(DockingManager manager, AnchorableShowStrategy strategy)
        {
            var root = manager.Layout;
            var pane = root.Descendents().OfType<LayoutAnchorablePane>()
                           .OrderByDescending(p => p.Children.Count)
                           .FirstOrDefault();
            if (pane == null)
            {
                pane = new LayoutAnchorablePane();
                root.RootPanel.Children.Add(pane);
            }
            pane.Children.Add(this);
        }
    }
}
