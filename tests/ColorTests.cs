/*
 * Tests the colour types ColorRGB and RGBValue with xUnit. It covers conversion from HSL, HSB and
 * HSV, hue, saturation and brightness of a colour, packing into 3- and 4-byte KNX values, the
 * tunable-white preview, intensity scaling, white extraction, LED calibration, and 0–100 and 0–255
 * scaling. Most tests compare channels through AssertRgb, which rounds to a number of decimal
 * places, six unless a test gives fewer.
 */
using fenrania.logic.Data;
using Xunit;

namespace fenrania.logic.Selsatia.Tests
{
    public class ColorTests
    {
        /// <summary>
        /// Checks only red, green and blue; tests that need the white channel assert it separately.
        /// </summary>
        private static void AssertRgb(double red, double green, double blue, RGBValue rgb, int precision = 6)
        {
            Assert.Equal(red, rgb.ColorRed, precision);
            Assert.Equal(green, rgb.ColorGreen, precision);
            Assert.Equal(blue, rgb.ColorBlue, precision);
        }

        /// <summary>
        /// The hue is a fraction of the full circle, and the alpha must always be 255. The mixed
        /// case follows the common HSL formula: for 0.25, 0.5, 0.75 the chroma is (1 − |2·0.75 −
        /// 1|)·0.5 = 0.25 and the base is 0.625. That gives 0.75, 0.875 and 0.625 of 255, which is
        /// 191, 223, 159. Zero lightness must give black.
        /// </summary>
        [Theory]
        [InlineData(0.5 / 6, 1, 0.5, 255, 128, 0)]
        [InlineData(1.5 / 6, 1, 0.5, 128, 255, 0)]
        [InlineData(2.5 / 6, 1, 0.5, 0, 255, 128)]
        [InlineData(3.5 / 6, 1, 0.5, 0, 128, 255)]
        [InlineData(4.5 / 6, 1, 0.5, 128, 0, 255)]
        [InlineData(5.5 / 6, 1, 0.5, 255, 0, 128)]
        [InlineData(0.25, 0.5, 0.75, 191, 223, 159)]
        [InlineData(0.25, 1, 0, 0, 0, 0)]
        public void ColorRGBFromHSLTakesEachSextantOfTheHue(double hue, double saturation, double lightness, int red, int green, int blue)
        {
            var color = ColorRGB.FromHSL(hue, saturation, lightness);

            Assert.Equal(new[] { red, green, blue, 255 }, new int[] { color.R, color.G, color.B, color.A });
        }

        [Fact]
        public void ColorRGBGivesHueSaturationAndBrightnessOfAColour()
        {
            // GetHue answers in fractions of the circle, so blue is 2/3. Brightness must behave as
            // HSL lightness, (max + min) / 2, so pure red gives 0.5.
            Assert.Equal(2 / 3f, ColorRGB.GetHue(0, 0, 255), 6);
            Assert.Equal(0, ColorRGB.GetHue(255, 0, 0));
            Assert.Equal(1, ColorRGB.GetSaturation(255, 0, 0));
            Assert.Equal(0, ColorRGB.GetSaturation(128, 128, 128));
            Assert.Equal(0.5f, ColorRGB.GetBrightness(255, 0, 0));
        }

        [Fact]
        public void RGBValueConvertsToAndFromKNXValues()
        {
            // The bytes 10, 20, 30 and 40 of the word must come out doubled as red, green, blue
            // and white with the argument 2. To4ByteKNX(2) packs them back into the same word,
            // while To3ByteKNX packs the channels as they stand: 20, 40, 60 is 0x14283C.
            var rgbw = new RGBValue(0x0A141E28u, 2);
            AssertRgb(20, 40, 60, rgbw);
            Assert.Equal(80, rgbw.ColorWhite);

            Assert.Equal(0x0A141E28u, rgbw.To4ByteKNX(2));
            Assert.Equal(0x14283Cu, rgbw.To3ByteKNX());

            // Assigning Color replaces the channels, and To3ByteKNX puts red in the high byte:
            // 200, 100, 50 gives 0xC86432.
            rgbw.Color = System.Drawing.Color.FromArgb(200, 100, 50);
            Assert.Equal(0xC86432u, rgbw.To3ByteKNX());
        }

