using System;
using System.Windows.Media;

namespace SymeRex.Converters {
    /// <summary>
    /// A colour as hue (degrees, 0 to 360), lightness and saturation (0 to 1), with its alpha.
    /// Lightness can be changed before converting back, e.g. to derive a lighter shade.
    /// </summary>
    public class HlsValue {
        public double H { get; set; }
        public double L { get; set; }
        public double S { get; set; }
        public byte A { get; set; }
    }

    /// <summary>
    /// Converts colours between RGB and HLS.
    /// </summary>
    public class HlsValueConverter {
        public static HlsValue RgbToHls(Color rgb) {
            double r = rgb.R / 255d;
            double g = rgb.G / 255d;
            double b = rgb.B / 255d;
            double max = Math.Max(r, Math.Max(g, b));
            double min = Math.Min(r, Math.Min(g, b));
            var hls = new HlsValue { L = (max + min) / 2, A = rgb.A };

            // A grey has no hue and no saturation.
            double delta = max - min;
            if (delta <= 0) {
                return hls;
            }

            hls.S = hls.L > 0.5 ? delta / (2 - max - min) : delta / (max + min);
            double hue;
            if (max == r) {
                hue = (g - b) / delta + (g < b ? 6 : 0);
            }
            else if (max == g) {
                hue = (b - r) / delta + 2;
            }
            else {
                hue = (r - g) / delta + 4;
            }
            hls.H = hue * 60;
            return hls;
        }

        /// <summary>
        /// Lightness and saturation are clamped to 0..1 first, so a lightness raised past 1 gives
        /// white.
        /// </summary>
        public static Color HlsToRgb(HlsValue hls) {
            double l = Math.Min(1, Math.Max(0, hls.L));
            double s = Math.Min(1, Math.Max(0, hls.S));
            double r = l, g = l, b = l;

            if (s > 0) {
                double q = l < 0.5 ? l * (1 + s) : l + s - l * s;
                double p = 2 * l - q;
                double h = hls.H / 360;
                r = HueToRgb(p, q, h + 1d / 3);
                g = HueToRgb(p, q, h);
                b = HueToRgb(p, q, h - 1d / 3);
            }
            return Color.FromArgb(hls.A, ToByte(r), ToByte(g), ToByte(b));
        }

        private static double HueToRgb(double p, double q, double t) {
            if (t < 0) t += 1;
            if (t > 1) t -= 1;
            if (t < 1d / 6) return p + (q - p) * 6 * t;
            if (t < 1d / 2) return q;
            if (t < 2d / 3) return p + (q - p) * (2d / 3 - t) * 6;
            return p;
        }

        private static byte ToByte(double value) {
            return (byte)Math.Round(value * 255);
        }
    }
}
