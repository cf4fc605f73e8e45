// Stand-in for WPFControls.MPDialog of the outside WPFControls library: a modal dialog window
// that shows its content above OK and Cancel buttons; the button pressed is kept in Result and
// closes the window.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;

namespace WPFControls
{
    public enum ResultType
    {
        None,
        Ok,
        Cancel
    }

    public class MPDialog : Window
    {
        public MPDialog()
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ShowInTaskbar = false;
            MinWidth = 300;
            Template = CreateTemplate();
            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnButtonClick));
        }

        /// <summary>
        /// None until a button of the dialog frame is pressed; closing the window otherwise keeps
        /// None.
        /// </summary>
        public ResultType Result { get; protected set; }

        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            var button = e.OriginalSource as Button;
            if (button == null || button.TemplatedParent != this || !(button.Tag is ResultType))
                return;
            Result = (ResultType)button.Tag;
            Close();
        }

        /// <summary>
        /// Window frame: the content, then a right-aligned row with OK (default) and Cancel.
        /// </summary>
        private static ControlTemplate CreateTemplate()
        {
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, SystemColors.ControlBrush);
            var adorner = new FrameworkElementFactory(typeof(AdornerDecorator));
            var dock = new FrameworkElementFactory(typeof(DockPanel));
            var buttons = new FrameworkElementFactory(typeof(StackPanel));
            buttons.SetValue(DockPanel.DockProperty, Dock.Bottom);
            buttons.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            buttons.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Right);
            buttons.AppendChild(CreateButton("OK", ResultType.Ok));
            buttons.AppendChild(CreateButton("Cancel", ResultType.Cancel));
            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            content.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(ContentControl.ContentProperty));
            content.SetValue(FrameworkElement.MarginProperty, new Thickness(8));
            dock.AppendChild(buttons);
            dock.AppendChild(content);
            adorner.AppendChild(dock);
            border.AppendChild(adorner);
            return new ControlTemplate(typeof(MPDialog)) { VisualTree = border };
        }

        private static FrameworkElementFactory CreateButton(string text, ResultType result)
        {
            var button = new FrameworkElementFactory(typeof(Button));
            button.SetValue(ContentControl.ContentProperty, text);
            button.SetValue(FrameworkElement.TagProperty, result);
            button.SetValue(FrameworkElement.MinWidthProperty, 75.0);
            button.SetValue(FrameworkElement.MarginProperty, new Thickness(4, 0, 8, 8));
            button.SetValue(result == ResultType.Ok ? Button.IsDefaultProperty : Button.IsCancelProperty, true);
            return button;
        }
    }
}
