/*
 * Tests the PI and PID controller nodes through NodeRun: each test configures a node, sends inputs
 * and clock waits, and compares the exact output sets of each batch, in order. StartPI fixes the
 * setpoint at 21, so every error below is 21 minus the input, and ProportionalBand=4 makes the
 * proportional term 25 per unit of error.
 */
using System;
using Xunit;

namespace fenrania.logic.Selsatia.Tests
{
    public class ControllerTests
    {
        private static NodeRun StartPI(params string[] configuration)
        {
            var run = new NodeRun("PIController", configuration);
            // The setpoint goes in as a telegram after start; any outputs it causes are dropped,
            // because the next Send clears the list.
            run.Send("SetPoint=21");
            return run;
        }

        /// <summary>
        /// With ResetTime two minutes, the integral adds 25 times the error times the elapsed
        /// seconds over 120. After 30 s, input 20.5 adds 25 × 0.5 × 30 / 120 = 3.125 to P 12.5,
        /// giving 15.625. Input 10 gives P 275 and input 40 gives P −475, and the output clamps
        /// both.
        /// </summary>
        [Fact]
        public void PIControllerAddsTheIntegralOfTheErrorAndClampsAtPlusMinus100()
        {
            var run = StartPI("ProportionalBand=4", "ResetTime=00:02:00");

            Assert.Equal(new[] { "TimeoutSignal=False", "Output=25" }, run.Send("Input=20"));
            Assert.Equal(new[] { "TimeoutSignal=False", "Output=15.625" }, run.Send("wait 30000", "Input=20.5"));
            Assert.Equal(new[] { "TimeoutSignal=False", "Output=100" }, run.Send("Input=10"));
            Assert.Equal(new[] { "TimeoutSignal=False", "Output=-100" }, run.Send("Input=40"));
        }

        [Fact]
        public void DisablingGivesOutputZeroAndResetsTheIntegral()
        {
            var run = StartPI("ProportionalBand=4", "ResetTime=00:02:00");
            run.Send("Input=20", "wait 30000");

            // Disabling sends Output=0 before TimeoutSignal=False, and an input sent while
            // disabled sets nothing. After re-enabling, input 20 gives a plain 25 with no integral
            // left.
            Assert.Equal(new[] { "Output=0", "TimeoutSignal=False" }, run.Send("Enabled=false"));
            Assert.Empty(run.Send("Input=20"));
            Assert.Equal(new[] { "TimeoutSignal=False", "Output=25" }, run.Send("Enabled=true", "Input=20"));
        }

        [Fact]
        public void RestartResetsTheIntegral()
        {
            var run = StartPI("ProportionalBand=4", "ResetTime=00:02:00", "HasRestart=Yes");
            run.Send("Input=20", "wait 30000");

            // After Restart the output is plain P 25. The next 30 s at error 1 add 25 × 1 × 30 /
            // 120 = 6.25, giving 31.25.
            Assert.Equal(new[] { "TimeoutSignal=False", "Output=25" }, run.Send("Restart=true", "Input=20"));
            Assert.Equal(new[] { "TimeoutSignal=False", "Output=31.25" }, run.Send("wait 30000", "Input=20"));
        }

        [Theory]
        [InlineData("TimeoutMode=Continue", new[] { "TimeoutSignal=True", "Output=25" }, new[] { "TimeoutSignal=True", "Output=25" })]
        [InlineData("TimeoutMode=Fallback FallbackValue=30", new[] { "TimeoutSignal=True", "Output=30" }, new[] { "TimeoutSignal=True", "Output=30" })]
        [InlineData("TimeoutMode=Discontinue", new[] { "TimeoutSignal=True" }, new string[0])]
        public void WithNoNewInputForTimeoutTheModeDecidesTheOutput(string mode, string[] firstTimeout, string[] secondTimeout)
        {
            // The mode string is split on spaces together with the rest, so one InlineData can
            // carry two assignments. Nothing fires at 59 s and the timeout fires at 60 s. A minute
            // later, Continue repeats 25, Fallback sends FallbackValue, and Discontinue sends
            // nothing.
            var run = StartPI(("ProportionalBand=4 Timeout=00:01:00 " + mode).Split(' '));
            run.Send("Input=20");

            Assert.Empty(run.Send("wait 59000"));
            Assert.Equal(firstTimeout, run.Send("wait 1000"));
            Assert.Equal(secondTimeout, run.Send("wait 60000"));
        }

        [Fact]
        public void NewInputRestartsTheTimeout()
        {
            var run = StartPI("ProportionalBand=4", "Timeout=00:01:00");
            run.Send("Input=20", "wait 50000", "Input=20");

            // The second input at 50 s moves the deadline to 110 s.
            Assert.Empty(run.Send("wait 50000"));
            Assert.Contains("TimeoutSignal=True", run.Send("wait 10000"));
        }

        [Fact]
        public void PIDControllerAddsTheLeadTimeTermOfTheInputRate()
        {
            var run = new NodeRun("PIDController", "ProportionalBand=4", "ResetTime=00:00:10", "LeadTime=00:00:10");
            run.Send("SetPoint=21");

            Assert.Equal(new[] { "TimeoutSignal=False", "Output=25" }, run.Send("Input=20"));
            // P 12.5 + I 2.5 * 0.5 * 10 s - D 250 * 0.5 / 10 s: a rising input damps the output
            Assert.Equal(new[] { "TimeoutSignal=False", "Output=12.5" }, run.Send("wait 10000", "Input=20.5"));
        }

        [Fact]
        public void ParametersOutsideTheirRangeOrValuesAreRefused()
        {
            // Each refused value throws inside the NodeRun constructor, so StartPI never returns a
            // run.
            Assert.Throws<ArgumentOutOfRangeException>(() => StartPI("ProportionalBand=0"));
            Assert.Throws<ArgumentOutOfRangeException>(() => StartPI("Timeout=00:00:00"));
            Assert.Throws<ArgumentException>(() => StartPI("TimeoutMode=Sometimes"));
        }
    }
}
