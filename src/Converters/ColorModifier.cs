/*
 * Static helpers that brighten or darken a color by adding or subtracting the same amount on each
 * RGB channel, clamping to 0–255 and keeping alpha unchanged.
 */
using System.Windows.Media;

namespace SymeRex.Converters {
    public class ColorModifier {
        public static Color EnlightBy(Color source, byte value) {
            // The sum is computed as an int, so R 200 plus 100 gives 300, which is clamped to 255
            // before the byte cast.
            byte R = (byte)((source.R + value) > 255 ? 255 : (source.R + value));
            byte G = (byte)((source.G + value) > 255 ? 255 : (source.G + value));
            byte B = (byte)((source.B + value) > 255 ? 255 : (source.B + value));
            return Color.FromArgb(source.A, R, G, B);
        }

        public static Color DarkenBy(Color source, byte value) {
            byte R = (byte)((source.R - value) < 0 ? 0 : (source.R - value));
            byte G = (byte)((source.G - value) < 0 ? 0 : (source.G - value));
            byte B = (byte)((source.B - value) < 0 ? 0 : (source.B - value));
            return Color.FromArgb(source.A, R, G, B);
        }
    }
}
