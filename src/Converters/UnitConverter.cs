/*
 * Picks the unit label shown next to a value. When events are visible, the choice is "etu" or
 * "ns/clk"; otherwise it is "1/fc" or "ns". The multi-value Convert reads three flags from a
 * multi-binding, and the single-value overload makes only the event-visible choice from one flag.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace SymeRex.Converters
{
    public class UnitConverter : IMultiValueConverter
    {
        /// <summary>
        /// This overload is not part of IMultiValueConverter; it can only be called directly on the
        /// class.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var isFirstUnit = (bool) value;
            if (!isFirstUnit)
                return "ns/clk";
            return "etu";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // values[0] says whether the event view is visible; an unset or non-bool value yields
            // an empty label instead of a unit.
            var isEventVisible  = values[0] as bool?;

            if (isEventVisible == null)
                return string.Empty;

            // values[1] (etu chosen) and values[2] (1/fc chosen) must be boxed bools, or these
            // casts throw.
            var isEtu           = (bool) values[1];
            var isFc            = (bool) values[2];

            if (isEventVisible == true)
            {
                if (!isEtu)
                    return "ns/clk";
                return "etu";
            }

            // Events are not visible here, so the label comes from the frequency flag and the etu
            // flag is ignored.
            if (!isFc)
                return "ns";
            return "1/fc";

        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
