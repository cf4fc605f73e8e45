// Stand-in for Xceed.Wpf.AvalonDock.Layout.LayoutDocumentPane of the outside docking library: a
// pane of documents shown as tabs.
namespace Xceed.Wpf.AvalonDock.Layout
{
    public class LayoutDocumentPane : LayoutGroup<LayoutDocument>
    {
    }
}
