/*
 * A multi-binding converter, exposed as a markup extension, that yields a column width when a
 * show-difference flag is true and 0 otherwise.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;

namespace SymeRex.Converters {
	[MarkupExtensionReturnType(typeof(IMultiValueConverter))]
	public class ColumnWidthConverter : MarkupExtension, IMultiValueConverter {
		private static ColumnWidthConverter _converter = null;

		public override object ProvideValue(IServiceProvider serviceProvider) {
			return _converter ?? (_converter = new ColumnWidthConverter());
		}

		#region IMultiValueConverter methods

		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			// values[0] is read as the flag and values[1] as the width. The as-casts give null
			// instead of throwing, so a non-bool flag yields 0 and a non-double width yields null.
			bool? showDiffWithPrevious = values[0] as bool?;
			double? width = values[1] as double?;

			if(showDiffWithPrevious==true && showDiffWithPrevious.HasValue == true) {
				// Return the previous column width if we are to show the diff
				return width;
			}
			else {
				// Otherwise return 0 for zero value
				return 0.0;
			}
		}

		/// <summary>
		/// Only one-way bindings are supported.
		/// </summary>
		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) {
			throw new NotSupportedException();
		}

		#endregion
	}
}
