/*
 * Runs a proportional-integral controller as a logic node. When Execute sees a new SetPoint or
 * Input value, it calls ComputeOutput, which turns the error (SetPoint minus Input) into an Output
 * clamped to -100..100 and keeps the running error integral and last execution time between runs.
 * Turning Enabled off zeroes Output and clears that stored state, and a true Restart input, when
 * present, also clears it. Each new Input value rearms a scheduler timeout; when it fires,
 * TimeoutSignal goes true and TimeoutMode decides what happens to Output.
 */
using System;
using LogicModule.Nodes.Helpers;
using LogicModule.ObjectModel;
using LogicModule.ObjectModel.TypeSystem;

namespace fenrania.logic.Selsatia
{
    /// <summary>
    ///     Implements a proportional plus integral feedback controller.
    /// </summary>
	public class PIController : LogicNodeBase
	{
        /// <summary>
        /// PERCENT_MAX sets the gain as 100 divided by ProportionalBand; OUTPUT_MIN and OUTPUT_MAX
        /// bound the result in ComputeOutput.
        /// </summary>
        protected const double PERCENT_MAX = 100;
        private const double FALLBACK_MIN = 0;
        private const double FALLBACK_MAX = 100;
        protected const double OUTPUT_MIN = -100;
        protected const double OUTPUT_MAX = 100;
        /// <summary>
        /// Null when no timeout is pending; UnscheduleTimeout uses it to cancel the pending call
        /// before a new one is armed.
        /// </summary>
        private SchedulerToken timeoutSchedulerToken;
        
        /// <summary>
        ///     Initializes a new instance of the <see cref="PIController"/> class.
        /// </summary>
        /// <param name="context"></param>
        public PIController(INodeContext context)
        {
            context.ThrowIfNull("context");
            TypeService = context.GetService<ITypeService>();
            SchedulerService = context.GetService<ISchedulerService>();
            SetPoint = TypeService.CreateDouble("NUMBER", "SetPoint");
            Input = TypeService.CreateDouble("NUMBER", "Input");
            Enabled = TypeService.CreateBool("BINARY", "Enabled", true);
            HasRestartInput = TypeService.CreateEnum("YES_NO_ENUM", "HasRestart", NodeHelperExtensions.YesNoEnum.AllowedValues, "No");
            // Restart exists only while this parameter is "Yes", and switching to "No" sets it to
            // null, which Execute checks. Setting the same value again keeps the existing Restart
            // object.
            HasRestartInput.ValueSet += (sender, args) =>
            {
                if (!args.NewValue.Equals(args.OldValue))
                {
                    Restart = args.NewValue.Equals("Yes") ? TypeService.CreateBool("BINARY", "Restart", false) : null;
                }
            };
            Output = TypeService.CreateDouble("FLOAT", "Output");
            Output.OutOfRangeBehavior = OutOfRangeBehavior.Clamp;
            Output.MinValue = OUTPUT_MIN;
            Output.MaxValue = OUTPUT_MAX;
            TimeoutSignal = TypeService.CreateBool("BINARY", "TimeoutSignal");
            ProportionalBand = TypeService.CreateDouble("PERCENT", "ProportionalBand", 4);
            // Keeps ProportionalBand above zero, since ComputeOutput divides by it.
            ProportionalBand.MinValue = float.Epsilon;
            ProportionalBand.MaxValue = PERCENT_MAX;
            ResetTime = TypeService.CreateTimeSpan("TIMESPAN", "ResetTime", TimeSpan.FromMinutes(120));
            // ResetTime divides the integral gain, so it is held to at least one second.
            ResetTime.MinValue = TimeSpan.FromSeconds(1);
            Timeout = TypeService.CreateTimeSpan("TIMESPAN", "Timeout", TimeSpan.FromMinutes(60));
            Timeout.MinValue = TimeSpan.FromSeconds(1);
            string[] TimeoutModeType =
            {
                "Continue",
                "Discontinue",
                "Fallback"
            };
            TimeoutMode = TypeService.CreateEnum("TimeoutModeType", "TimeoutMode", TimeoutModeType, "Continue");
            // FallbackValue is created on a change into "Fallback" and dropped on a change out, so
            // it is non-null while the mode is "Fallback".
            TimeoutMode.ValueSet += (sender, args) =>
            {
                if ((string)args.NewValue == "Fallback" && (string)args.OldValue != "Fallback")
                {
                    FallbackValue = TypeService.CreateDouble("PERCENT", "FallbackValue", 0);
                    FallbackValue.MinValue = FALLBACK_MIN;
                    FallbackValue.MaxValue = FALLBACK_MAX;
                }
                else if ((string)args.NewValue != "Fallback" && (string)args.OldValue == "Fallback")
                {
                    FallbackValue = null;
                }
            };

        }

        [Input(IsDefaultShown = true,
               IsInput = true,
               DisplayOrder = 1)]
        public DoubleValueObject SetPoint { get; private set; }

        [Input(IsDefaultShown = true,
               IsInput = true,
               DisplayOrder = 2)]
        public DoubleValueObject Input { get; private set; }

        [Input(IsDefaultShown = false,
               IsInput = false,
               DisplayOrder = 3)]
        public BoolValueObject Enabled { get; private set; }

        [Input(DisplayOrder = 10, InitOrder = 2, IsRequired = true)]
        public BoolValueObject Restart { get; set; }

        [Output(IsDefaultShown = true,
                DisplayOrder = 1,
                IsRequired = true)]
        public DoubleValueObject Output { get; private set; }
        
        [Output(IsDefaultShown = true, DisplayOrder = 2)]
        public BoolValueObject TimeoutSignal { get; private set; }
        
        [Parameter(IsDefaultShown = true,
                   DisplayOrder = 5)]
        public DoubleValueObject ProportionalBand { get; private set; }

