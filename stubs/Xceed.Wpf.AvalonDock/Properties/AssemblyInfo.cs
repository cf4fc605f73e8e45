// Stand-in for the XAML namespace of the outside docking library Xceed.Wpf.AvalonDock: the
// avalondock schema names the docking manager and the layout model types.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock.Layout")]
