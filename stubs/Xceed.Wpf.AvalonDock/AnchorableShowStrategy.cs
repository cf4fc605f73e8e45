// Stand-in for Xceed.Wpf.AvalonDock.AnchorableShowStrategy of the outside docking library: where
// LayoutAnchorable.AddToLayout puts a new anchorable.
namespace Xceed.Wpf.AvalonDock
{
    public enum AnchorableShowStrategy
    {
        /// <summary>Into the anchorable pane that already holds the most anchorables.</summary>
        Most = 0x0001
    }
}
