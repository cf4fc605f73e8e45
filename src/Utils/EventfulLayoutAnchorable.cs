/*
 * Wraps an AvalonDock layout anchorable so callers can toggle auto-hide directly.
 */
using Xceed.Wpf.AvalonDock.Layout;
namespace SymeRex.Utils
{
    public class EventfulLayoutAnchorable : LayoutAnchorable
    {
        public void ToggleAutoHide()
        {
            base.ToggleAutoHide();
        }
    }
}
