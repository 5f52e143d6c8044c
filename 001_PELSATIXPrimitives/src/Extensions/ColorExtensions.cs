/*
 * Builds new System.Drawing colors from existing ones: it averages a sequence channel by channel,
 * replaces or scales alpha, darkens by a ratio, drops alpha, and converts HSL to RGB. Each method
 * returns a fresh Color from Color.FromArgb and keeps no state, so the methods can be called in
 * any order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace PELSATIX.Primitives.Extensions
{
    public static class ColorExtensions
    {
        public static Color Average(this IEnumerable<Color> colors)
        {
            // The sequence is materialized once so that the four per-channel Average passes do not
            // enumerate the source four times. An empty sequence makes Average throw.
            List<Color> colorsList = colors.ToList();
            // Math.Round uses banker's rounding here, so channels 10 and 13 average 11.5 and give
            // 12, while 10 and 11 average 10.5 and give 10.
            double avgRed = Math.Round(colorsList.Average(x => x.R));
            double avgGreen = Math.Round(colorsList.Average(x => x.G));
            double avgBlue = Math.Round(colorsList.Average(x => x.B));
            double avgAlpha = Math.Round(colorsList.Average(x => x.A));
            return Color.FromArgb((int)avgAlpha, (int)avgRed, (int)avgGreen, (int)avgBlue);
        }

        /// <summary>
        /// The alpha value is passed to FromArgb unchanged, and FromArgb throws for values outside
        /// 0-255.
        /// </summary>
        public static Color SetTransparency(this Color color, int alpha)
        {
            return Color.FromArgb(alpha: alpha, red: color.R, green: color.G, blue: color.B);
        }

        public static Color WithAlpha(this Color color, double alpha)
        {
            // Alpha is clamped to 0-1 and then scaled, so 0.5 gives 127.5, which rounds away from
            // zero to 128.
            var alphaValue = (int)Math.Round((Math.Clamp(alpha, 0d, 1d) * 255), MidpointRounding.AwayFromZero);
            return Color.FromArgb(alpha: alphaValue, red: color.R, green: color.G, blue: color.B);
        }

        public static Color Darken(this Color color, double ratio)
        {
            // The ratio is the share of brightness to remove, so 0.25 keeps 75% of each channel
            // and leaves alpha unchanged.
            ratio = 1 - Math.Clamp(ratio, 0, 1);
            // The int cast truncates, so R 101 × 0.75 = 75.75 gives 75.
            var red = (int)Math.Clamp(color.R * ratio, 0.001, 255);
            var green = (int)Math.Clamp(color.G * ratio, 0.001, 255);
            var blue = (int)Math.Clamp(color.B * ratio, 0.001, 255);
            return Color.FromArgb(alpha: color.A, red: red, green: green, blue: blue);
        }

        public static Color ToRGB(this Color color)
        {
            return Color.FromArgb(red: color.R, green: color.G, blue: color.B);
        }

        // Converts from HSL (H = 0 - 360, S = 0 - 100, L = 0 - 100) to RGB
        public static Color FromHsl(double h, double s, double l)
        {
            // The double modulo wraps negative hues, so -30 becomes 330.
            h = ((h % 360) + 360) % 360; // Ensure hue is within [0, 360)
            s /= 100;    // Convert to [0, 1]
            l /= 100;    // Convert to [0, 1]

            double c = (1 - Math.Abs(2 * l - 1)) * s; // Chroma
            double x = c * (1 - Math.Abs((h / 60) % 2 - 1)); // Second largest component
            double m = l - c / 2; // Lightness adjustment

            double r = 0, g = 0, b = 0;

            // The 60-degree sector chooses which channel gets chroma and which gets x. For
            // example, h 120, s 100, l 50 gives c 1, x 0 and m 0, which lands in the third branch
            // and yields pure green (0, 255, 0).
            if (h < 60) { r = c; g = x; b = 0; }
            else if (h < 120) { r = x; g = c; b = 0; }
            else if (h < 180) { r = 0; g = c; b = x; }
            else if (h < 240) { r = 0; g = x; b = c; }
            else if (h < 300) { r = x; g = 0; b = c; }
            else { r = c; g = 0; b = x; }

            // Apply lightness adjustment and convert to 0 - 255
            r = Math.Round((r + m) * 255);
            g = Math.Round((g + m) * 255);
            b = Math.Round((b + m) * 255);

            return Color.FromArgb((int)r, (int)g, (int)b); // Full opacity (A = 255)
        }
    }
}
