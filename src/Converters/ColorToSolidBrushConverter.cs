/*
 * A converter, also usable as a markup extension, that wraps a bound Color in a SolidColorBrush
 * and, when converting back, reads the brush's Color.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace SymeRex.Converters {
    [ValueConversion(typeof(System.Windows.Media.Color), typeof(System.Windows.Media.SolidColorBrush))]
    [MarkupExtensionReturnType(typeof(IValueConverter))]
    class ColorToSolidBrushConverter : MarkupExtension, IValueConverter {
        /// <summary>
        /// Created on first use and then returned by ProvideValue to every XAML reference.
        /// </summary>
        private static ColorToSolidBrushConverter _converter = null;

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // Each call makes a new brush. A value that is not a Color throws on unboxing.
            Color color = (Color)value;
            return new SolidColorBrush(color);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // A brush of any other type, such as a gradient brush, fails this cast.
            SolidColorBrush brush = (SolidColorBrush)value;

            return brush.Color;
        }
        #endregion

        public override object ProvideValue(IServiceProvider serviceProvider) {
            return _converter ?? (_converter = new ColorToSolidBrushConverter());
        }
    }
}
