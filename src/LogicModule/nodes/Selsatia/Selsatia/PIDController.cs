/*
 * Adds a derivative term to the PI controller: ComputeOutput also keeps the previous Input and
 * subtracts LeadTime-weighted input rate, while enabling, restart and timeout handling stay in the
 * base class.
 */
using System;
using LogicModule.ObjectModel;
using LogicModule.ObjectModel.TypeSystem;

namespace fenrania.logic.Selsatia
{
    /// <summary>
    ///     Implements a proportional plus integral plus derivative feedback controller.
    /// </summary>
	public class PIDController : PIController
	{
        /// <summary>
        ///     Initializes a new instance of the <see cref="PIDController"/> class.
        /// </summary>
        /// <param name="context"></param>
        public PIDController(INodeContext context) : base(context)
        {
            LeadTime = TypeService.CreateTimeSpan("TIMESPAN", "LeadTime", TimeSpan.FromMinutes(30));
            LeadTime.MinValue = TimeSpan.FromSeconds(1);
        }

        [Parameter(IsDefaultShown = true,
                   DisplayOrder = 7)]
        public TimeSpanValueObject LeadTime { get; private set; }

        protected double? LastInput { get; private set; }

        protected override void ComputeOutput()
        {
            // Compute output
            var now = SchedulerService.Now;
            var gain = PERCENT_MAX / ProportionalBand.Value;
            var integralGain = gain / ResetTime.Value.TotalSeconds;
            var derivativeGain = gain * LeadTime.Value.TotalSeconds;

            var error = SetPoint.Value - Input.Value;
            double errorSum = 0;
            double inputRate = 0;
            // The rate uses Input, not error, so changing only SetPoint adds no derivative term.
            var inputDelta = LastInput.HasValue ? Input.Value - LastInput.Value : 0;
            if (LastExecution.HasValue)
            {
                var deltaTime = (now - LastExecution.Value).TotalSeconds;
                errorSum = ErrorSum + deltaTime * error;
                // The rate stays 0 on the first run after a reset and when two runs share the same
                // scheduler time.
                if (!deltaTime.Equals(0))
                {
                    inputRate = inputDelta / deltaTime;
                }
            }
            // Example with defaults: gain 25 times 1800 s gives 45000; Input rising 0.5 over 60 s
            // gives a derivative term of 375, so Output clamps to -100 unless other terms offset
            // it.
            var output = Clamp(gain * error + integralGain * errorSum - derivativeGain * inputRate, OUTPUT_MIN, OUTPUT_MAX);

            ErrorSum = errorSum;
            LastInput = Input.Value;
            LastOutput = output;
            Output.Value = output;

            LastExecution = now;
        }
    }
}
