/*
 * Exercises Cooler1's three positions through OverlappingResource and the OverlappingResources
 * registry. Positions are handed out lowest first and tagged with an owner name. They can be freed
 * one at a time or all at once for one owner. Unknown resource ids are refused. A separate test
 * counts Lock calls against the capacity, which grows after Update rereads the machine object.
 */
using System;
using Telbezo.Palplus.Local.Api;
using Telbezo.Palplus.PalPlusApi;
using Telbezo.Palplus.SampleLibrary.Resources;
using Xunit;

namespace Telbezo.Palplus.SampleLibrary.Tests
{
    /// <summary>
    /// OverlappingResource(s) on the in-memory machine's overlapping target Cooler1 (3 positions).
    /// </summary>
    public class PositionTests
    {
        private readonly InMemoryMachine machine = new InMemoryMachine();

        [Fact]
        public void PositionsAreGivenLowestFirstFreedAndRefusedWhenFull()
        {
            var cooler = new OverlappingResource(machine.GetMachineObjectByName("Cooler1"));
            var resources = new OverlappingResources(new IOverlappingResource[] { cooler });
            var positions = new int[4];
            var allocated = new bool[4];

            for (int i = 0; i < 3; i++)
            {
                // i == 1 uses owner S2, so positions 1 and 3 belong to S1 and position 2 belongs
                // to S2.
                allocated[i] = resources.TryAllocate(cooler.ObjectId, i == 1 ? "S2" : "S1", out positions[i]);
            }
            // All three positions are taken, so this call fails and its out value is -1.
            allocated[3] = resources.TryAllocate(cooler.ObjectId, "S3", out positions[3]);
            Assert.Equal(new[] { true, true, true, false }, allocated);
            Assert.Equal(new[] { 1, 2, 3, -1 }, positions);

            Assert.True(resources.Release(cooler.ObjectId, 2));
            // Position 2 is the only free one, so S3 gets 2.
            Assert.True(resources.TryAllocate(cooler.ObjectId, "S3", out positions[3]));
            Assert.Equal(2, positions[3]);
            // Frees positions 1 and 3. S4 then gets 1, leaving 2 (S3) and 1 (S4) reserved: a count
            // of 2.
            resources.ReleaseAll("S1");
            Assert.True(resources.TryAllocate(cooler.ObjectId, "S4", out positions[0]));
            Assert.Equal(1, positions[0]);
            Assert.Equal(2, cooler.ReservedPositions.Count);
        }

        [Fact]
        public void AnUnknownResourceIsRefused()
        {
            var resources = new OverlappingResources(new IOverlappingResource[] { new OverlappingResource(machine.GetMachineObjectByName("Cooler1")) });
            int position;

            Assert.False(resources.TryAllocate(Guid.NewGuid(), "S1", out position));
            Assert.Equal(-1, position);
            Assert.False(resources.Release(Guid.NewGuid(), 1));
        }

        [Fact]
        public void LocksFollowTheCapacityWhenItGrows()
        {
            var data = machine.GetMachineObjectByName("Cooler1");
            var cooler = new OverlappingResource(data);
            for (int i = 0; i < 3; i++)
            {
                // Three locks fill the capacity of 3, so the fourth one is refused.
                Assert.True(cooler.Lock(null));
            }
            Assert.False(cooler.Lock(null));

            machine.SetValue("Cooler1", "PositionCount", 4);
            // Update with Modified rereads PositionCount from the changed machine object, which
            // makes room for one more lock.
            cooler.Update(data, MachineObjectChangedType.Modified);

            Assert.Equal(4, cooler.PositionCount);
            Assert.True(cooler.Lock(null));
            Assert.True(cooler.IsLocked);
        }
    }
}
