/*
 * Holds a color as double red, green, blue and white channels, on a 0–255 scale in most members.
 * It converts that color to and from packed KNX integers, tunable-white positions, HSB and HSV, a
 * percent scale and a quadratic LED curve. The public channel properties go through private
 * setters, which keep a cached intensity equal to the largest of red, green and blue; white is
 * kept apart. The intensity methods rescale the channels around the largest one and keep their
 * ratios. The RGBW helpers split a shared gray part off into white or fold it back in.
 */
using System;
using System.Drawing;

namespace fenrania.logic.Data
{
    public sealed class RGBValue
    {
        private RGB_COLOR rgb_color_1;
        private RGB_COLOR rgb_color_2;
        private RGB_COLOR rgb_color_3;
        private double color_red = 0;
        private double color_green = 0;
        private double color_blue = 0;
        private double color_white = 0;
        /// <summary>
        /// Cached maximum of red, green and blue, refreshed by the channel setters; the Intensity
        /// getter recomputes the maximum instead of reading this field.
        /// </summary>
        private double intensity = 0;
        private Color color;

        public double ColorRed
        {
            get
            {
                return color_red;
            }
            set
            {
                SetColorRed(value);
            }
        }

        public double ColorGreen
        {
            get
            {
                return color_green;
            }
            set
            {
                SetColorGreen(value);
            }
        }
        public double ColorBlue
        {
            get
            {
                return color_blue;
            }
            set
            {
                SetColorBlue(value);
            }
        }
        public double ColorWhite
        {
            get
            {
                return color_white;
            }
            set
            {
                SetColorWhite(value);
            }
        }
        public double Intensity
        {
            get
            {
                return GetIntensity();
            }
            set
            {
                SetIntensity(value);
            }
        }
        /// <summary>
        /// Setting takes only R, G and B from the Color, leaving white and the Color's alpha out;
        /// reading always returns alpha 255.
        /// </summary>
        public Color Color
        {
            get
            {
                return GetColor();
            }
            set
            {
                ColorRed = value.R;
                ColorGreen = value.G;
                ColorBlue = value.B;
            }
        }

        private Color GetColor()
        {
            // Channels are cast to byte, so fractional parts are dropped.
            return Color.FromArgb(255, (byte)color_red, (byte)color_green, (byte)color_blue);
        }

        public RGBValue(double red, double green, double blue)
        {
            ColorRed = red;
            ColorGreen = green;
            ColorBlue = blue;
        }
        public RGBValue(double red, double green, double blue, double white)
        {
            ColorRed = red;
            ColorGreen = green;
            ColorBlue = blue;
            ColorWhite = white;
        }
        /// <summary>
        /// Unpacks a 32-bit value with red in the top byte and white in the lowest, multiplying
        /// each byte by factor; To4ByteKNX reverses this. Example: 0xFF000080 with factor 1 gives
        /// red 255, green 0, blue 0, white 128.
        /// </summary>
        public RGBValue(double val, double factor)
        {
            ColorRed = (((uint)val & 0b11111111000000000000000000000000) >> 24) * factor;
            ColorGreen = (((uint)val & 0b00000000111111110000000000000000) >> 16) * factor;
            ColorBlue = (((uint)val & 0b00000000000000001111111100000000) >> 8) * factor;
            ColorWhite = ((uint)val & 0b00000000000000000000000011111111) * factor;
        }
        /// <summary>
        /// Builds a tunable-white color from a 0–100 position: 0 gives (255, 225, 195), 50 gives
        /// (255, 255, 255) and 100 gives (195, 225, 255).
        /// </summary>
        public RGBValue(double colorTemperature)
        {
            ColorRed = TW_CalculateRed(colorTemperature);
            ColorGreen = TW_CalculateGreen(colorTemperature);
            ColorBlue = TW_CalculateBlue(colorTemperature);
        }

