using System.Windows;
using System.Windows.Controls;

namespace SymeRex.Controls {
    /// <summary>
    /// Interaction logic for VerticalCursor.xaml
    /// </summary>
    public partial class VerticalCursor : UserControl {
        public VerticalCursor() {
            InitializeComponent();
        }

        /// <summary>
        /// Defaults to null. The cursor's horizontal position comes from binding the cursor view
        /// model's CursorMargin in the XAML.
        /// </summary>
        public static readonly DependencyProperty ContainerProperty =
                DependencyProperty.Register("Container", typeof(UIElement), typeof(VerticalCursor), new PropertyMetadata(null));
        /// <summary>
        /// the reference element that will be visually used for cursor positioning and display
        /// </summary>
        public UIElement Container {
            get { return (UIElement)GetValue(ContainerProperty); }
            set { SetValue(ContainerProperty, value); }
        }
    }
}
