// Stand-in for Xceed.Wpf.AvalonDock.Layout.LayoutAnchorablePane of the outside docking library: a
// pane of tool windows shown as tabs.
namespace Xceed.Wpf.AvalonDock.Layout
{
    public class LayoutAnchorablePane : LayoutGroup<LayoutAnchorable>
    {
    }
}
