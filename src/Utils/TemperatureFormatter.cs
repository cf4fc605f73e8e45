/*
 * Formats tenths of a degree Celsius with one decimal, e.g. 235 gives "23.5 °C".
 */
using System.Globalization;

namespace SymeRex.Utils
{
    class TemperatureFormatter
    {
        public static string DeciToString(double deciCelsius)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0:n1} °C", deciCelsius / 10.0);
        }
    }
}
