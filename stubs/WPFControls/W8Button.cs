// Stand-in for WPFControls.W8Button of the outside WPFControls library: a plain Button whose
// BorderType "Gradient" gives it a light vertical gradient background.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WPFControls
{
    public enum W8BorderType
    {
        Flat,
        Gradient
    }

    public class W8Button : Button
    {
        public static readonly DependencyProperty BorderTypeProperty =
            DependencyProperty.Register("BorderType", typeof(W8BorderType), typeof(W8Button),
                                        new PropertyMetadata(W8BorderType.Flat, OnBorderTypeChanged));

        public W8BorderType BorderType
        {
            get { return (W8BorderType)GetValue(BorderTypeProperty); }
            set { SetValue(BorderTypeProperty, value); }
        }

        private static void OnBorderTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = (W8Button)d;
            if ((W8BorderType)e.NewValue == W8BorderType.Gradient)
                button.Background = new LinearGradientBrush(Colors.White, Color.FromRgb(0xD6, 0xD6, 0xD6), 90);
            else
                button.ClearValue(BackgroundProperty);
        }
    }
}
