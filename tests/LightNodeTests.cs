/*
 * Tests the CPNode colour node and the TWNode tunable-white node through NodeRun: button presses
 * and holds go in as input telegrams with clock waits between them, and the switch, colour and
 * colour-temperature outputs they cause are compared. Status inputs such as RGB_RM, Blue_RM and
 * TW_State set the value a dimming hold starts from, and both nodes share the toggle and
 * localization behaviour tested at the end.
 */
using System.Linq;
using Xunit;

namespace fenrania.logic.Selsatia.Tests
{
    public class LightNodeTests
    {
        /// <summary>
        /// Takes the number after "RGB=" and splits it into red, green and blue bytes; for example
        /// 16711680 is 0xFF0000, which gives [255, 0, 0].
        /// </summary>
        private static int[] Rgb(string output)
        {
            var value = (int)double.Parse(output.Substring("RGB=".Length));
            return new[] { value >> 16 & 0xFF, value >> 8 & 0xFF, value & 0xFF };
        }

        /// <summary>
        /// Parses every output as a "TW=" value, so it fits only batches that set TW alone.
        /// </summary>
        private static double[] TW(string[] outputs)
        {
            return outputs.Select(output => double.Parse(output.Substring("TW=".Length))).ToArray();
        }

        /// <summary>
        /// A press toggles and its release sends nothing. The second press switches off because the
        /// node keeps the state it last switched to. A LightState telegram replaces that state, so
        /// the next press switches on again.
        /// </summary>
        [Theory]
        [InlineData("CPNode")]
        [InlineData("TWNode")]
        public void ThePushButtonTogglesFromTheLightState(string nodeClass)
        {
            var run = new NodeRun(nodeClass);

            Assert.Equal(new[] { "SwitchOnOff=True" }, run.Send("ButtonSwitchOnOff=true"));
            Assert.Empty(run.Send("ButtonSwitchOnOff=false"));
            Assert.Equal(new[] { "SwitchOnOff=False" }, run.Send("ButtonSwitchOnOff=true", "ButtonSwitchOnOff=false"));
            Assert.Equal(new[] { "SwitchOnOff=True" }, run.Send("LightState=false", "ButtonSwitchOnOff=true"));
        }

        [Fact]
        public void CPNodeCyclesTheHueWhileAButtonIsHeldFromTheRGBStatus()
        {
            var run = new NodeRun("CPNode", "Mode=MODE_TWO_BUTTON_DIMMING", "KnxMode=KNX_3BYTE");
            // A 100 ms press switches instead of dimming.
            Assert.Equal(new[] { "SwitchOnOff=True" }, run.Send("ButtonDimUp=true", "wait 100", "ButtonDimUp=false"));
            run.Send("RGB_RM=16711680");

            // up: from red towards yellow, a step every 400 ms once the button is held for StartDimDelay
            var up = run.Send("ButtonDimUp=true", "wait 2500", "ButtonDimUp=false").Select(Rgb).ToArray();
            Assert.Equal(5, up.Length);
            // Red stays full and blue stays zero while green rises. The ordering check allows
            // equal neighbours, and no step follows the release.
            Assert.All(up, rgb => Assert.True(rgb[0] == 255 && rgb[1] > 0 && rgb[2] == 0));
            Assert.Equal(up.Select(rgb => rgb[1]).OrderBy(green => green), up.Select(rgb => rgb[1]));
            Assert.Empty(run.Send("wait 2000"));

            // down: from red towards magenta, never grey
            var down = run.Send("ButtonDimDown=true", "wait 2500", "ButtonDimDown=false").Select(Rgb).ToArray();
            Assert.Equal(5, down.Length);
            Assert.All(down, rgb => Assert.True(rgb[0] == 255 && rgb[1] == 0 && rgb[2] > 0));
            Assert.Equal(down.Select(rgb => rgb[2]).OrderBy(blue => blue), down.Select(rgb => rgb[2]));
        }

