using System.Collections.Generic;
using System.Linq;

namespace Telbezo.Palplus.SampleLibrary.TimingInformation
{
    /// <summary>
    /// Look-ups in a sample's list of scheduling instructions: which allocations are open at an
    /// instruction, where they are released, and which wait-overlaps lie before or inside them.
    /// </summary>
    internal static class InstructionListExtensions
    {
        /// <summary>The instructions of type T after the given one; none if it is not in the list.</summary>
        internal static IEnumerable<T> RetrieveSchedulerInstructionsAfter<T>(this ISchedulingInstruction[] instructions, ISchedulingInstruction instruction)
        {
            int index = System.Array.IndexOf(instructions, instruction);
            return index < 0 ? Enumerable.Empty<T>() : instructions.Skip(index + 1).OfType<T>();
        }

        /// <summary>The first release of the allocation's resource after the allocation, or null.</summary>
        internal static void TryGetCorrespondingRelease(this IList<ISchedulingInstruction> instructions, AllocateInstruction allocate, out ReleaseInstruction release)
        {
            release = instructions.Skip(instructions.IndexOf(allocate) + 1).OfType<ReleaseInstruction>()
                .FirstOrDefault(r => Equals(r.Resource, allocate.Resource));
        }

        /// <summary>The allocations before the instruction that are not released before it.</summary>
        internal static IEnumerable<AllocateInstruction> PendingAllocations(this IList<ISchedulingInstruction> instructions, ISchedulingInstruction instruction)
        {
            int index = instructions.IndexOf(instruction);
            return instructions.Take(index).OfType<AllocateInstruction>().Where(allocate =>
            {
                ReleaseInstruction release;
                instructions.TryGetCorrespondingRelease(allocate, out release);
                return release == null || instructions.IndexOf(release) > index;
            }).ToList();
        }

        /// <summary>
        /// The allocations still open at the wait-overlap that were already open at the
        /// wait-overlap before it, so that wait has handled them.
        /// </summary>
        internal static IEnumerable<AllocateInstruction> HandledAllocations(this IList<ISchedulingInstruction> instructions, WaitOverlapInstruction waitOverlap)
        {
            var previous = instructions.GetWaitOverlapsBefore(waitOverlap).LastOrDefault();
            if (previous == null)
            {
                return Enumerable.Empty<AllocateInstruction>();
            }
            var handled = instructions.PendingAllocations(previous);
            return instructions.PendingAllocations(waitOverlap).Where(allocate => handled.Contains(allocate)).ToList();
        }

        /// <summary>The wait-overlaps before the instruction.</summary>
        internal static IEnumerable<WaitOverlapInstruction> GetWaitOverlapsBefore(this IList<ISchedulingInstruction> instructions, ISchedulingInstruction instruction)
        {
            return instructions.Take(instructions.IndexOf(instruction)).OfType<WaitOverlapInstruction>();
        }

        /// <summary>The wait-overlaps after the given one and before the release.</summary>
        internal static IEnumerable<WaitOverlapInstruction> GetWaitOverlapsInScope(this IList<ISchedulingInstruction> instructions, WaitOverlapInstruction waitOverlap, ReleaseInstruction release)
        {
            int start = instructions.IndexOf(waitOverlap) + 1;
            return instructions.Skip(start).Take(instructions.IndexOf(release) - start).OfType<WaitOverlapInstruction>();
        }

        /// <summary>The sample list parameters that give the waits' durations.</summary>
        internal static IEnumerable<string> GetDurationParamNames(this WaitOverlapInstruction[] waitOverlaps)
        {
            return waitOverlaps.Where(w => w.DurationGivenAsParam).Select(w => w.SampleListDurationParamName);
        }
    }
}