        [Parameter(IsDefaultShown = true,
                   DisplayOrder = 6)]
        public TimeSpanValueObject ResetTime { get; private set; }

        [Parameter(DisplayOrder = 9,
                   InitOrder = 1,
                   IsDefaultShown = false)]
        public EnumValueObject HasRestartInput { get; set; }
                   
        [Parameter(IsDefaultShown = false,
                   DisplayOrder = 11,
                   InitOrder = 1)]
        public EnumValueObject TimeoutMode { get; private set; }

        [Parameter(IsDefaultShown = false,
                   DisplayOrder = 12)]
        public TimeSpanValueObject Timeout { get; private set; }

        [Parameter(IsDefaultShown = false,
                   DisplayOrder = 13,
                   InitOrder = 2)]
        public DoubleValueObject FallbackValue { get; private set; }

        /// <summary>
        /// Accumulated error in error-seconds, carried between ComputeOutput calls and zeroed by
        /// Reset.
        /// </summary>
        internal double ErrorSum { get; set; }

        [CLSCompliant(false)]
        protected ITypeService TypeService { get; private set; }

        protected ISchedulerService SchedulerService { get; private set; }

        protected bool IsEnabled { get; set; }

        protected double? LastOutput { get; set; }

        protected DateTime? LastExecution { get; set; }

        public override void Startup()
        {
            base.Startup();
            IsEnabled = Enabled.Value;
        }

        public override void Execute()
        {
            // Only changes of Enabled act; sending the current value again does nothing.
            if (Enabled.WasSet)
            {
                if (Enabled.Value && !IsEnabled)
                {
                    // Enable the controller
                    IsEnabled = true;
                }
                else if (!Enabled.Value && IsEnabled)
                {
                    // Disable the controller
                    IsEnabled = false;
                    // Disabling stops the timeout, drives Output to 0 and clears the integral,
                    // then returns so nothing is computed this cycle even if inputs arrived.
                    UnscheduleTimeout();
                    Output.Value = 0;
                    TimeoutSignal.Value = false;
                    Reset();
                    return;
                }
            }
            // A true Restart clears the integral and timing, so the next computation is
            // proportional only.
            if (Restart != null && Restart.WasSet)
            {
                if (Restart.HasValue && Restart.Value)
                {
                    Reset();
                }
            }
            // Computes only when both values exist and at least one arrived this cycle; a SetPoint
            // change alone recomputes but leaves the timeout running.
            if (IsEnabled && (Input.WasSet || SetPoint.WasSet) && Input.HasValue && SetPoint.HasValue)
            {
                if (Input.WasSet)
                {
                    // A new Input cancels any pending timeout and clears the signal before
                    // recomputing.
                    UnscheduleTimeout();
                    TimeoutSignal.Value = false;
                }
                
                ComputeOutput();

                if (Input.WasSet)
                {
                    // Rearmed after computing, so the timeout measures time since the latest
                    // Input.
                    ScheduleTimeout();
                }
            }
        }

        protected static double Clamp(double value, double min, double max)
        {
            return value > max ? max : (value < min ? min : value);
        }

        protected virtual void ComputeOutput()
        {
            // Compute output
            var now = SchedulerService.Now;
            // With defaults, a band of 4 gives gain 25, and a reset time of 7200 s gives an
            // integral gain of 25/7200 per second.
            var gain = PERCENT_MAX / ProportionalBand.Value;
            var integralGain = gain / ResetTime.Value.TotalSeconds;
            
            var error = SetPoint.Value - Input.Value;
            double errorSum = 0;
            // The first run after Reset has no previous time, so the integral stays 0; later runs
            // add the current error times the elapsed seconds.
            if (LastExecution.HasValue)
            {
                var deltaTime = (now - LastExecution.Value).TotalSeconds;
                errorSum = ErrorSum + deltaTime * error;
            }
            // Example: SetPoint 21 and Input 20 give error 1 and a proportional term of 25; if the
            // next run is 60 s later with the same error, errorSum is 60 and Output is about 25 +
            // 25/7200*60 = 25.21.
            var output = Clamp(gain * error + integralGain * errorSum, OUTPUT_MIN, OUTPUT_MAX);
            Output.Value = output;

            ErrorSum = errorSum;
            LastOutput = output;
            LastExecution = now;
        }

        protected void ScheduleTimeout()
        {
            timeoutSchedulerToken = SchedulerService.InvokeIn(Timeout.Value, OnTimeout);
        }

        protected void UnscheduleTimeout()
        {
            // Does nothing when no timeout is pending.
            if (timeoutSchedulerToken != null)
            {
                SchedulerService.Remove(timeoutSchedulerToken);
                timeoutSchedulerToken = null;
            }
        }

        private void OnTimeout()
        {
            TimeoutSignal.Value = true;
            // The token is cleared because this call has already fired.
            timeoutSchedulerToken = null;

            // "Continue" writes the last computed output again; nothing is written if no output
            // was computed since the last reset.
            if (TimeoutMode.Value == "Continue" && LastOutput.HasValue)
            {
                Output.Value = LastOutput.Value;
            }
            if (TimeoutMode.Value == "Fallback" && FallbackValue.HasValue)
            {
                Output.Value = FallbackValue.Value;
            }
            // Every mode except "Discontinue" rearms the timer, so the timeout action repeats each
            // Timeout period until new Input arrives or the controller is disabled.
            if (TimeoutMode.Value != "Discontinue")
            {
                ScheduleTimeout();
            }
        }

        private void Reset()
        {
            // After this, the next ComputeOutput treats itself as the first run.
            ErrorSum = 0;
            LastOutput = null;
            LastExecution = null;
        }
    }
}
