/*
 * A value converter that XAML can use directly as a markup extension. It maps true to Visible and
 * false to Collapsed, and maps back the other way.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Globalization;

namespace SymeRex.Converters {
    [MarkupExtensionReturnType(typeof(IValueConverter))]
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class BoolToVisibilityConverter : MarkupExtension, IValueConverter {
        /// <summary>
        /// Created on the first ProvideValue and then reused, so every XAML use gets the same
        /// converter object.
        /// </summary>
        private static BoolToVisibilityConverter _converter = null;

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // A value that is not a bool, including null, makes this unboxing cast throw.
            bool val = (bool) value;
            return val ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            Visibility val = (Visibility) value;
            // Both Hidden and Collapsed map back to false.
            return val == Visibility.Visible;
        }

        #endregion

        public override object ProvideValue(IServiceProvider serviceProvider) {
            return _converter ?? (_converter = new BoolToVisibilityConverter());
        }
    }
}
