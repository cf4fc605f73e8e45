/*
 * Converts a duration (a double) to an on-screen width and back, using the static scaling helpers
 * of ViewportData, and can be placed directly in XAML as a markup extension.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using SymeRex.ViewModel;

namespace SymeRex.Converters
{
    [MarkupExtensionReturnType(typeof(IValueConverter))]
    public class TimeSpanToWidthConverter : MarkupExtension, IValueConverter
    {
        private static TimeSpanToWidthConverter _converter;

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The bound value must be a boxed double, or this cast throws InvalidCastException.
            var duration = (double) value;
            var result = ViewportData.ToAbsoluteWidth(duration);
            
            // A zero or very short duration still gets a width of 20, so it stays visible;
            // ConvertBack does not undo this clamp.
            return Math.Max(result, 20);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var width = (double) value;
            return ViewportData.ToAbsoluteDuration(width);
        }

        #endregion

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Every XAML use receives the same instance, created on the first call.
            return _converter ?? (_converter = new TimeSpanToWidthConverter());
        }
    }
}
