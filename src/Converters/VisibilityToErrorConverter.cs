/*
 * Turns an error message string into display text wrapped in an "Error" label, or into null when
 * there is no message to show. It is one-way and is used in XAML as a markup extension with one
 * shared instance.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace SymeRex.Converters
{
    [ValueConversion(typeof(string), typeof(string))]
    [MarkupExtensionReturnType(typeof(IValueConverter))]
    public class VisibilityToErrorConverter : MarkupExtension, IValueConverter
    {
        private static VisibilityToErrorConverter _converter;

        #region IValueConverter Members

        public object Convert(object        value,
                              Type          targetType,
                              object        parameter,
                              CultureInfo   culture)
        {
            // A non-string value throws InvalidCastException; a null value passes the cast and is
            // handled below.
            var message = (string)value;
            // Null, empty and whitespace-only messages all return null, so the bound text shows
            // nothing.
            if (string.IsNullOrWhiteSpace(message))
                return null;
            // For example, "timeout" becomes "( Error : timeout )".
            return string.Format("( Error : {0} )", message);
        }

        public object ConvertBack(object      value,
                                  Type        targetType,
                                  object      parameter,
                                  CultureInfo culture)
        {
            // The binding can only be one-way, since ConvertBack always throws.
            throw new NotImplementedException();
        }

        #endregion

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // The shared instance is created on first use and reused by every XAML reference.
            return _converter ?? (_converter = new VisibilityToErrorConverter());
        }
    }
}