        [Fact]
        public void RGBValueComesFromHSBAndHSV()
        {
            // FromHSB takes degrees and keeps fractions, since lightness 0.75 gives 127.5. FromHSV
            // at 45° must give exactly 191 although 0.75 · 255 is 191.25, so that channel comes
            // out whole.
            AssertRgb(0, 255, 0, RGBValue.FromHSB(120, 1, 0.5));
            AssertRgb(255, 127.5, 127.5, RGBValue.FromHSB(0, 1, 0.75));
            AssertRgb(0, 0, 255, RGBValue.FromHSV(240, 1, 1));
            AssertRgb(255, 191, 0, RGBValue.FromHSV(45, 1, 1));
            Assert.Equal(RGB_COLOR.RED, new RGBValue(0, 0, 0).WhoIsMax(RGBValue.FromHSV(350, 1, 1)));
            Assert.Equal(0.5, RGBValue.FromHSV(0, 0.5, 1).GetSaturation_HSV(), 2);
            Assert.Equal(1, RGBValue.FromHSV(0, 0.5, 1).GetBrightness_HSV());
        }

        [Fact]
        public void TwPreviewTintsFromWarmToColdAndDimsWithTheBrightness()
        {
            // Brightness 0.0001 still yields a third of the warm tint (85, 75, 65 from 255, 225,
            // 195). Only brightness 0 gives black.
            AssertRgb(255, 225, 195, RGBValue.TwPreview(0, 100));
            AssertRgb(255, 255, 255, RGBValue.TwPreview(50, 100));
            AssertRgb(195, 225, 255, RGBValue.TwPreview(100, 100));
            AssertRgb(85, 75, 65, RGBValue.TwPreview(0, 0.0001), 1);
            AssertRgb(0, 0, 0, RGBValue.TwPreview(0, 0));
        }

        [Fact]
        public void IntensityScalesTheColoursByTheStrongest()
        {
            // Intensity is the strongest channel. Setting it to 100 halves 200, 100, 50 to 100,
            // 50, 25. SetIntensityByMaster takes the master's proportions scaled so its strongest
            // channel equals the intensity: 20, 200, 100 at 100 gives 10, 100, 50. A black colour
            // or a black master turns into grey at the intensity.
            var rgb = new RGBValue(200, 100, 50);
            Assert.Equal(200, rgb.Intensity);

            rgb.Intensity = 100;
            AssertRgb(100, 50, 25, rgb);

            rgb.SetIntensityByMaster(100, new RGBValue(20, 200, 100));
            AssertRgb(10, 100, 50, rgb);
            rgb.SetIntensityByMaster(60, new RGBValue(20, 100, 200));
            AssertRgb(6, 30, 60, rgb);

            var black = new RGBValue(0, 0, 0);
            black.Intensity = 128;
            AssertRgb(128, 128, 128, black);
            black.SetIntensityByMaster(64, new RGBValue(0, 0, 0));
            AssertRgb(64, 64, 64, black);
        }

        [Fact]
        public void RGBWTakesTheWhiteOutAndNormalizePutsItBackWithin255()
        {
            // GetRGBW moves the smallest channel, 100, into white, leaving 100, 50, 0.
            // NormalizeRGBW adds it back. For 200, 0, 0 plus white 100 the sum 300, 100, 100 is
            // scaled by 255/300 to 255, 85, 85.
            var rgbw = new RGBValue(200, 150, 100).GetRGBW();
            AssertRgb(100, 50, 0, rgbw);
            Assert.Equal(100, rgbw.ColorWhite);
            AssertRgb(200, 150, 100, rgbw.NormalizeRGBW());

            AssertRgb(255, 85, 85, new RGBValue(200, 0, 0, 100).NormalizeRGBW());
        }

        [Fact]
        public void CalibrationAndScalesConvertBothWays()
        {
            // The expected values fit value² / scale: 128² / 256 = 64 and 51² / 255 = 10.2. The
            // inverse, √(64 · 255) ≈ 127.7, rounds to 128. To255 and To100 scale linearly between
            // percent and 0–255.
            Assert.Equal(64, RGBValue.Calibrated_Color2LED(128, 256));
            Assert.Equal(128, RGBValue.Calibrate_LED2Color(64, 255), 0);
            var led = RGBValue.Calibrated_Color2LED(new RGBValue(255, 0, 51, 255), 255);
            AssertRgb(255, 0, 10.2, led);
            AssertRgb(255, 0, 51, RGBValue.Calibrate_LED2Color(led, 255));

            Assert.Equal(255, RGBValue.To255(100), 9);
            Assert.Equal(100, RGBValue.To100(255), 9);
            AssertRgb(255, 127.5, 0, RGBValue.To255(new RGBValue(100, 50, 0)));
            AssertRgb(100, 50, 0, RGBValue.To100(new RGBValue(255, 127.5, 0)));
        }
    }
}
