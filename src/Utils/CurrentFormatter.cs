using System.Globalization;

namespace SymeRex.Utils
{
    /// <summary>
    /// Class qui permet le formatage d'une valeur de courant
    /// </summary>
    internal class CurrentFormatter
    {
        /// <summary>
        /// Format un valeur de courant en nA ou µA arrondi en string
        /// </summary>
        /// <param name="milliCurrent">Valeur en mA</param>
        /// <returns>Valeur formatée sous forme de string</returns>
        public static string MilliToString(double milliCurrent)
        {
            // A fixed en-US culture keeps the comma grouping and dot the same on every machine.
            var format = CultureInfo.GetCultureInfo("en-US");
            // Values below 100000, including all negatives, stay unscaled. For example, 99999
            // gives "99,999 nA".
            if(milliCurrent < 100000)
            {
                return string.Format(format, "{0:n0} nA", milliCurrent);
            }
            else
            {
                // 100000 divided by 1000 gives "100 µA", and 123456 gives "123 µA" after n0
                // rounding.
                return string.Format(format, "{0:n0} µA", milliCurrent/1000);
            }
        }
    }
}
