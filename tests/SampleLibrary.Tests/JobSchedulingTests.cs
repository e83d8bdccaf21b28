/*
 * Tests how a job list places sample jobs on a shared robot arm, a two-position incubator and a
 * chromatograph. Timing builds a fixed four-block sample timing, ToJob turns it into a job whose
 * action blocks are bound to this class's resources, and DoubleBookings counts clashes on
 * single-position resources in absolute time. The resources are fields, so every job a test builds
 * competes for the same objects. The tests cover overlapped, subsequent, nested and sequential
 * placement, removing and emptying, wait coalescing, and how resources are locked on Execute and
 * released on finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.SampleLibrary.Resources;
using Telbezo.Palplus.SampleLibrary.SampleStatus;
using Telbezo.Palplus.SampleLibrary.TimingInformation;
using Xunit;

namespace Telbezo.Palplus.SampleLibrary.Tests
{
    public class JobSchedulingTests
    {
        /// <summary>
        /// Runs nothing; BeginExecute only keeps the callback, so a test can call it to finish a
        /// robot block.
        /// </summary>
        private sealed class TestSample : ISample
        {
            public AsyncCallback Callback;
            public string SampleId { get { return "S"; } }
            public SampleState State { get; set; }
            public SampleStatusBase Status { get { return null; } }
            public ISampleContext Context { get { return null; } }
            public void ChangeStatus(SampleStatusBase newStatus) { }
            public void BeginExecute(AsyncCallback callback) { Callback = callback; }
        }

        private readonly RobotArm robot = new RobotArm(Resource.DefaultRobotArmName, RobotResources.Robot);
        /// <summary>
        /// With two positions the incubator falls outside DoubleBookings' single-position filter
        /// and is locked only when both positions are taken.
        /// </summary>
        private readonly Incubator incubator = new Incubator(Resource.DefaultIncubatorName, 2);
        private readonly Resource gc = new Resource(Resource.DefaultAnalyzerName, ResourceType.Analyzer);

        /// <summary>
        /// A sample's timing as the n-wait-overlap calculation gives it: put into the incubator
        /// 0-30, incubate 30-330, inject 330-345 with the chromatograph busy 330-645.
        /// </summary>
        private static SampleTimingInfoEntity Timing(int count = 4)
        {
            var timing = new SampleTimingInfoEntity();
            var blocks = new[]
            {
                new ActionBlockTimingInfoEntity(ActionBlockType.PutIncubator, ResourceType.Robot, Resource.DefaultRobotArmName, ActionBlockState.Pending) { StartTime = 0, Duration = 30 },
                new ActionBlockTimingInfoEntity(ActionBlockType.WaitOverlapped, ResourceType.OverlappingResource, Resource.DefaultIncubatorName, ActionBlockState.Pending) { StartTime = 30, Duration = 300 },
                new ActionBlockTimingInfoEntity(ActionBlockType.InjectSample, ResourceType.Robot, Resource.DefaultRobotArmName, ActionBlockState.Pending) { StartTime = 330, Duration = 15 },
                new ActionBlockTimingInfoEntity(ActionBlockType.SetBusy, ResourceType.Analyzer, Resource.DefaultAnalyzerName, ActionBlockState.Pending) { StartTime = 330, Duration = 315 },
            };
            // count keeps the first blocks only, so Timing(1) is just the put into the incubator;
            // ids are 1-based.
            for (int i = 0; i < count; i++)
            {
                blocks[i].Id = i + 1;
                timing.ActionBlocks.Add(blocks[i]);
            }
            return timing;
        }

        /// <summary>As the scheduler does: one action block per timing block, its resource assigned.</summary>
        private Job ToJob(string id, ISampleTimingInformation timing)
        {
            // Resources are looked up by identifier, so a timing block naming any other resource
            // throws here.
            var resources = new Resource[] { robot, incubator, gc }.ToDictionary(r => r.Identifier);
            var job = new Job { Id = id, AssociatedSample = new TestSample() };
            foreach (ActionBlockTimingInfoEntity entity in timing.ActionBlocks)
            {
                // This is the same type-to-block mapping the scheduler uses: robot, analyzer, or
                // an overlap wait for anything else.
                ActionBlock block = entity.ResourceType == ResourceType.Robot ? new RobotActionBlock()
                    : entity.ResourceType == ResourceType.Analyzer ? (ActionBlock)new SetBusyActionBlock() : new WaitOverlapActionBlock();
                block.Id = entity.Id;
                block.Type = entity.Type;
                block.StartTime = entity.StartTime;
                block.Duration = entity.Duration;
                block.AssignedResource = resources[entity.ResourceName];
                block.AssociatedJob = job;
                job.ActionBlocks.Add(block);
            }
            return job;
        }

        /// <summary>Blocks on one single-position resource that overlap in absolute time.</summary>
        private static int DoubleBookings(JobList jobs)
        {
            // Each clashing pair is counted twice, as (a, b) and (b, a); intervals are half-open,
            // so a robot block ending at 345 and one starting at 345 do not clash.
            var blocks = jobs.ActionBlocks.Where(b => b.AssignedResource.PositionCount == 1).ToList();
            return blocks.Sum(a => blocks.Count(b => a != b && a.AssignedResource == b.AssignedResource
                && a.AssociatedJob.StartTime + a.StartTime < b.AssociatedJob.StartTime + b.EndTime
                && b.AssociatedJob.StartTime + b.StartTime < a.AssociatedJob.StartTime + a.EndTime));
        }

        [Fact]
        public void ThreeSamplesOverlapOnTheirResourcesWithoutDoubleBooking()
        {
            var jobs = new JobList();
            var added = new[] { "1", "2", "3" }.Select(id => ToJob(id, Timing())).ToList();
            // Jobs are placed in list order, each against the ones already in the list.
            added.ForEach(jobs.AddOverlapped);

            // The second job would start at 315 (its chromatograph time right after the first's),
            // but the robot is injecting the first sample until 345, so it is shifted to there.
            Assert.Equal(new[] { 0, 345, 690 }, added.Select(j => j.StartTime));
            var put2 = added[1].ActionBlocks[0];
            var busy1 = added[0].ActionBlocks[3];
            // The second job's put into the incubator, 345 to 375, lies inside the first job's
            // busy window of 330 to 645; the third job starts at 690, another 345 later.
            Assert.True(345 + put2.StartTime >= busy1.StartTime && 345 + put2.EndTime <= busy1.EndTime);
            Assert.Equal(0, DoubleBookings(jobs));
            Assert.True(JobList.AreOverlapped(added[0], added[1]));
        }

        [Fact]
        public void RemovedJobFreesItsSlotsForANewJob()
        {
            var jobs = new JobList();
            var added = new[] { "1", "2", "3" }.Select(id => ToJob(id, Timing())).ToList();
            added.ForEach(jobs.AddOverlapped);

            // Removing the second job must release its resource slots, or the new job could not
            // take its start of 345.
            jobs.Remove(added[1], true);
            var again = ToJob("4", Timing());
            // The new job is placed with the first job's wait block as the second argument.
            jobs.AddOverlapped(again, added[0].ActionBlocks[1]);

            Assert.Equal(345, again.StartTime);
            // Three remaining jobs of four blocks each give 12; none of the removed job's blocks
            // stay behind.
            Assert.Equal(12, jobs.ActionBlocks.Count);
            Assert.Equal(0, DoubleBookings(jobs));
        }

        [Fact]
        public void AddSubsequentStartsAfterThePreviousJobsRobotWork()
        {
            var jobs = new JobList();
            var first = ToJob("1", Timing());
            var second = ToJob("2", Timing());
            // The second job starts at 345, when the first job's last robot block (330 + 15) ends.
            jobs.AddSubsequent(first);
            jobs.AddSubsequent(second);

            Assert.Equal(345, second.StartTime);
            Assert.Equal(new[] { "1", "2" }, jobs.ToList().Select(j => j.Id));
        }

        [Theory]
        [InlineData("overlapped", true, false, false)]
        [InlineData("nested", false, true, false)]
        [InlineData("sequential", false, false, true)]
        public void PlacementRules(string placement, bool overlapped, bool nested, bool sequential)
        {
            // Each placement must produce exactly one of the three relations; the nested job has
            // only its put block and is placed against the first job's put block, and the
            // sequential job is placed against the busy block.
            var jobs = new JobList();
            var first = ToJob("1", Timing());
            var second = ToJob("2", Timing(placement == "nested" ? 1 : 4));
            jobs.AddOverlapped(first);
            if (placement == "overlapped")
                jobs.AddOverlapped(second);
            else if (placement == "nested")
                jobs.AddOverlapped(second, first.ActionBlocks[0]);
            else
                jobs.AddOverlapped(second, first.ActionBlocks[3]);

            Assert.Equal(new[] { overlapped, nested, sequential },
                new[] { JobList.AreOverlapped(first, second), JobList.AreNested(first, second), JobList.AreSequential(first, second) });
            Assert.Equal(0, DoubleBookings(jobs));
        }

        [Theory]
        [InlineData("Dispose")]
        [InlineData("RemoveRange")]
        [InlineData("Clear")]
        public void EmptyingTheListDropsBlocksAndFreesSlots(string how)
        {
            var jobs = new JobList();
            jobs.AddOverlapped(ToJob("1", Timing()));
            // This job is added with Add, and its only block has no resource, so emptying has to
            // handle a block without a resource.
            var unassigned = ToJob("2", Timing(1));
            unassigned.ActionBlocks[0].AssignedResource = null;
            jobs.Add(unassigned);
            var changes = 0;
            jobs.JobListChanged += (sender, e) => changes++;

            if (how == "Dispose")
                jobs.Dispose();
            else if (how == "RemoveRange")
                jobs.RemoveRange(0, 2);
            else
                jobs.Clear();

            Assert.Empty(jobs.ActionBlocks);
            // One JobListChanged event is raised per emptying call, not one per job.
            Assert.Equal(1, changes);
            // After Dispose or Clear, the robot's first slice list is a single free slice of
            // int.MaxValue, meaning no reservation is left.
            if (how != "RemoveRange")
                Assert.Equal(new[] { int.MaxValue }, robot.AvailableTimeSlots.TimeSlices[0].Select(s => s.Duration));
        }

        [Fact]
        public void ExpandingCoalescedWaitsReportsTheRestoredDuration()
        {
            var job = ToJob("1", Timing());
            var wait = (WaitOverlapActionBlock)job.ActionBlocks[1];
            wait.WaitStartTime = 30;
            wait.NominalWaitTime = 300;
            // The second wait starts at 40 and lasts 400, so it ends at 440, inside the same job
            // as the first wait.
            job.ActionBlocks.Add(new WaitOverlapActionBlock { Id = 5, Type = ActionBlockType.WaitOverlapped, StartTime = 40, Duration = 400, WaitStartTime = 40, AssociatedJob = job });
            var durations = new List<int>();
            wait.DurationPropertyChanged += (sender, e) => durations.Add(e.NewValue);

            // Coalescing stretches the first wait to cover both, 440 − 30 = 410, and expanding
            // restores its nominal 300; the event records both new values.
            wait.CoalesceOverlappingWaits();
            wait.ExpandOverlappingWaits();

            Assert.Equal(new[] { 410, 300 }, durations);
        }

        [Fact]
        public void ExecuteLocksTheResourceAndFinishUnlocksIt()
        {
            var job = ToJob("1", Timing());
            var sample = (TestSample)job.AssociatedSample;
            var put = job.ActionBlocks[0];

            // Executing locks the robot and marks the block Running; calling the sample's callback
            // finishes the block and unlocks the robot.
            put.Execute(0);
            Assert.True(robot.IsLocked);
            Assert.Equal(ActionBlockState.Running, put.State);
            sample.Callback(null);
            Assert.False(robot.IsLocked);
            Assert.Equal(ActionBlockState.Finished, put.State);

            var busy = (SetBusyActionBlock)job.ActionBlocks[3];
            // Run at its absolute end time (0 + 645), the busy block finishes on its own within 5
            // s and releases the chromatograph.
            busy.Execute(job.StartTime + busy.EndTime);
            Assert.True(gc.IsLocked);
            Assert.True(SpinWait.SpinUntil(() => busy.IsFinished, 5000));
            Assert.False(gc.IsLocked);

            // Without an associated sample, Execute throws.
            job.AssociatedSample = null;
            Assert.Throws<Telbezo.Palplus.Base.Exceptions.PalOperationFailedException>(() => put.Execute(0));
        }

        [Fact]
        public void IncubatorIsLockedOnlyWhenAllPositionsAreTaken()
        {
            var job = ToJob("1", Timing());
            var a = job.ActionBlocks[1];
            // The clone counts as a second occupant, so a and b fill both positions and a further
            // Lock returns false.
            var b = a.Clone();

            Assert.True(incubator.Lock(a));
            Assert.False(incubator.IsLocked);
            Assert.True(incubator.Lock(b));
            Assert.True(incubator.IsLocked);
            Assert.False(incubator.Lock(a));
            incubator.UnLock();
            Assert.False(incubator.IsLocked);
        }
    }
}
