/*
 * A multi-binding converter that shows an element only when both bound visibilities are Visible.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace SymeRex.Converters {
	public class DeltaVisibilityMultiValueConverter : IMultiValueConverter {
		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture) {

			// It expects Visibility values at indexes 0 and 1, and any other type throws. Hidden
			// on either input collapses the result.
			var overlap = (Visibility)values[0];
			var noOverlap = (Visibility)values[1];

			return (overlap == Visibility.Visible && noOverlap == Visibility.Visible) ? Visibility.Visible : Visibility.Collapsed;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) {
			throw new NotSupportedException();
		}
	}
}
