using System.Globalization;

namespace SymeRex.Utils
{
    class PowerFormatter
    {
        /// <summary>
        /// Below 100,000 mW the value stays in milliwatts; from there it shows whole watts, so
        /// 150,400 mW gives "150 W".
        /// </summary>
        public static string MilliToString(double milliPower)
        {
            var cultInfo = CultureInfo.GetCultureInfo("en-US");

            return milliPower < 100000
            ? string.Format(cultInfo, "{0:n0} mW", milliPower)
            : string.Format(cultInfo, "{0:n0} W", milliPower / 1000);
        }
    }
}
