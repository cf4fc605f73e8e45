// Stand-in for the extension methods of MPModel.Tools.ExtensionMethods of the host's MPModel
// library.
using System;

namespace MPModel.Tools.ExtensionMethods
{
    public static class ObjectExtensions
    {
        /// <summary>The object as a T, or null when it is not one.</summary>
        public static T Cast<T>(this object value) where T : class
        {
            return value as T;
        }
    }

    public static class DoubleExtensions
    {
        /// <summary>
        /// True when the two values agree to 10 significant digits (to 1e-10 for values below 1).
        /// </summary>
        public static bool MpEqual10DigitsPrecision(this double value, double other)
        {
            double scale = Math.Max(1.0, Math.Max(Math.Abs(value), Math.Abs(other)));
            return Math.Abs(value - other) <= 1e-10 * scale;
        }
    }
}
