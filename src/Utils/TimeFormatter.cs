/*
 * Converts between the control layer's Timeunit enum and TimeUnit, and formats nanosecond
 * durations as rounded text in a chosen or automatically picked unit. The shared constants hold
 * the nanoseconds in a microsecond, millisecond and second, and the formatters scale by them
 * before rounding to whole numbers in en-US format. GetUnit and the unit-free NanoToString switch
 * units at different thresholds, so they can pick different units for the same value.
 */
using System;
using System.Globalization;

using Math = System.Math;
using Controls = SymeRex.Controls;

namespace SymeRex.Utils 
{
    static class TimeFormatter 
    {
        #region Cte
        /// <summary>
        /// Nanoseconds per microsecond, millisecond and second, used both as unit thresholds and as
        /// divisors.
        /// </summary>
        private static readonly double US = Math.Pow(10d, 3d);
        private static readonly double MS = Math.Pow(10d, 6d);
        private static readonly double S = Math.Pow(10d, 9d);

        /// <summary>
        /// en-US output uses a comma for grouping and a period for decimals, whatever the machine's
        /// culture.
        /// </summary>
        private static readonly CultureInfo CultInfo = CultureInfo.GetCultureInfo("en-US");

        #endregion

        /// <summary>
        /// Any value not matched in the switch falls back to ETU.
        /// </summary>
        public static TimeUnit Convert(Controls.Timeunit spiedUnit) 
        {
            switch (spiedUnit)
            {
            case Controls.Timeunit.Ns:
                return TimeUnit.NS;

            case Controls.Timeunit.Clk:
                return TimeUnit.CLK;

            case Controls.Timeunit.PerFc:
                return TimeUnit.PerFc;

            case Controls.Timeunit.Etu:
                return TimeUnit.ETU;
            }

            return TimeUnit.ETU;

        }

        /// <summary>
        /// TimeUnit.US, MS and S have no control counterpart, so they and any other unmatched value
        /// become Etu.
        /// </summary>
        public static Controls.Timeunit Convert(TimeUnit spiedUnit)
        {
            switch (spiedUnit)
            {
                case TimeUnit.NS:
                    return Controls.Timeunit.Ns;

                case TimeUnit.CLK:
                    return Controls.Timeunit.Clk;

                case TimeUnit.PerFc:
                    return Controls.Timeunit.PerFc;

                case TimeUnit.ETU:
                     return Controls.Timeunit.Etu;
            }

            return Controls.Timeunit.Etu;
        }

        /// <summary>
        /// Switches unit at ten of the next unit, e.g. 25,000 ns is at least 10,000 but under
        /// 10,000,000, so it gives US.
        /// </summary>
        public static TimeUnit GetUnit(double timeSpan)
        {
            if (timeSpan < 10 * US)
                return TimeUnit.NS;

            if (timeSpan < 10 * MS)
                return TimeUnit.US;

            if (timeSpan < 10 * S)
                return TimeUnit.MS;

            return TimeUnit.S;
        }


        /// <summary>
        /// Example: 1,000 ns at frequency 4,000,000 is 0.000001 s times 4,000,000, giving "4 /fc".
        /// </summary>
        public static string NanoToPerFcString(this double nanoTime, int frequency)
        {
            nanoTime /= S; /// Convert to seconds
            nanoTime *= frequency; /// Count the ticks

            return nanoTime.ToString("N0", CultInfo) + " /fc";
        }

        /// <summary>
        /// CLK, ETU and NS leave the value as given; only US, MS and S scale it. N0 then rounds to
        /// a whole number, e.g. 1,400,000 ns in MS gives "1 ms".
        /// </summary>
        public static string NanoToString(this double nanoTime, TimeUnit unit)
        {
            string symbol;

            switch (unit)
            {

                case TimeUnit.CLK:
                    symbol = " clk";
                    break;

                case TimeUnit.ETU:
                    symbol = " etu";
                    break;

                case TimeUnit.NS:
                    symbol = " ns";
                    break;

                case TimeUnit.US:
                    symbol = " µs";
                    nanoTime /= US;
                    break;

                case TimeUnit.MS:
                    symbol = " ms";
                    nanoTime /= MS;
                    break;

                case TimeUnit.S:
                    symbol = " s";
                    nanoTime /= S;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("unit");
            }

            return nanoTime.ToString("N0", CultInfo) + symbol;

        }

        /// <summary>
        /// Thresholds sit at a thousand of the next unit, e.g. 2,500,000 ns is under 1,000,000,000,
        /// so it prints "2,500 µs".
        /// </summary>
        public static string NanoToString(this double nanoTime)
        {
            /// First check for nano-timing            
            if (nanoTime < 1000 * US)
                return NanoToString(nanoTime, TimeUnit.NS);

            /// Then for micro-timing
            if (nanoTime < 1000 * MS )
                return NanoToString(nanoTime, TimeUnit.US);

            /// Then for milli-timing
            if (nanoTime < 1000 * S )
                return NanoToString(nanoTime, TimeUnit.MS);

            /// We have no other way
            return NanoToString(nanoTime, TimeUnit.S);
        }
    }
}
