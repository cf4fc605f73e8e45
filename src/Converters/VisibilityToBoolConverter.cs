/*
 * Converts a Visibility to a bool and back, for two-way bindings between a visibility property and
 * a checkbox-style flag. It can be used inline in XAML as a markup extension that hands out one
 * shared instance.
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
    public class VisibilityToBoolConverter : MarkupExtension, IValueConverter
    {

        #region IValueConverter Members

        public object Convert(object      value,
                              Type        targetType,
                              object      parameter,
                              CultureInfo culture)
        {
            // Only Visible maps to true; Hidden and Collapsed both map to false.
            var visible = (Visibility)value;
            return visible == Visibility.Visible;
        }

        public object ConvertBack(object      value,
                                  Type        targetType,
                                  object      parameter,
                                  CultureInfo culture)
        {
            // The value must be a boxed bool, or the cast throws.
            var visible = (bool)value;

            // A round trip turns Hidden into Collapsed, because false always goes back as
            // Collapsed.
            return visible ? Visibility.Visible : Visibility.Collapsed;
        }

        #endregion

        private static VisibilityToBoolConverter _converter;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Created on first use; every later XAML reference gets this same instance.
            return _converter ?? (_converter = new VisibilityToBoolConverter());
        }

    }

    
}