        /// <summary>
        /// Preview color for a tunable-white light at a brightness that tops out at 100.
        /// </summary>
        public static RGBValue TwPreview(double colorTemperature, double brightness)
        {
            RGBValue rgb;
            // Zero brightness shows black instead of the one-third base tint that the formula
            // below would give.
            if (brightness == 0)
            {
                rgb = new RGBValue(0, 0, 0);
            }
            else
            {
                rgb = new RGBValue(colorTemperature);
                // Each channel becomes c/3 plus 2c/300 per brightness step, so brightness 100
                // gives the full channel and 50 gives two thirds. Example: red 255 at brightness
                // 50 gives 85 + 85 = 170.
                rgb.ColorRed = (rgb.ColorRed / 3) + ((rgb.ColorRed * 2 / 300) * brightness);
                rgb.ColorGreen = (rgb.ColorGreen / 3) + ((rgb.ColorGreen * 2 / 300) * brightness);
                rgb.ColorBlue = (rgb.ColorBlue / 3) + ((rgb.ColorBlue * 2 / 300) * brightness);
            }
            return rgb;
        }

        /// <summary>
        /// Packs truncated red, green and blue into one 24-bit number with red highest; white is
        /// ignored. Example: (255, 128, 0) gives 16744448.
        /// </summary>
        public double To3ByteKNX()
        {
            return ((uint)color_red << 16) + ((uint)color_green << 8) + (uint)color_blue;
        }
        /// <summary>
        /// Inverse of the two-argument constructor: each channel is divided by factor, truncated
        /// and shifted into its byte of a 32-bit value, with red highest and white lowest.
        /// </summary>
        public double To4ByteKNX(double factor)
        {
            uint value = ((uint)(color_red / factor) << 24) + ((uint)(color_green / factor) << 16) + ((uint)(color_blue / factor) << 8) + (uint)(color_white / factor);
            return value;
        }

