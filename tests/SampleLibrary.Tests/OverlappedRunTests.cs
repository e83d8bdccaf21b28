/*
 * Drives one sample's overlapped run in steps, the way the scheduler's robot blocks would. Prepare
 * parses the script and installs a job holding a WaitOverlapped block and a SetBusy block, with
 * Cooler1 as the only overlapping resource. GoOn lets the run continue and blocks until its
 * callback signals the shared event. After each step, the tests check the in-memory machine's
 * recorded activities, the cooler's reserved positions and the sample state.
 */
using System.Threading;
using Telbezo.Palplus.Local.Api;
using Telbezo.Palplus.SampleLibrary.Implementation;
using Telbezo.Palplus.SampleLibrary.Resources;
using Telbezo.Palplus.SampleLibrary.TimingInformation;
using Xunit;

namespace Telbezo.Palplus.SampleLibrary.Tests
{
    /// <summary>An overlapped run through BeginExecute, driven as the scheduler's robot blocks drive it.</summary>
    public class OverlappedRunTests
    {
        /// <summary>
        /// Allocate stores the reserved cooler position in n, and Release frees it again. The run
        /// stops at WaitOverlap and again at SetBusy. The doubled quotes are the verbatim-string
        /// escape for "Water".
        /// </summary>
        private const string Script = @"program Overlapped;
var
    n : Integer;
scheduler
    ExecuteOverlapped = true;
begin
    n := Allocate(resource = @Cooler1);
    TransportVial(Source = @Vial1, Target = @Cooler1, Position = n);
    WaitOverlap(time = 1 min);
    TransportVial(Source = @Cooler1, Target = @Vial1, Position = n);
    Release(resource = @Cooler1, position = n);
    Inject(Destination = @FrontInjector, Volume = 5 uL);
    SetBusy(resource = @FrontInjector, time = 300 s);
    Wash(Solvent = ""Water"");
end";

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with a fresh machine and
        /// an unsignalled event.
        /// </summary>
        private readonly InMemoryMachine machine = new InMemoryMachine();
        /// <summary>
        /// Auto-reset: each WaitOne takes up one Set, so a later wait only succeeds if the run
        /// hands back again.
        /// </summary>
        private readonly AutoResetEvent handedBack = new AutoResetEvent(false);
        private OverlappingResource cooler;

        /// <summary>Prepares the sample and does the scheduler's part: the job with the overlap blocks, and the shared positions.</summary>
        private Sample Prepare()
        {
            var sample = TestSamples.Prepare(TestSamples.Create(machine, Script));
            // The last error reason is the assert message, so a parse failure shows its cause.
            Assert.True(sample.State == SampleState.Parsed, sample.Context.ErrorLogger.LastErrorReason);
            var job = new Job();
            job.ActionBlocks.Add(new WaitOverlapActionBlock { Type = ActionBlockType.WaitOverlapped, NominalWaitTime = 60 });
            job.ActionBlocks.Add(new SetBusyActionBlock { Type = ActionBlockType.SetBusy, NominalWaitTime = 300 });
            // Wraps the machine's Cooler1 object; the script's Allocate and Release act on this
            // instance.
            cooler = new OverlappingResource(machine.GetMachineObjectByName("Cooler1"));
            sample.Context.Environment.Job = job;
            sample.Context.Environment.OverlappingResources = new OverlappingResources(new IOverlappingResource[] { cooler });
            return sample;
        }

        /// <summary>As the next robot block does: lets the run go on, and waits until it hands control back.</summary>
        private void GoOn(Sample sample)
        {
            sample.BeginExecute(result => handedBack.Set());
            // A 5000 ms limit makes a run that never hands back fail the test instead of hanging
            // it.
            Assert.True(handedBack.WaitOne(5000));
        }

        [Fact]
        public void BeginExecuteStopsAtWaitOverlapAndSetBusyGoesOnWhenReleasedAndFreesItsPosition()
        {
            var sample = Prepare();

            GoOn(sample);
            // Position 1 is the lowest free cooler position, so Allocate returned 1 into n.
            Assert.Equal(new[] { "TransportVial(Source=Vial1, Target=Cooler1, Position=1)" }, TestSamples.Activities(machine));
            Assert.Single(cooler.ReservedPositions);
            // No further callback within 100 ms, so the run is still stopped at WaitOverlap.
            Assert.False(handedBack.WaitOne(100));
            Assert.Equal(SampleState.Running, sample.State);

            GoOn(sample);
            // 5 uL is recorded in SI units as 5E-09.
            Assert.Equal(new[] { "TransportVial(Source=Vial1, Target=Cooler1, Position=1)", "TransportVial(Source=Cooler1, Target=Vial1, Position=1)",
                "Inject(Destination=FrontInjector, Volume=5E-09, Signal=none)" }, TestSamples.Activities(machine));
            Assert.Empty(cooler.ReservedPositions);
            // The run has stopped again at SetBusy, before Wash.
            Assert.False(sample.IsTerminated);

            GoOn(sample);
            // The callback can come before IsTerminated is set, so the test spins until it turns
            // true.
            Assert.True(SpinWait.SpinUntil(() => sample.IsTerminated, 5000));
            Assert.Equal(SampleState.Done, sample.State);
            // The fourth recorded activity; the script gives no Cycles, yet 3 is recorded.
            Assert.Equal("Wash(Solvent=Water, Cycles=3)", TestSamples.Activities(machine)[3]);
            var log = TestSamples.ReadLog(sample).ExecutionLog;
            Assert.Contains("Call WaitOverlap(time = 60)", log);
            Assert.Contains("Call SetBusy(resource = FrontInjector, time = 300)", log);
        }

        [Fact]
        public void AnAbortWhileWaitingAtWaitOverlapEndsTheRunInAborted()
        {
            var sample = Prepare();
            GoOn(sample);

            // Aborts while the run is stopped at WaitOverlap.
            sample.Abort();

            // Even when aborted, the run hands back through the BeginExecute callback.
            Assert.True(handedBack.WaitOne(5000));
            Assert.True(SpinWait.SpinUntil(() => sample.IsTerminated, 5000));
            Assert.Equal(SampleState.Aborted, sample.State);
            // Only the first transport ran; nothing after WaitOverlap reached the machine.
            Assert.Single(TestSamples.Activities(machine));
        }
    }
}
