/*
 * Checks the time-slot bookkeeping behind resource scheduling: slices are allocated onto one or
 * more parallel lists, freed again, merged with neighbouring gaps, and moved forward to the next
 * gap that is long enough. Inputs are written as compact "start+duration" text that Slice turns
 * into TimeSlice values. Free renders what is left free so each case compares against one string.
 */
using System.Linq;
using Telbezo.Palplus.SampleLibrary.TimingInformation;
using Xunit;

namespace Telbezo.Palplus.SampleLibrary.Tests
{
    public class SchedulingTests
    {
        /// <summary>Free slices of each list as "start-end", open end left empty, lists split by '|'.</summary>
        private static string Free(ResourceTimeSlots slots)
        {
            // An EndTime of int.MaxValue marks the open-ended last gap and prints with an empty
            // end, so "15-" means free from 15 onward.
            return string.Join(" | ", slots.TimeSlices.Select(list => string.Join(" ",
                list.Select(s => s.StartTime + "-" + (s.EndTime == int.MaxValue ? "" : s.EndTime.ToString())))));
        }

        [Theory]
        [InlineData(1, "10+5", "", "0", "0-10 15-")]
        [InlineData(1, "0+5", "", "0", "5-")]
        [InlineData(1, "10+5 12+5", "", "0 -1", "0-10 15-")]
        [InlineData(2, "10+5 12+5", "", "0 1", "0-10 15- | 0-12 17-")]
        [InlineData(1, "10+5 15+5", "10+5", "0 0", "0-15 20-")]
        [InlineData(1, "10+5 15+5", "10+5 15+5", "0 0", "0-")]
        [InlineData(1, "10+5", "10+10", "0", "0-")]
        public void TimeSlotsAreAllocatedFreedAndMerged(int count, string allocations, string frees, string indices, string expected)
        {
            var slots = new ResourceTimeSlots(count);
            var got = allocations.Split(' ').Select(a => slots.AllocateTimeSlot(Slice(a))).ToList();
            // RemoveEmptyEntries keeps an empty frees string from reaching Slice, which would fail
            // on it. Every free is made on list 0.
            foreach (var f in frees.Split(' ', System.StringSplitOptions.RemoveEmptyEntries))
                slots.DeallocateTimeSlot(Slice(f), 0);

            Assert.Equal(indices, string.Join(" ", got));
            Assert.Equal(expected, Free(slots));
        }

        [Fact]
        public void FindNextFreeTimeSlotMovesTheSliceToTheNextGapLongEnough()
        {
            var slots = new ResourceTimeSlots(1);
            slots.AllocateTimeSlot(new TimeSlice(10, 10));
            slots.AllocateTimeSlot(new TimeSlice(22, 10));
            var slice = new TimeSlice(12, 5);

            // 12+5 overlaps the slot taken at 10..20. The gap 20..22 is only 2 long, so the slice
            // moves past 22+10 to 32 on list 0.
            Assert.Equal(0, slots.FindNextFreeTimeSlot(ref slice));
            Assert.Equal(32, slice.StartTime);
        }

        private static TimeSlice Slice(string text)
        {
            var parts = text.Split('+');
            // The text must contain a '+'; without one, parts[1] throws.
            return new TimeSlice(int.Parse(parts[0]), int.Parse(parts[1]));
        }
    }
}
