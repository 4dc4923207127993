/*
 * Holds an 8-bit RGBA color and builds it from HSL input, with helpers that read hue, saturation
 * and brightness back from integer channels through System.Drawing.Color. FromHSL passes full
 * alpha to FromHSLA, which takes hue, saturation, lightness and alpha as fractions of 1 and scales
 * each result to a 0–255 byte. GetHue divides degrees by 360, so its output fits the 0–1 hue that
 * FromHSLA takes.
 */
using System;

namespace fenrania.logic.Data
{
    public class ColorRGB
    {
        public byte R;
        public byte G;
        public byte B;
        public byte A;

        /// <summary>
        /// A new instance starts as opaque white.
        /// </summary>
        public ColorRGB()
        {
            R = 255;
            G = 255;
            B = 255;
            A = 255;
        }

        public static ColorRGB FromHSL(double H, double S, double L)
        {
            return FromHSLA(H, S, L, 1);
        }

        public static ColorRGB FromHSLA(double H, double S, double L, double A)
        {
            // Alpha above 1 is clamped so the byte conversion below gets at most 255.
            if (A > 1) A = 1;
            double r = L;
            double g = L;
            double b = L;

            // max is the strongest channel in the HSL formula; with saturation 0 it equals L, min
            // equals L too, and all channels stay L (gray).
            double max;
            if (L <= 0.5)
                max = L * (1 + S);
            else
                max = L + S - (L * S);

            if (max > 0)
            {
                double min = 2 * L - max;
                double relativeChroma = (max - min) / max;
                // Hue is scaled to 0–6: the integer part picks one of six sectors of the color
                // wheel and the fraction places it inside. Example: H 0.25 gives 1.5, sector 1,
                // fraction 0.5.
                H *= 6;
                int sextant = (int)H;
                double fraction = H - sextant;
                double offset = max * relativeChroma * fraction;
                double rising = min + offset;
                double falling = max - offset;

                // In each sector one channel sits at max, one at min, and one rises or falls
                // linearly between them.
                switch (sextant)
                {
                    case 0:
                        r = max;
                        g = rising;
                        b = min;
                        break;

                    case 1:
                        r = falling;
                        g = max;
                        b = min;
                        break;

                    case 2:
                        r = min;
                        g = max;
                        b = rising;
                        break;

                    case 3:
                        r = min;
                        g = falling;
                        b = max;
                        break;

                    case 4:
                        r = rising;
                        g = min;
                        b = max;
                        break;

                    case 5:
                        r = max;
                        g = min;
                        b = falling;
                        break;
                }
            }

            ColorRGB rgb = new ColorRGB();

            // Convert.ToByte rounds to the nearest integer, with midpoints going to even, rather
            // than truncating.
            rgb.R = Convert.ToByte(r * 255);
            rgb.G = Convert.ToByte(g * 255);
            rgb.B = Convert.ToByte(b * 255);
            rgb.A = Convert.ToByte(A * 255);

            return rgb;
        }

        public static float GetHue(int red, int green, int blue)
        {
            return System.Drawing.Color.FromArgb(red, green, blue).GetHue() / 360;
        }

        public static float GetSaturation(int red, int green, int blue)
        {
            return System.Drawing.Color.FromArgb(red, green, blue).GetSaturation();
        }

        public static float GetBrightness(int red, int green, int blue)
        {
            return System.Drawing.Color.FromArgb(red, green, blue).GetBrightness();
        }
    }
}
