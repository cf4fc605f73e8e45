/*
 * Turns a nanosecond double into text with thousands separators and a " ns" suffix, whatever the
 * UI culture. XAML can use it directly as a markup extension.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;
using System.Globalization;

namespace SymeRex.Converters {
    /// <summary>
    /// allows to add a "ns" to a binding
    /// </summary>
    [ValueConversion(typeof(double), typeof(System.String))]
    [MarkupExtensionReturnType(typeof(IValueConverter))]
    public class NanoToStringConverter : MarkupExtension, IValueConverter {
        private static NanoToStringConverter _converter = null;

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // A null value gives an empty string rather than "0 ns", and a boxed non-double value
            // makes the cast throw.
            double? source = (double?)value;
            if (source == null)
                return "";
            // N0 with the invariant culture rounds to whole numbers and separates thousands with
            // commas, so 1234567.8 becomes "1,234,568 ns".
            var rtn = ((double)source).ToString("N0", System.Globalization.CultureInfo.InvariantCulture);
            return rtn + " ns";
        }

        /// <summary>
        /// Returns null, so a binding target cannot write a number back.
        /// </summary>
        public object  ConvertBack(object  value, Type targetType, object parameter, CultureInfo culture) {
            return null;
        }
        #endregion

        public override object ProvideValue(IServiceProvider serviceProvider) {
            return _converter ?? (_converter = new NanoToStringConverter());
        }
    }
}
