/*
 * Gives each scheduling instruction a start time and a duration by walking the list with one
 * running clock, and checks the order of the Allocate, Release, WaitOverlap and SetBusy tokens as
 * it goes. It then groups runs of activity, directive and change-liquid instructions into
 * SchedulingBlockInstruction objects, splitting them at each WaitOverlap or SetBusy. Finally it
 * turns the blocks, the wait-overlaps and the set-busy into action block entries.
 * CreateActionBlocks runs these three passes in order, and each later pass reads the TimingInfo
 * written by the one before it. The first pass also changes the shared list in place, by inserting
 * cloned Release/Allocate pairs before some wait-overlaps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telbezo.Palplus.Base.Exceptions;
using NLog;
using System.Globalization;
using Telbezo.Palplus.PalPlusObjects;

namespace Telbezo.Palplus.SampleLibrary.TimingInformation
{
    internal class NWaitOverlapTimingCalculator : TimingCalculator
    {
        private const bool USE_STRINGENT_SYNTAX = false;
        private static readonly Logger logger = LogManager.GetLogger(typeof(NWaitOverlapTimingCalculator).FullName);

        internal NWaitOverlapTimingCalculator(Fifo schedulingInstructions, ISampleContext context)
            : base(schedulingInstructions, context)
        {
        }

        protected internal override IList<IActionBlockTimingInformation> CreateActionBlocks()
        {
            // Timing must be set up before the action blocks are built, because block start times,
            // durations and release offsets are all read from the TimingInfo stored on the
            // instructions.
            var consolidatedInstructions = SetupTimingInfoAndConsolidate(schedulingInstructions);
            return CreateActionBlockTimingInformation(consolidatedInstructions);
        }

        protected override IList<ISchedulingInstruction> SetupTimingInfoAndConsolidate(IList<ISchedulingInstruction> instructions)
        {
            SetupTimingInfo(instructions);
            return CoalesceInstructions(instructions);
        }

        /// <summary>
        /// A state machine keyed on `last`, the most recent overlap token. Only Allocate, Release,
        /// WaitOverlap and SetBusy update it, and other instructions only advance the clock.
        /// `executionCandidateFound` records whether an activity was seen since the last
        /// WaitOverlap, and `setBusyFound` locks the sequence so that only Release may follow.
        /// </summary>
        private static void SetupTimingInfo(IList<ISchedulingInstruction> instructions)
        {
            var currentTime = 0;
            var setBusyFound = false;
            var executionCandidateFound = false;
            ISchedulingInstruction current = null;
            ISchedulingInstruction last = null;

            // Iterates over a snapshot, because ImplyReleaseAndReAllocate inserts clones into
            // `instructions` during the loop. The inserted clones are therefore not visited here.
            foreach (var instruction in instructions.ToArray())
            {
                if (instruction is AllocateInstruction || instruction is ReleaseInstruction || instruction is WaitOverlapInstruction || instruction is SetBusyInstruction)
                {
                    // Once a SetBusy has been seen, any later overlap token other than Release
                    // aborts. For example, Allocate, SetBusy, Allocate throws on the second
                    // Allocate.
                    if (setBusyFound && !(instruction is ReleaseInstruction))
                    {
                        throw new PalInvalidOperationException(string.Format(CultureInfo.InvariantCulture, "'{0}' must not occur after 'SetBusy'!", instruction.Name));
                    }
                    current = instruction;
                }
                else
                {
                    // Clearing `current` keeps non-overlap instructions from replacing `last` at
                    // the end of the iteration.
                    current = null;
                }

                if (current != null)
                {
                    // The very first overlap token decides whether the sequence is valid at all.
                    // Anything other than Allocate throws.
                    if (last == null)
                    {
                        if (current is AllocateInstruction)
                        {
                            HandleAllocateInstruction(current as AllocateInstruction, ref currentTime);
                        }
                        else
                        {
                            throw new PalInvalidOperationException("1st overlap associated token has to be an 'Allocate'!");
                        }
                    }
                    else if (last is AllocateInstruction)
                    {
                        if (current is AllocateInstruction)
                        {
                            HandleAllocateInstruction(current as AllocateInstruction, ref currentTime);
                        }
                        else if (current is ReleaseInstruction)
                        {
                            HandleReleaseInstruction(current as ReleaseInstruction, ref currentTime);
                        }
                        else if (current is WaitOverlapInstruction)
                        {
                            // A WaitOverlap right after an Allocate needs no preceding activity.
                            // It only restarts the activity tracking for the next WaitOverlap.
                            executionCandidateFound = false;
                            HandleWaitOverlapInstruction(current as WaitOverlapInstruction, ref currentTime);
                        }
                        else if (current is SetBusyInstruction)
                        {
                            HandleSetBusyInstruction(current as SetBusyInstruction, ref currentTime);
                        }
                    }
                    else if (last is ReleaseInstruction)
                    {
                        if (current is AllocateInstruction)
                        {
                            HandleAllocateInstruction(current as AllocateInstruction, ref currentTime);
                        }
                        else if (current is ReleaseInstruction)
                        {
                            HandleReleaseInstruction(current as ReleaseInstruction, ref currentTime);
                        }
                        else if (current is WaitOverlapInstruction)
                        {
                            // After a Release, a WaitOverlap is accepted only if
                            // PendingAllocations reports resources still held for it. Otherwise it
                            // throws.
                            if (instructions.PendingAllocations(current).Any())
                            {
                                // Between two wait-overlaps there must be at least one activity,
                                // because the flag is cleared at every WaitOverlap and set only by
                                // an ActivityInstruction.
                                if (!executionCandidateFound)
                                {
                                    throw new PalInvalidOperationException("'WaitOverlap'-token is not expected immediately after 'WaitOverlap'!");
                                }
                                executionCandidateFound = false;
                                var currentWaitOverlap = current as WaitOverlapInstruction;
                                // The implied release/allocate pair is timed at the current clock
                                // before HandleWaitOverlapInstruction advances it. Both clones
                                // therefore share the wait-overlap's start time.
                                ImplyReleaseAndReAllocate(instructions, currentWaitOverlap, ref currentTime);
                                HandleWaitOverlapInstruction(currentWaitOverlap, ref currentTime);
                                logger.Info("'WaitOverlap' immediatly after a 'Release' encountered, but there are still allocated resources.");
                            }
                            else
                            {
                                throw new PalInvalidOperationException("'WaitOverlap'-token found, but no resource is allocated!");
                            }
                        }
                        else if (current is SetBusyInstruction)
                        {
                            HandleSetBusyInstruction(current as SetBusyInstruction, ref currentTime);
                        }
                    }
                    else if (last is WaitOverlapInstruction)
                    {
                        if (current is AllocateInstruction)
                        {
                            HandleAllocateInstruction(current as AllocateInstruction, ref currentTime);
                        }
                        else if (current is ReleaseInstruction)
                        {
                            HandleReleaseInstruction(current as ReleaseInstruction, ref currentTime);
                        }
                        else if (current is WaitOverlapInstruction)
                        {
                            // Same rule as after a Release: two wait-overlaps with no activity
                            // between them throw. Here no pending-allocation check is made first.
                            if (!executionCandidateFound)
                            {
                                throw new PalInvalidOperationException("'WaitOverlap'-token is not expected immediately after 'WaitOverlap'!");
                            }
                            executionCandidateFound = false;
                            var currentWaitOverlap = current as WaitOverlapInstruction;
                            ImplyReleaseAndReAllocate(instructions, currentWaitOverlap, ref currentTime);
                            HandleWaitOverlapInstruction(currentWaitOverlap, ref currentTime);
                        }
                        else if (current is SetBusyInstruction)
                        {
                            HandleSetBusyInstruction(current as SetBusyInstruction, ref currentTime);
                        }
                    }
                    else if (last is SetBusyInstruction)
                    {
                        // After SetBusy, the check at the top of the loop has already rejected
                        // every token except Release.
                        if (current is ReleaseInstruction)
                        {
                            HandleReleaseInstruction(current as ReleaseInstruction, ref currentTime);
                        }
                        else
                        {
                            throw new PalInvalidOperationException("ReSharper says 'HeuristicUnreachableCode'.");
                        }
                    }
                }
                else if (instruction is ParsingTimeInfo)
                {
                    // Parse time advances the clock before any later activity, so the first
                    // activity starts after parsing.
                    HandleParseTimeInstruction(instruction as ParsingTimeInfo, ref currentTime);
                }
                else if (instruction is ActivityInstruction)
                {
                    // Marks that an activity now sits between wait-overlaps, which allows the next
                    // WaitOverlap that follows a Release or WaitOverlap.
                    executionCandidateFound = true;
                    HandleActivityInstruction(instruction as ActivityInstruction, ref currentTime);
                }
                else if (instruction is ChangeLiquidInstruction)
                {
                    HandleChangeLiquidInstruction(instruction as ChangeLiquidInstruction, ref currentTime);
                }
                else if (instruction is SchedulerDirectiveInstruction)
                {
                    HandleSchedulerDirectiveInstruction(instruction as SchedulerDirectiveInstruction, ref currentTime);
                }

                // `last` and `setBusyFound` are updated only after the token is handled. A SetBusy
                // is therefore checked against its predecessor, and the lock applies from the next
                // token on.
                if (current != null)
                {
                    if (current is SetBusyInstruction)
                    {
                        setBusyFound = true;
                    }
                    last = current;
                }
            }
        }

        /// <summary>
        /// Folds each unbroken run of activity, directive and change-liquid instructions into one
        /// SchedulingBlockInstruction, closed by WaitOverlap, SetBusy or the end of the list. All
        /// other instructions pass through in place.
        /// </summary>
        private IList<ISchedulingInstruction> CoalesceInstructions(IEnumerable<ISchedulingInstruction> instructions)
        {
            var result = new List<ISchedulingInstruction>();

            TimingInfo consolidatedTiming = null;
            List<ISchedulingInstruction> consolidatedInstructions = null;
            // Holds the duration of the last ParsingTimeInfo seen before the first block, and is
            // added to that first block only.
            var parsingTime = 0;
            var firstBlockSeen = false;

            foreach (var instruction in instructions)
            {
                if (instruction is ParsingTimeInfo)
                {
                    parsingTime = instruction.TimingInfo.Duration;
                }

                // These three kinds make up a block. A new block takes its start from its first
                // member.
                if (instruction is ActivityInstruction || instruction is SchedulerDirectiveInstruction || instruction is ChangeLiquidInstruction)
                {
                    if (consolidatedTiming == null)
                    {
                        consolidatedTiming = new TimingInfo();
                        consolidatedTiming.StartTime = instruction.TimingInfo.StartTime;
                        consolidatedInstructions = new List<ISchedulingInstruction>();
                    }

                    var duration = instruction.TimingInfo.Duration;

                    // FYI: This matches the (timing) semantic of the parser.
                    if (!firstBlockSeen)
                    {
                        // The first block starts at 0 and absorbs the parsing time: parse 2, then
                        // an activity at 2 lasting 5, gives StartTime 0 and Duration 7. firstBlockSeen is
                        // never reset.
                        consolidatedTiming.StartTime = 0;
                        consolidatedTiming.Duration += parsingTime;
                        firstBlockSeen = true;
                    }

                    // A block's duration is the sum of its members' durations. For example, two
                    // activities of 5 and 3 give 8.
                    consolidatedTiming.Duration += duration;
                    consolidatedInstructions.Add(instruction);
                }
                else if (instruction is WaitOverlapInstruction || instruction is SetBusyInstruction)
                {
                    if (consolidatedTiming != null)
                    {
                        result.Add(new SchedulingBlockInstruction(consolidatedInstructions) { TimingInfo = consolidatedTiming });
                    }
                    result.Add(instruction);

                    consolidatedTiming = null;
                    if (consolidatedInstructions != null)
                    {
                        consolidatedInstructions.Clear();
                        consolidatedInstructions = null;
                    }
                }
                else
                {
                    // Allocate, Release and ParsingTimeInfo do not close a block. They are
                    // appended at once, so one that occurs inside a run appears in `result` ahead
                    // of the block that surrounds it.
                    result.Add(instruction);
                }
            }

            // A run still open at the end of the list becomes the last block.
            if (consolidatedTiming != null)
            {
                result.Add(new SchedulingBlockInstruction(consolidatedInstructions) { TimingInfo = consolidatedTiming });
            }

            return result;
        }

        /// <summary>
        /// Maps the coalesced list to action blocks. Each SchedulingBlockInstruction becomes a
        /// robot block. Each WaitOverlap becomes one WaitOverlapped block per allocation it waits
        /// on. The SetBusy becomes an analyzer block that merges the last InjectSample block into
        /// its span.
        /// </summary>
        private IList<IActionBlockTimingInformation> CreateActionBlockTimingInformation(IList<ISchedulingInstruction> instructions)
        {
            var actionBlocks = new List<IActionBlockTimingInformation>();
            var alreadyHandled = new Stack<AllocateInstruction>();
            SetBusyInstruction setBusyInstruction = null;

            foreach (var instruction in instructions.ToArray())
            {
                // `next` is the instruction right after this one, or null at the end. It is used
                // only to spot a block that is directly followed by SetBusy.
                var index = instructions.IndexOf(instruction);
                var next = instructions.Count > index + 1 ? instructions.ElementAt(index + 1) : null;

                if (instruction is SchedulingBlockInstruction)
                {
                    var schedulingBlockInstruction = (SchedulingBlockInstruction)instruction;

                    // The block type follows its position. Any block after the SetBusy is PutTray,
                    // a block directly before SetBusy is InjectSample, and every other block is
                    // PutIncubator.
                    var actionblockType = ActionBlockType.PutIncubator;
                    var startTime = schedulingBlockInstruction.TimingInfo.StartTime;

                    if (setBusyInstruction != null)
                    {
                        actionblockType = ActionBlockType.PutTray;
                    }
                    else if (next is SetBusyInstruction)
                    {
                        actionblockType = ActionBlockType.InjectSample;
                    }

                    var actionBlock = new ActionBlockTimingInfoEntity(actionblockType, ResourceType.Robot, "RobotArmLeft", ActionBlockState.Pending);
                    actionBlock.Id = NextActionblockId;
                    actionBlock.StartTime = startTime;
                    actionBlock.Duration = schedulingBlockInstruction.TimingInfo.Duration;
                    // Duration parameter names of earlier wait-overlaps are listed as start-time
                    // offsets. Those durations did not advance the clock, so the start has to be
                    // shifted by them later.
                    actionBlock.StartTimeOffsetVariableNames.AddRange(instructions.GetWaitOverlapsBefore(schedulingBlockInstruction).ToArray().GetDurationParamNames());
                    // The children are keyed by `actionBlocks.Count` before the add, which is the
                    // index this block will hold in the returned list.
                    context.Add(actionBlocks.Count, schedulingBlockInstruction.Children);

                    actionBlocks.Add(actionBlock);
                }
                else if (instruction is WaitOverlapInstruction)
                {
                    var waitOverlapInstruction = (WaitOverlapInstruction)instruction;
                    // `alreadyHandled` ensures each allocation yields exactly one WaitOverlapped
                    // block, even when it is still pending at several wait-overlaps.
                    foreach (var allocateInstruction in instructions.PendingAllocations(waitOverlapInstruction).Where(allocate => !alreadyHandled.Contains(allocate)))
                    {
                        ReleaseInstruction releaseInstruction;
                        instructions.TryGetCorrespondingRelease(allocateInstruction, out releaseInstruction);
                        var actionBlock = new ActionBlockTimingInfoEntity(
                            type: ActionBlockType.WaitOverlapped,
                            resourceType: ResourceType.OverlappingResource,
                            resourceName: allocateInstruction.Resource.Name,
                            state: ActionBlockState.Pending
                        );

                        if (waitOverlapInstruction.DurationGivenAsParam)
                        {
                            actionBlock.SampleListDurationParamName = waitOverlapInstruction.SampleListDurationParamName;
                        }

                        actionBlock.Id = NextActionblockId;
                        actionBlock.StartTime = allocateInstruction.TimingInfo.StartTime;
                        // The block spans from the allocation to the start of its matching
                        // release. For example, an allocate at 10 and a release at 50 give
                        // Duration 40.
                        actionBlock.Duration = releaseInstruction.TimingInfo.StartTime - allocateInstruction.TimingInfo.StartTime;
                        actionBlock.StartTimeOffsetVariableNames.AddRange(instructions.GetWaitOverlapsBefore(waitOverlapInstruction).ToArray().GetDurationParamNames());
                        actionBlock.PrimaryProlongationVariableNames.AddRange(instructions.GetWaitOverlapsInScope(waitOverlapInstruction, releaseInstruction).ToArray().GetDurationParamNames());
                        actionBlock.PrimaryDuration = waitOverlapInstruction.DurationGivenAsParam ? 0 : waitOverlapInstruction.Duration;
                        actionBlock.WaitStartTime = waitOverlapInstruction.TimingInfo.StartTime;

                        // The prolongation is the part of the span beyond the wait itself. With
                        // Duration 40 and a literal wait of 30, PrimaryProlongation is 10. With a
                        // parameter-given wait, PrimaryDuration is 0 and the whole 40 counts as
                        // prolongation.
                        actionBlock.PrimaryProlongation = actionBlock.Duration - actionBlock.PrimaryDuration;
                        actionBlock.MaxDuration = waitOverlapInstruction.MaxDuration;

                        if (waitOverlapInstruction.MaxDurationGivenAsParam)
                        {
                            actionBlock.SampleListMaxDurationParamName = waitOverlapInstruction.SampleListMaxDurationParamName;
                        }

                        actionBlocks.Add(actionBlock);

                        alreadyHandled.Push(allocateInstruction);
                    }
                }
                else if (instruction is SetBusyInstruction)
                {
                    // Kept for the rest of the loop, so that blocks after this point are typed
                    // PutTray.
                    setBusyInstruction = (SetBusyInstruction)instruction;
                    // The set-busy block absorbs the most recent InjectSample block. It takes that
                    // block's start, and its duration is the injection plus the literal busy time.
                    var injectActionBlock = actionBlocks.LastOrDefault(actionblock => actionblock.Type == ActionBlockType.InjectSample);

                    var setBusyActionBlock = new ActionBlockTimingInfoEntity(
                        ActionBlockType.SetBusy,
                        resourceType: ResourceType.Analyzer,
                        resourceName: setBusyInstruction.Injector.Name,
                        state: ActionBlockState.Pending
                    );

                    if (setBusyInstruction.DurationGivenAsParam)
                    {
                        setBusyActionBlock.SampleListDurationParamName = setBusyInstruction.SampleListDurationParamName;
                    }

                    setBusyActionBlock.Id = NextActionblockId;
                    // For example, an injection block starting at 20 with duration 8 and a literal
                    // SetBusy of 60 give StartTime 20, Duration 68, PrimaryDuration 60 and
                    // PrimaryProlongation 8.
                    setBusyActionBlock.StartTime = (injectActionBlock != null ? injectActionBlock.StartTime : setBusyInstruction.TimingInfo.StartTime);
                    setBusyActionBlock.Duration = (injectActionBlock != null ? injectActionBlock.Duration : 0) + (setBusyInstruction.DurationGivenAsParam ? 0 : setBusyInstruction.TimingInfo.Duration);
                    setBusyActionBlock.StartTimeOffsetVariableNames.AddRange(instructions.GetWaitOverlapsBefore(setBusyInstruction).ToArray().GetDurationParamNames());

                    setBusyActionBlock.PrimaryDuration = setBusyInstruction.DurationGivenAsParam ? 0 : setBusyInstruction.TimingInfo.Duration;
                    setBusyActionBlock.PrimaryProlongation = (injectActionBlock != null ? injectActionBlock.Duration : 0);

                    actionBlocks.Add(setBusyActionBlock);
                }
            }
            return actionBlocks;
        }

        /// <summary>
        /// Allocate and Release are points in time with zero duration, and they leave the clock
        /// unchanged.
        /// </summary>
        private static void HandleAllocateInstruction(AllocateInstruction instruction, ref int currentTime)
        {
            instruction.TimingInfo = new TimingInfo { StartTime = currentTime, Duration = 0 };
        }

        private static void HandleReleaseInstruction(ReleaseInstruction instruction, ref int currentTime)
        {
            instruction.TimingInfo = new TimingInfo { StartTime = currentTime, Duration = 0 };
        }

        /// <summary>
        /// The clock advances only for a literal duration. A parameter-given duration is stored but
        /// skipped here, and appears later as an offset variable name.
        /// </summary>
        private static void HandleWaitOverlapInstruction(WaitOverlapInstruction instruction, ref int currentTime)
        {
            instruction.TimingInfo = new TimingInfo { StartTime = currentTime, Duration = instruction.Duration };
            if (!instruction.DurationGivenAsParam)
            {
                currentTime += instruction.Duration;
            }
        }

        /// <summary>
        /// SetBusy records its duration but leaves the clock where it is.
        /// </summary>
        private static void HandleSetBusyInstruction(SetBusyInstruction instruction, ref int currentTime)
        {
            instruction.TimingInfo = new TimingInfo { StartTime = currentTime, Duration = instruction.Duration };
        }

        private static void HandleActivityInstruction(ActivityInstruction instruction, ref int currentTime)
        {
            instruction.TimingInfo = EstimateExecutionTime(instruction, ref currentTime);
        }

        /// <summary>
        /// Child activities are timed one after another on the shared clock. The directive's
        /// duration is the sum of all its children's durations, including the TimingInfo that
        /// non-activity children already carry.
        /// </summary>
        private static void HandleSchedulerDirectiveInstruction(SchedulerDirectiveInstruction instruction, ref int currentTime)
        {
            var innerTime = 0;
            var startTime = currentTime;
            foreach (var child in instruction.Children)
            {
                if (child is ActivityInstruction)
                {
                    HandleActivityInstruction(child as ActivityInstruction, ref currentTime);
                }
                innerTime += child.TimingInfo.Duration;
            }

            instruction.TimingInfo = new TimingInfo { StartTime = startTime, Duration = innerTime };
        }

        private static void HandleChangeLiquidInstruction(ChangeLiquidInstruction instruction, ref int currentTime)
        {
            instruction.TimingInfo = new TimingInfo { StartTime = currentTime, Duration = 0 };
        }

        private static void HandleParseTimeInstruction(ParsingTimeInfo instruction, ref int currentTime)
        {
            // The clock advances first, so StartTime is the end of parsing. A ScriptSize of 25000
            // gives round(3.0) = 3, which moves the clock from 0 to 3 and stores StartTime 3,
            // Duration 3.
            var duration = (int)Math.Round((instruction.ScriptSize) * ParsingTimePerChar);
            currentTime += duration;
            instruction.TimingInfo = new TimingInfo { StartTime = currentTime, Duration = duration };
        }

        /// <summary>
        /// For each allocation that HandledAllocations reports for this wait-overlap, clones its
        /// Release and Allocate. The clones are placed before the wait-overlap, so the resource is
        /// released and taken again ahead of the next wait.
        /// </summary>
        private static void ImplyReleaseAndReAllocate(IList<ISchedulingInstruction> instructions, WaitOverlapInstruction waitOverlap, ref int currentTime)
        {
            // FYI: This is to imply allocate/release even between wait-overlaps ('Release' only is allowed to occur after 'SetBusy').
            foreach (var allocateInstruction in instructions.HandledAllocations(waitOverlap))
            {
                ReleaseInstruction releaseInstruction;
                instructions.TryGetCorrespondingRelease(allocateInstruction, out releaseInstruction);
                var releaseClone = releaseInstruction.Clone() as ReleaseInstruction;
                var allocateClone = allocateInstruction.Clone() as AllocateInstruction;

                // Both clones are inserted at the same index, so the release clone ends up first.
                // The resulting order is Release, Allocate, WaitOverlap.
                var insertOffset = instructions.IndexOf(waitOverlap);
                instructions.Insert(insertOffset, allocateClone);
                instructions.Insert(insertOffset, releaseClone);

                // Both clones are timed at the current clock with zero duration, so the clock does
                // not move.
                HandleReleaseInstruction(releaseClone, ref currentTime);
                HandleAllocateInstruction(allocateClone, ref currentTime);
            }
        }
    }
}
