// Stand-in for Xceed.Wpf.Toolkit.DecimalUpDown of the outside Xceed.Wpf.Toolkit control library: a
// text box holding a decimal Value; the Up and Down keys add or take away 1, and text that is not a
// number gives no value.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// The step is fixed at 1 in this stub, whereas the library's DecimalUpDown steps by its
    /// Increment property.
    /// </summary>
    public class DecimalUpDown : TextBox
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(decimal?), typeof(DecimalUpDown),
                                        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        private bool _syncing;

        public decimal? Value
        {
            get { return (decimal?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var upDown = (DecimalUpDown)d;
            if (upDown._syncing)
                return;
            upDown._syncing = true;
            upDown.Text = e.NewValue == null ? string.Empty : ((decimal)e.NewValue).ToString(CultureInfo.CurrentCulture);
            upDown._syncing = false;
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (_syncing)
                return;
            decimal value;
            _syncing = true;
            Value = decimal.TryParse(Text, NumberStyles.Number, CultureInfo.CurrentCulture, out value) ? value : (decimal?)null;
            _syncing = false;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Key != Key.Up && e.Key != Key.Down)
                return;
            Value = (Value ?? 0) + (e.Key == Key.Up ? 1 : -1);
            e.Handled = true;
        }
    }
}
