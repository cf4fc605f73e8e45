/*
 * Shows visible items in bold and others in normal weight by mapping a Visibility to a FontWeight.
 * It works as a markup extension that hands out one shared instance.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace SymeRex.Converters
{
    [MarkupExtensionReturnType(typeof(IValueConverter))]
    [ValueConversion(typeof(Visibility), typeof(Boolean))]
    public class VisibilityToFontWeightConverter : MarkupExtension, IValueConverter
    {
        private static VisibilityToFontWeightConverter _converter;

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed Visibility, or the cast throws.
            var visible = (Visibility)value;

            // Hidden and Collapsed both give Normal.
            return visible == Visibility.Visible ? FontWeights.Bold : FontWeights.Normal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Always returns Visible, whatever font weight comes back.
            return Visibility.Visible;
        }

        #endregion

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Every XAML use gets the same lazily created converter.
            return _converter ?? (_converter = new VisibilityToFontWeightConverter());
        }
    }
}
