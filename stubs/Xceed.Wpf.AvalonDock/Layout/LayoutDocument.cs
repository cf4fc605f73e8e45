// Stand-in for Xceed.Wpf.AvalonDock.Layout.LayoutDocument of the outside docking library: a
// document tab of a document pane.
namespace Xceed.Wpf.AvalonDock.Layout
{
    public class LayoutDocument : LayoutContent
    {
    }
}
