/*
 * Places elements horizontally. A time value held as a double is offset from
 * ViewportData.OverallStart and scaled into the left margin; ConvertBack reverses both steps.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using SymeRex.ViewModel;

namespace SymeRex.Converters {

	[MarkupExtensionReturnType(typeof(IValueConverter))]
	public class DateTimeToMarginConverter : MarkupExtension, IValueConverter {
		private static DateTimeToMarginConverter _converter = null;

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			// The value must be a boxed double. For example, 150 with OverallStart 100 gives a
			// span of 50, which ToAbsoluteWidth turns into pixels.
			var dateTimeValue = (double)value;
			var overallSpan = dateTimeValue - ViewportData.OverallStart;
			var leftValue = ViewportData.ToAbsoluteWidth(overallSpan);

			return new Thickness(leftValue, 0, 0, 0);
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			var thickness = (Thickness)value;
			// Only Left is read; the top, right and bottom margins are ignored.
			return ViewportData.ToAbsoluteDuration(thickness.Left) + ViewportData.OverallStart;
		}

		public override object ProvideValue(IServiceProvider serviceProvider) {
			return _converter ?? (_converter = new DateTimeToMarginConverter());
		}
	}
}