        [Fact]
        public void CPNodeDrivesRedGreenAndBlueInPercentFromTheirStatusAndTheSingleButtonTurnsOnEveryHold()
        {
            // Only Blue_RM is fed back, so each 1200 ms hold starts from pure blue. The second
            // hold goes the other way round the hue, raising red instead of green.
            var run = new NodeRun("CPNode", "Mode=MODE_SINGLE_BUTTON_DIMMING");
            run.Send("Blue_RM=100");

            // first hold: back from blue towards cyan; second hold: on from blue towards magenta
            Assert.Equal(new[] { "Green=5", "Blue=99", "Green=10" }, run.Send("ButtonDimUpDown=true", "wait 1200", "ButtonDimUpDown=false"));
            Assert.Equal(new[] { "Red=5", "Green=0", "Red=10" }, run.Send("ButtonDimUpDown=true", "wait 1200", "ButtonDimUpDown=false"));
        }

        [Fact]
        public void TWNodeRampsFromTheStatusToTheLimitsAndTheSingleButtonTurnsOnEveryHold()
        {
            var run = new NodeRun("TWNode", "Mode=MODE_SINGLE_BUTTON_DIMMING");

            // No TW_State is sent, so the status never changes. The first values of both holds lie
            // within 100 of 4000: the second hold does not start from the 2700 the first one
            // reached, but reverses direction and ramps up to 6000.
            var down = TW(run.Send("ButtonDimUpDown=true", "wait 20000", "ButtonDimUpDown=false"));
            Assert.InRange(down[0], 3900, 4000);
            Assert.Equal(down.OrderByDescending(tw => tw), down);
            Assert.Equal(2700, down.Last());

            var up = TW(run.Send("ButtonDimUpDown=true", "wait 20000", "ButtonDimUpDown=false"));
            Assert.InRange(up[0], 4000, 4100);
            Assert.Equal(up.OrderBy(tw => tw), up);
            Assert.Equal(6000, up.Last());
            Assert.Empty(run.Send("wait 5000"));
        }

        [Fact]
        public void TWNodeTwoButtonsRampBetweenMinValueWarmAndMaxValueCold()
        {
            // The configured limits replace the 2700 and 6000 ends. From status 4500, each 20 s
            // hold ends at its limit.
            var run = new NodeRun("TWNode", "Mode=MODE_TWO_BUTTON_DIMMING", "MinValue_Warm=3000", "MaxValue_Cold=5000");
            run.Send("TW_State=4500");

            Assert.Equal(5000, TW(run.Send("ButtonDimUp=true", "wait 20000", "ButtonDimUp=false")).Last());
            Assert.Equal(3000, TW(run.Send("ButtonDimDown=true", "wait 20000", "ButtonDimDown=false")).Last());
            // A press released with no wait switches instead of dimming.
            Assert.Equal(new[] { "SwitchOnOff=True" }, run.Send("ButtonDimDown=true", "ButtonDimDown=false"));
        }

        /// <summary>
        /// Keys missing in German fall back to the English text, and "fr" also gets English. A key
        /// found nowhere comes back unchanged.
        /// </summary>
        [Theory]
        [InlineData("CPNode", "de", "KnxMode", "Art der Ansteuerung")]
        [InlineData("CPNode", "de", "DimPercent", "Dim by...")]
        [InlineData("CPNode", "de", "Unknown", "Unknown")]
        [InlineData("TWNode", "de", "TW", "Farbtemperatur")]
        [InlineData("TWNode", "fr", "TW", "Colortemperature")]
        [InlineData("TWNode", "en", "Unknown", "Unknown")]
        public void LocalizeFallsBackToEnglishThenToTheKey(string nodeClass, string language, string key, string label)
        {
            Assert.Equal(label, new NodeRun(nodeClass).Host.Node.Localize(language, key));
        }
    }
}
