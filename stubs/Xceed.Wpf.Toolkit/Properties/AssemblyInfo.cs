// Stand-in for the XAML namespace of the outside Xceed.Wpf.Toolkit control library: the toolkit
// schema names its controls.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