        /// <summary>
        /// Squares a channel and divides by range to give a quadratic LED curve, which
        /// Calibrate_LED2Color undoes. Example: 128 with range 255 gives about 64.25, and the
        /// square root of 64.25 × 255 gives about 128 again.
        /// </summary>
        public static double Calibrated_Color2LED(double value, double range)
        {
            return Math.Pow(value, 2) / range;
        }
        /// <summary>
        /// Applies the curve to all four channels, white included.
        /// </summary>
        public static RGBValue Calibrated_Color2LED(RGBValue rgb, byte range)
        {
            return new RGBValue(Calibrated_Color2LED(rgb.ColorRed, range), Calibrated_Color2LED(rgb.ColorGreen, range), Calibrated_Color2LED(rgb.ColorBlue, range), Calibrated_Color2LED(rgb.ColorWhite, range));
        }
        public static double Calibrate_LED2Color(double value, byte range)
        {
            return Math.Sqrt(value * range);
        }
        public static RGBValue Calibrate_LED2Color(RGBValue rgb, byte range)
        {
            return new RGBValue(Calibrate_LED2Color(rgb.ColorRed, range), Calibrate_LED2Color(rgb.ColorGreen, range), Calibrate_LED2Color(rgb.ColorBlue, range), Calibrate_LED2Color(rgb.ColorWhite, range));
        }
        /// <summary>
        /// Converts a 0–100 percent to the 0–255 scale, so 100 gives 255; To100 goes the other way.
        /// </summary>
        public static double To255(double val)
        {
            return val * 2.55;
        }
        public static double To100(double val)
        {
            return val / 2.55;
        }
        /// <summary>
        /// These overloads use the three-channel constructor, so the result's white is 0.
        /// </summary>
        public static RGBValue To255(RGBValue val)
        {
            return new RGBValue(To255(val.color_red), To255(val.color_green), To255(val.color_blue));
        }
        public static RGBValue To100(RGBValue val)
        {
            return new RGBValue(To100(val.color_red), To100(val.color_green), To100(val.color_blue));
        }
        /// <summary>
        /// Parameter 1 selects HSV; every other value, including 0, selects HSB.
        /// </summary>
        public static ColorSpace Param2ColorSpace(int param)
        {
            switch (param)
            {
                case 1:
                    return ColorSpace.HSV;
                default:
                    return ColorSpace.HSB;
            }
        }
        /// <summary>
        /// Uses the same sector algorithm as ColorRGB.FromHSLA, but hue is in degrees and
        /// brightness serves as HSL lightness; channels come back as unrounded 0–255 doubles.
        /// Example: hue 0, saturation 1 and brightness 0.5 give max 1, min 0 and sector 0, so the
        /// result is (255, 0, 0).
        /// </summary>
        public static RGBValue FromHSB(double hue, double saturation, double brightness)
        {
            double r = brightness;
            double g = brightness;
            double b = brightness;
            double h = hue / 360;
            double max;

            if (brightness <= 0.5)
                max = brightness * (1d + saturation);
            else
                max = brightness + saturation - (brightness * saturation);

            if (max > 0)
            {
                double min = 2 * brightness - max;
                double relativeChroma = (max - min) / max;
                h *= 6;
                int sextant = (int)h;
                double fraction = h - sextant;
                double offset = max * relativeChroma * fraction;
                double rising = min + offset;
                double falling = max - offset;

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

            return new RGBValue(r * 255, g * 255, b * 255);
        }
        /// <summary>
        /// HSV to RGB with hue in degrees and saturation and brightness as fractions of 1: hi picks
        /// one of six 60-degree sectors and f is the position inside it. Example: hue 90,
        /// saturation 1 and brightness 1 give hi 1, f 0.5, v 255, p 0 and q 128, so the result is
        /// (128, 255, 0).
        /// </summary>
        public static RGBValue FromHSV(double hue, double saturation, double brightness)
        {
            int hi = Convert.ToInt32(Math.Floor(hue / 60)) % 6;
            double f = hue / 60 - Math.Floor(hue / 60);

            brightness = brightness * 255;
            // Convert.ToInt32 rounds to nearest with midpoints going to even, so 127.5 becomes
            // 128.
            int v = Convert.ToInt32(brightness);
            int p = Convert.ToInt32(brightness * (1 - saturation));
            int q = Convert.ToInt32(brightness * (1 - f * saturation));
            int t = Convert.ToInt32(brightness * (1 - (1 - f) * saturation));

            if (hi == 0) return new RGBValue(v, t, p);
            else if (hi == 1) return new RGBValue(q, v, p);
            else if (hi == 2) return new RGBValue(p, v, t);
            else if (hi == 3) return new RGBValue(p, q, v);
            else if (hi == 4) return new RGBValue(t, p, v);
            else return new RGBValue(v, p, q);
        }
        /// <summary>
        /// HSV saturation from truncated channels is 1 − min/max, and 0 for black so there is no
        /// division by zero. Example: (200, 100, 50) gives 0.75.
        /// </summary>
        public double GetSaturation_HSV()
        {
            int max = Math.Max((int)color_red, Math.Max((int)color_green, (int)color_blue)); // V
            int min = Math.Min((int)color_red, Math.Min((int)color_green, (int)color_blue));

            return (max == 0 ? 0 : 1d - (1d * min / max));
        }
        /// <summary>
        /// HSV value is the largest truncated channel divided by 255.
        /// </summary>
        public double GetBrightness_HSV()
        {
            int max = Math.Max((int)color_red, Math.Max((int)color_green, (int)color_blue)); // V

            return (max / 255d);
        }

        /// <summary>
        /// Starts from 0, so the cached intensity is never negative.
        /// </summary>
        private void UpdateIntensity()
        {
            double intensity = 0;
            if (this.color_red > intensity) intensity = this.color_red;
            if (this.color_green > intensity) intensity = this.color_green;
            if (this.color_blue > intensity) intensity = this.color_blue;
            this.intensity = intensity;
        }
        private void SetColorRed(double value)
        {
            color_red = value;
            UpdateIntensity();
        }
        private void SetColorGreen(double value)
        {
            color_green = value;
            UpdateIntensity();
        }
        private void SetColorBlue(double value)
        {
            color_blue = value;
            UpdateIntensity();
        }
        /// <summary>
        /// White does not feed into the cached intensity.
        /// </summary>
        private void SetColorWhite(double value)
        {
            color_white = value;
        }

        /// <summary>
        /// Ties go to red first, then green, so a single channel is always returned; (100, 100, 50)
        /// reports RED.
        /// </summary>
        private RGB_COLOR WhoIsMax()
        {
            if (color_red >= color_green && color_red >= color_blue) return RGB_COLOR.RED;
            if (color_green >= color_blue) return RGB_COLOR.GREEN;
            return RGB_COLOR.BLUE;
        }
        /// <summary>
        /// Uses the same tie order, but for the smallest channel.
        /// </summary>
        private RGB_COLOR WhoIsMin()
        {
            if (color_red <= color_green && color_red <= color_blue) return RGB_COLOR.RED;
            if (color_green <= color_blue) return RGB_COLOR.GREEN;
            return RGB_COLOR.BLUE;
        }
        /// <summary>
        /// Makes the same comparison as the private overload, but on another instance's channels;
        /// SetIntensityByMaster uses it.
        /// </summary>
        public RGB_COLOR WhoIsMax(RGBValue rgb)
        {
            if (rgb.ColorRed >= rgb.ColorGreen && rgb.ColorRed >= rgb.ColorBlue) return RGB_COLOR.RED;
            if (rgb.ColorGreen >= rgb.ColorBlue) return RGB_COLOR.GREEN;
            return RGB_COLOR.BLUE;
        }

        /// <summary>
        /// Scales value by newValue/oldValue and rounds with Math.Round, midpoints to even. When
        /// the old maximum is 0 the ratio is unknown, so the channel takes newValue.
        /// </summary>
        private double CalculateIntensity(double value, double oldValue, double newValue)
        {
            return oldValue == 0 ? newValue : Math.Round((value * newValue / oldValue));
        }
        /// <summary>
        /// Rescales the color so its largest channel equals value while the others keep their ratio
        /// to it. Example: (200, 100, 50) set to 100 gives green round(100 × 100 / 200) = 50, blue
        /// 25 and red 100. Fields are written directly, so UpdateIntensity is not called.
        /// </summary>
        private void SetIntensity(double value)
        {
            intensity = value;
            // For black, WhoIsMax reports RED and each CalculateIntensity call returns value,
            // which gives a gray at that level.
            switch (WhoIsMax())
            {
                case RGB_COLOR.RED:
                    // The largest channel is overwritten last because its old value is the divisor
                    // for the other two.
                    color_green = CalculateIntensity(color_green, color_red, value);
                    color_blue = CalculateIntensity(color_blue, color_red, value);
                    color_red = value;
                    break;

                case RGB_COLOR.GREEN:
                    color_red = CalculateIntensity(color_red, color_green, value);
                    color_blue = CalculateIntensity(color_blue, color_green, value);
                    color_green = value;
                    break;

                case RGB_COLOR.BLUE:
                    color_red = CalculateIntensity(color_red, color_blue, value);
                    color_green = CalculateIntensity(color_green, color_blue, value);
                    color_blue = value;
                    break;

                case RGB_COLOR.RED_GREEN:
                    color_blue = CalculateIntensity(color_blue, color_red, value);
                    color_red = value;
                    color_green = value;
                    break;

                case RGB_COLOR.RED_BLUE:
                    color_green = CalculateIntensity(color_green, color_red, value);
                    color_red = value;
                    color_blue = value;
                    break;

                case RGB_COLOR.GREEN_BLUE:
                    color_red = CalculateIntensity(color_red, color_green, value);
                    color_blue = value;
                    color_green = value;
                    break;

                case RGB_COLOR.RED_GREEN_BLUE:
                    color_red = value;
                    color_blue = value;
                    color_green = value;
                    break;
            }
        }
        /// <summary>
        /// Largest of red, green and blue, computed fresh each time; white is not considered.
        /// </summary>
        private double GetIntensity()
        {
            double value = color_blue;
            if (color_red > value) value = color_red;
            if (color_green > value) value = color_green;
            return value;
        }
        /// <summary>
        /// Works like SetIntensity, but the ratios come from master, so this instance's previous
        /// red, green and blue are discarded. Example: master (200, 100, 50) with value 100 gives
        /// (100, 50, 25).
        /// </summary>
        public void SetIntensityByMaster(double value, RGBValue master)
        {
            intensity = value;
            switch (WhoIsMax(master))
            {
                case RGB_COLOR.RED:
                    color_green = CalculateIntensity(master.ColorGreen, master.ColorRed, value);
                    color_blue = CalculateIntensity(master.ColorBlue, master.ColorRed, value);
                    color_red = value;
                    break;

                case RGB_COLOR.GREEN:
                    color_red = CalculateIntensity(master.ColorRed, master.ColorGreen, value);
                    color_blue = CalculateIntensity(master.ColorBlue, master.ColorGreen, value);
                    color_green = value;
                    break;

                case RGB_COLOR.BLUE:
                    color_red = CalculateIntensity(master.ColorRed, master.ColorBlue, value);
                    color_green = CalculateIntensity(master.ColorGreen, master.ColorBlue, value);
                    color_blue = value;
                    break;

                case RGB_COLOR.RED_GREEN:
                    color_blue = CalculateIntensity(master.ColorBlue, master.ColorRed, value);
                    color_red = value;
                    color_green = value;
                    break;

                case RGB_COLOR.RED_BLUE:
                    color_green = CalculateIntensity(master.ColorGreen, master.ColorRed, value);
                    color_red = value;
                    color_blue = value;
                    break;

                case RGB_COLOR.GREEN_BLUE:
                    color_red = CalculateIntensity(master.ColorRed, master.ColorGreen, value);
                    color_blue = value;
                    color_green = value;
                    break;

                case RGB_COLOR.RED_GREEN_BLUE:
                    color_red = value;
                    color_blue = value;
                    color_green = value;
                    break;
            }
        }

        /// <summary>
        /// Writes the fields directly, so the cached intensity is not refreshed, though the
        /// Intensity getter still reports the new maximum.
        /// </summary>
        public void CopyColorFromRGB(RGBValue rgb)
        {
            color_red = rgb.ColorRed;
            color_green = rgb.ColorGreen;
            color_blue = rgb.ColorBlue;
            color_white = rgb.ColorWhite;
        }

        /// <summary>
        /// Splits the shared gray part off into white: white becomes the smallest of red, green and
        /// blue, capped at 255, and is subtracted from each. Example: (200, 100, 50) gives (150,
        /// 50, 0) with white 50. The result is a new object, and this one is left unchanged.
        /// </summary>
        public RGBValue GetRGBW()
        {
            double min = 255;
            if (color_red < min) min = color_red;
            if (color_green < min) min = color_green;
            if (color_blue < min) min = color_blue;

            RGBValue rgbw = new RGBValue(color_red, color_green, color_blue);
            rgbw.color_white = min;
            rgbw.color_red -= rgbw.color_white;
            rgbw.color_green -= rgbw.color_white;
            rgbw.color_blue -= rgbw.color_white;

            return rgbw;
        }
        /// <summary>
        /// Folds white back into red, green and blue. If any sum passes 255, all three are scaled
        /// by 255 over the largest sum, so their ratios are kept. Example: (150, 50, 0) with white
        /// 150 gives sums (300, 200, 150), delta 0.15 and the result (255, 170, 127.5). The
        /// result's white is 0.
        /// </summary>
        public RGBValue NormalizeRGBW(RGBValue rgb)
        {
            double rNew = rgb.ColorRed + rgb.ColorWhite;
            double gNew = rgb.ColorGreen + rgb.ColorWhite;
            double bNew = rgb.ColorBlue + rgb.ColorWhite;

            // ddelta only decides whether scaling is needed; its size is not used afterwards.
            double ddelta = 0;
            if (rNew > 255) ddelta = rNew - 255;
            if (gNew > 255 + ddelta) ddelta = gNew - 255;
            if (bNew > 255 + ddelta) ddelta = bNew - 255;
            double delta = 0;
            if (ddelta > 0)
            {
                double max = rNew;
                if (gNew > max) max = gNew;
                if (bNew > max) max = bNew;
                delta = (max - 255) / max;
            }

            return new RGBValue(rNew - (delta * rNew), gNew - (delta * gNew), bNew - (delta * bNew));
        }

        /// <summary>
        /// Normalizes this instance's own channels into a new object.
        /// </summary>
        public RGBValue NormalizeRGBW()
        {
            return this.NormalizeRGBW(this);
        }

        /// <summary>
        /// Red stays at 255 below 50, then falls linearly by 60 across 50–100, so 100 gives 195.
        /// </summary>
        private byte TW_CalculateRed(double percent)
        {
            if (percent < 50)
            {
                return 255;
            }
            else
            {
                return (byte)(255 - ((60 * (percent - 50)) / 50));
            }
        }
        /// <summary>
        /// Green rises from 225 at 0 to 255 at 50, then falls back to 225 at 100.
        /// </summary>
        private byte TW_CalculateGreen(double percent)
        {
            if (percent < 50)
            {
                return (byte)(225 + ((30 * (percent)) / 50));
            }
            else
            {
                return (byte)(255 - ((30 * (percent - 50)) / 50));
            }
        }
        /// <summary>
        /// Blue is 255 above 50 and otherwise rises from 195 at 0 to 255 at 50.
        /// </summary>
        private byte TW_CalculateBlue(double percent)
        {
            if (percent > 50)
            {
                return 255;
            }
            else
            {
                return (byte)(195 + ((60 * percent) / 50));
            }
        }
    }
}
