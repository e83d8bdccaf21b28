/*
 * Base for the timing calculators. It holds the instruction list and the sample context, estimates
 * activity durations through a registry, and issues action block ids for each instance.
 */
using System.Collections.Generic;
using Telbezo.Palplus.PalPlusApi;
using Telbezo.Palplus.PalPlusObjects;

namespace Telbezo.Palplus.SampleLibrary.TimingInformation
{
    internal abstract class TimingCalculator
    {
        /// <summary>
        /// Parse cost per character of script size, in the same units as the clock.
        /// </summary>
        protected const double ParsingTimePerChar = 0.00012;

        protected readonly Fifo schedulingInstructions;
        protected ISampleContext context;

        private TimingCalculator() { }

        protected TimingCalculator(Fifo schedulingInstructions, ISampleContext context)
        {
            this.schedulingInstructions = schedulingInstructions;
            this.context = context;
        }

        protected internal abstract IList<IActionBlockTimingInformation> CreateActionBlocks();

        protected int NextActionblockId
        {
            get
            {
                // Starting from int.MaxValue, the first call gives (2147483647 + 1) % 2147483647 =
                // 1, and later calls return 2, 3 and so on. After int.MaxValue - 1 the next id is
                // 0.
                id += 1;
                id %= int.MaxValue;
                return (int)id;
            }
        }

        protected static TimingInfo EstimateExecutionTime(ActivityInstruction instruction, ref int currentTime)
        {
            var startTime = currentTime;

            var activityData = instruction.ActivityData;

            IActivityDurationCalculator calculator;
            // A calculator registered for the activity name is used if there is one. Otherwise a
            // default calculator is created for that name.
            if (!DurationCalculatorRegistry.Instances.TryGetValue(activityData.ActivityName, out calculator))
            {
                calculator = DurationCalculatorRegistry.DefaultActivityDurationCalculator(activityData.ActivityName);
            }

            // The calculator receives the current clock, and the clock moves by the duration it
            // returns. The TimingInfo spans exactly that advance.
            currentTime += calculator.CalculateDuration(activityData, currentTime);

            return new TimingInfo {StartTime = startTime, Duration = currentTime - startTime};
        }

        protected TimingInfo CreateTimingInfo(int startTime, int duration)
        {
            return new TimingInfo {StartTime = startTime, Duration = duration};
        }

        protected abstract IList<ISchedulingInstruction> SetupTimingInfoAndConsolidate(IList<ISchedulingInstruction> instructions);

        private uint id = int.MaxValue;
    }
}
