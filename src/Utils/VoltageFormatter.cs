/*
 * Formats millivolts in en-US format: below 100,000 as whole mV, otherwise as whole volts, e.g.
 * 150000 gives "150 V".
 */
using System.Globalization;

namespace SymeRex.Utils
{
    class VoltageFormatter
    {
        public static string MilliToString(double milliVoltage)
        {
            var cultInfo = CultureInfo.GetCultureInfo("en-US");

            return milliVoltage < 100000
            ? string.Format(cultInfo, "{0:n0} mV", milliVoltage)
            : string.Format(cultInfo, "{0:n0} V", milliVoltage / 1000);
        }
    }
}
