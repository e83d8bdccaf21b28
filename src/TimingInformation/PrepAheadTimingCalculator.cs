/*
 * Times the activities on one running clock that starts after the parse time, and merges each run
 * of activities into a synthetic ActivityInstruction whose span is closed by a SetBusy or by the
 * end of the list. It then emits a robot block for each merged span, typed PrepareSample or
 * PrepareSampleAhead by its position relative to the first SetBusy, and an analyzer block for each
 * SetBusy. Allocate, Release and WaitOverlap pass through without timing, and they produce no
 * blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telbezo.Palplus.SampleLibrary.TimingInformation
{
    internal class PrepAheadTimingCalculator : TimingCalculator
    {
        internal PrepAheadTimingCalculator(Fifo schedulingInstructions, ISampleContext context)
            : base(schedulingInstructions, context)
        {
        }

        protected internal override IList<IActionBlockTimingInformation> CreateActionBlocks()
        {
            var consolidatedInstructions = SetupTimingInfoAndConsolidate(schedulingInstructions);
            return CreateActionblockTimingInformation(consolidatedInstructions);
        }

        protected override IList<ISchedulingInstruction> SetupTimingInfoAndConsolidate(IList<ISchedulingInstruction> instructions)
        {
            var result = new List<ISchedulingInstruction>();
            TimingInfo timeInfo = null;
            var currentTime = 0;

            foreach (var instruction in instructions)
            {
                if (instruction is ParsingTimeInfo)
                {
                    // Parse time only advances the clock. The ParsingTimeInfo itself is not added
                    // to the result.
                    currentTime += (int)Math.Round((((ParsingTimeInfo)instruction).ScriptSize) * ParsingTimePerChar);
                }
                else
                {
                    var executionInstruction = instruction as ActivityInstruction;
                    if (executionInstruction != null)
                    {
                        // The clock advances by each activity's estimate. The open span keeps the
                        // first activity's start and adds up the durations, so activities of 4 and
                        // 6 starting at 2 give a span with start 2 and duration 10.
                        instruction.TimingInfo = EstimateExecutionTime(executionInstruction, ref currentTime);
                        if (timeInfo == null)
                        {
                            timeInfo = new TimingInfo();
                            timeInfo.StartTime = instruction.TimingInfo.StartTime;
                        }
                        timeInfo.Duration += instruction.TimingInfo.Duration;
                    }
                    else
                    {
                        var setBusyInstruction = instruction as SetBusyInstruction;
                        if (setBusyInstruction != null)
                        {
                            // SetBusy starts at the end of the preceding activities and does not
                            // advance the clock. It closes the open span, which is emitted just
                            // before it.
                            instruction.TimingInfo = new TimingInfo() { StartTime = currentTime, Duration = setBusyInstruction.Duration };
                            if (timeInfo != null)
                            {
                                result.Add(new ActivityInstruction { TimingInfo = timeInfo });
                            }
                            result.Add(instruction);
                            timeInfo = null;
                        }
                        else
                        {
                            // Other instructions keep their position, and they do not close the
                            // current span.
                            result.Add(instruction);
                        }
                    }
                }
            }
            if (timeInfo != null)
            {
                result.Add(new ActivityInstruction { TimingInfo = timeInfo });
            }
            return result;
        }

        private List<IActionBlockTimingInformation> CreateActionblockTimingInformation(IEnumerable<ISchedulingInstruction> instructions)
        {
            var actionBlocks = new List<IActionBlockTimingInformation>();
            foreach (var instruction in instructions)
            {
                if (instruction is ParsingTimeInfo)
                {
                    continue;
                }

                var activityInstruction = instruction as ActivityInstruction;
                if (activityInstruction != null)
                {
                    // Only the first SetBusy in the list decides the type. Spans that the
                    // extension reports as coming after it become PrepareSampleAhead, and the rest
                    // become PrepareSample.
                    var setBusyInstruction = instructions.OfType<SetBusyInstruction>().FirstOrDefault();
                    var actionBlockType = instructions.ToArray().RetrieveSchedulerInstructionsAfter<ActivityInstruction>(setBusyInstruction).Contains(activityInstruction)
                        ? ActionBlockType.PrepareSampleAhead
                        : ActionBlockType.PrepareSample;
                    var actionBlock = new ActionBlockTimingInfoEntity(actionBlockType, ResourceType.Robot, "RobotArmLeft", ActionBlockState.Pending);
                    actionBlock.Id = NextActionblockId;
                    actionBlock.StartTime = activityInstruction.TimingInfo.StartTime;
                    actionBlock.Duration = activityInstruction.TimingInfo.Duration;
                    actionBlocks.Add(actionBlock);
                    continue;
                }

                if (instruction is AllocateInstruction)
                {
                    continue;
                }

                if (instruction is ReleaseInstruction)
                {
                    continue;
                }

                if (instruction is WaitOverlapInstruction)
                {
                    continue;
                }

                var setBusy = instruction as SetBusyInstruction;
                if (setBusy != null)
                {
                    // The analyzer block copies the set-busy timing directly, with no
                    // prolongation.
                    var setBusyActionBlock = new ActionBlockTimingInfoEntity(ActionBlockType.SetBusy, ResourceType.Analyzer, setBusy.Injector.Name, ActionBlockState.Pending);
                    setBusyActionBlock.Id = NextActionblockId;
                    setBusyActionBlock.StartTime = setBusy.TimingInfo.StartTime;
                    setBusyActionBlock.Duration = setBusy.TimingInfo.Duration;
                    setBusyActionBlock.PrimaryDuration = setBusy.TimingInfo.Duration;
                    setBusyActionBlock.PrimaryProlongation = 0;
                    actionBlocks.Add(setBusyActionBlock);
                }
            }
            return actionBlocks;
        }
    }
}
