/*
 * A markup-extension converter that reports whether a bound value is present: any non-null value
 * gives true and null gives false.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;

namespace SymeRex.Converters {
    [MarkupExtensionReturnType(typeof(IValueConverter))]
    [ValueConversion(typeof(string), typeof(string))]
    public class ContentToBooleanConverter : MarkupExtension, IValueConverter {
        /// <summary>
        /// Created on the first ProvideValue and then shared by every XAML use.
        /// </summary>
        private static ContentToBooleanConverter _converter = null;

        #region IValueConverter methods

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            return value != null;
        }

        /// <summary>
        /// One-way only: a two-way binding through this converter throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            throw new NotSupportedException();
        }

        #endregion

        #region MarkupExtension members

        public override object ProvideValue(IServiceProvider serviceProvider) {
            return _converter ?? (_converter = new ContentToBooleanConverter());
        }

        #endregion
    }
}
