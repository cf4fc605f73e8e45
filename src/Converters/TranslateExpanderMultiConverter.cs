/*
 * Turns an expander's expanded state and an integer count into a vertical offset for a
 * multi-binding: the offset moves up by a fixed step per count when the expander is open, and is
 * zero otherwise.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace SymeRex.Converters
{
    [MarkupExtensionReturnType(typeof(IMultiValueConverter))]
    public class TranslateExpanderMultiConverter : MarkupExtension, IMultiValueConverter
    {
        private static TranslateExpanderMultiConverter          _converter;
        /// <summary>
        /// Step size per counted unit; the offset grows by this amount for each unit of the count.
        /// </summary>
        private readonly int                                    _margin     = 20;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _converter ?? (_converter = new TranslateExpanderMultiConverter());
        }

        #region Implementation of IMultiValueConverter

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var isExpanded = values[0] as bool?;
            // The 'as' cast yields null for anything but a boxed int, such as a double, so the
            // method then falls through to 0.
            var height     = values[1] as int?;

            if (isExpanded == true && height != null)
            {
                // For example, expanded with height 3 gives -20*3 = -60.0, returned as a double.
                return (double)(-_margin*height);
            }

            // This covers a collapsed expander, a null or non-bool state, and a missing count; the
            // zero is a boxed int, not a double.
            return 0;
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
