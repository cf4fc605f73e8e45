/*
 * Formats a nanosecond amount as text prefixed by the binding's ConverterParameter. It switches to
 * µs, ms or s when the amount exceeds 1000, 1e6 or 1e9.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;

namespace SymeRex.Converters {
	[MarkupExtensionReturnType(typeof(IValueConverter))]
	[ValueConversion(typeof(double), typeof(string))]
	public class FormatStatDataConverter : MarkupExtension, IValueConverter {
		private static FormatStatDataConverter _converter = null;

		public override object ProvideValue(IServiceProvider serviceProvider) {
			return _converter ?? (_converter = new FormatStatDataConverter());
		}

		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			double? amount = (double?) value;
			// The parameter serves as a label. A null parameter still leaves the leading space,
			// giving " 12 ns".
			string comment = (string) parameter;
			string suffix = " ns";
			string timeValue = string.Empty;

			if(amount == null) {
				return "";
			}

			// The thresholds are strict: exactly 1e6 stays in microseconds as "1,000.000 µs",
			// while 2,500,000 becomes "2.500 ms".
			if(amount > 1e9) {
				timeValue = ((double)amount / 1e9).ToString("N3", System.Globalization.CultureInfo.InvariantCulture);
				suffix = " s";
			}

			else if(amount > 1e6) {
				timeValue = ((double)amount / 1e6).ToString("N3", System.Globalization.CultureInfo.InvariantCulture);
				suffix = " ms";
			}
			else if(amount > 1000) {
				timeValue = ((double)amount / 1000d).ToString("N3", System.Globalization.CultureInfo.InvariantCulture);
				suffix = " µs";
			}
			else {
				// At 1000 or below the raw count is rounded with no decimals, so 999.6 becomes
				// "1,000 ns".
				timeValue = ((double) amount).ToString("N0", System.Globalization.CultureInfo.InvariantCulture);
			}

			return comment + " "+ timeValue + suffix;
		}

		/// <summary>
		/// Returns null, so edits are never pushed back through this converter.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			return null;
		}
		#endregion
	}
}
