/*
 * Builds a fixed set of action blocks from one total activity time. Every activity is timed in
 * turn on a running clock, and only their durations are summed into a single synthetic
 * ActivityInstruction. That span becomes one PrepareSample robot block, one WaitOverlapped block
 * per unit of carrying capacity of each overlapping target, and one SetBusy analyzer block, all
 * with the same start and duration. OverlappingTargets must be assigned before CreateActionBlocks
 * is called, because the block loop enumerates it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telbezo.Palplus.SampleLibrary.TimingInformation
{
    internal class StandardMethodTimingCalculator : TimingCalculator
    {
        internal StandardMethodTimingCalculator(Fifo schedulingInstructions, ISampleContext context)
            : base(schedulingInstructions, context)
        {
        }

        internal IEnumerable<OverlappingTargetInfo> OverlappingTargets
        {
            set { overlappingTargets = value; }
        }

        protected internal override IList<IActionBlockTimingInformation> CreateActionBlocks()
        {
            var consolidatedInstructions = SetupTimingInfoAndConsolidate(schedulingInstructions);
            return CreateActionBlockTimingInformation(consolidatedInstructions);
        }

        protected override IList<ISchedulingInstruction> SetupTimingInfoAndConsolidate(IList<ISchedulingInstruction> instructions)
        {
            var result = new List<ISchedulingInstruction>();
            // The summed TimingInfo is never given a start, so the single span starts at 0 even
            // when parse time pushed the first activity later.
            var timeInfo = new TimingInfo();
            var currentTime = 0;

            foreach (var instruction in instructions)
            {
                if (instruction is ParsingTimeInfo)
                {
                    currentTime += (int)Math.Round((((ParsingTimeInfo)instruction).ScriptSize) * ParsingTimePerChar);
                }
                else
                {
                    var executionInstruction = instruction as ActivityInstruction;
                    if (executionInstruction != null)
                    {
                        instruction.TimingInfo = EstimateExecutionTime(executionInstruction, ref currentTime);
                        // Only activity durations are added. Parse time moves the clock but is not
                        // part of the total.
                        timeInfo.Duration += instruction.TimingInfo.Duration;
                    }
                }
            }

            result.Add(new ActivityInstruction {TimingInfo = timeInfo});

            return result;
        }

        private List<IActionBlockTimingInformation> CreateActionBlockTimingInformation(IEnumerable<ISchedulingInstruction> instructions)
        {
            // Exactly one instruction is expected, which is the shape
            // SetupTimingInfoAndConsolidate produces.
            if (instructions.Count() != 1)
            {
                throw new InvalidOperationException("Wrong number of instructions.");
            }

            var activityInstruction = instructions.ElementAt(0);
            var startTime = activityInstruction.TimingInfo.StartTime;
            var duration = activityInstruction.TimingInfo.Duration;

            var actionBlocks = new List<IActionBlockTimingInformation>();
            actionBlocks.Add(new ActionBlockTimingInfoEntity(
                    type: ActionBlockType.PrepareSample,
                    resourceType: ResourceType.Robot,
                    resourceName: "RobotArmLeft",
                    state: ActionBlockState.Pending
                )
            {
                Id = NextActionblockId,
                StartTime = startTime,
                Duration = duration
            });

            foreach (var overlappingTarget in overlappingTargets)
            {
                // One block per unit of capacity. For example, targets with capacities 2 and 1 add
                // 3 WaitOverlapped blocks, for 5 blocks in all.
                for (var i = 0; i < overlappingTarget.CarryingCapacity; i++)
                {
                    actionBlocks.Add(new ActionBlockTimingInfoEntity(
                        type: ActionBlockType.WaitOverlapped,
                        resourceType: ResourceType.OverlappingResource,
                        resourceName: overlappingTarget.ResourceName,
                        state: ActionBlockState.Pending
                    )
                    {
                        Id = NextActionblockId,
                        StartTime = startTime,
                        Duration = duration,
                        PrimaryDuration = duration,
                        PrimaryProlongation = 0
                    });
                }
            }

            actionBlocks.Add(new ActionBlockTimingInfoEntity(
                    type: ActionBlockType.SetBusy,
                    resourceType: ResourceType.Analyzer,
                    resourceName: "GC1",
                    state: ActionBlockState.Pending
                )
            {
                Id = NextActionblockId,
                StartTime = startTime,
                Duration = duration,
                PrimaryDuration = duration,
                PrimaryProlongation = 0
            });

            return actionBlocks;
        }

        private IEnumerable<OverlappingTargetInfo> overlappingTargets;
    }
}
