/*
 * Runs a small overlapped, incubated script on an in-memory machine and checks the times that the
 * execution analyzer derives from what the run recorded. The script's timing is turned into a job
 * of action blocks the way the scheduler builds one, and the blocks run strictly one after the
 * other. The wait and busy blocks are finished by hand after a pause. The analyzer's log output is
 * then captured in a memory target, and its incubation, exposure and injected-to-ready times and
 * its activity event table are compared with values computed directly from the blocks, the
 * activity events and the machine's signal events.
 */
using System;
using System.Linq;
using System.Threading;
using NLog;
using NLog.Config;
using NLog.Targets;
using Telbezo.Palplus.Local.Api;
using Telbezo.Palplus.SampleLibrary.Implementation;
using Telbezo.Palplus.SampleLibrary.Resources;
using Telbezo.Palplus.SampleLibrary.TimingInformation;
using Xunit;

namespace Telbezo.Palplus.SampleLibrary.Tests
{
    public class ExecutionAnalyzerTests
    {
        /// <summary>
        /// The scheduler section turns on overlapped execution, so the timing splits into robot,
        /// overlap-wait and analyzer blocks; the SetBusy on the front injector supplies the
        /// analyzer block.
        /// </summary>
        private const string Script = @"program Incubated;
var
    n : Integer;
scheduler
    ExecuteOverlapped = true;
begin
    n := Allocate(resource = @Cooler1);
    // An earlier vial on a target that is never penetrated leaves the last vial's exposure.
    TransportVial(Source = @Vial2, Target = @Agitator1);
    TransportVial(Source = @Vial1, Target = @Cooler1);
    WaitOverlap(time = 1 s);
    Release(resource = @Cooler1, position = n);
    Aspirate(Source = @Vial1, Volume = 5 uL);
    Inject(Destination = @FrontInjector, Volume = 5 uL, Signal = @GC1Injected);
    SetBusy(resource = @FrontInjector, time = 60 s);
    Wash(Solvent = ""Water"");
end";

        [Fact]
        public void AnalyzerLogsTheDifferencesOfTheRecordedTimes()
        {
            var machine = new InMemoryMachine();
            // Starting with GC1Ready off means the later switch-on at the SetBusy block records a
            // GC1Ready signal event after GC1Injected, and the injected-to-ready time is measured
            // between these two events.
            machine.SetSignal("GC1Ready", false);
            var sample = TestSamples.Create(machine, Script);
            sample.Status.Enqueue();
            ISampleTimingInformationEx timing;
            // The last error reason is the assertion message, so a failed timing calculation
            // reports its cause.
            Assert.True(((SampleScript)sample.Script).CalculateTimingInformation(sample.Context, out timing), sample.Context.ErrorLogger.LastErrorReason);

            // As the scheduler does: a job of the timing's blocks, run one after the other.
            var job = new Job { Id = "1", AssociatedSample = sample };
            // One Resource is made per distinct resource name, typed by the first block that names
            // it, so blocks on the same resource share one object.
            var resources = timing.ActionBlocks.Cast<ActionBlockTimingInfoEntity>().Select(b => b.ResourceName).Distinct()
                .ToDictionary(n => n, n => new Resource(n, timing.ActionBlocks.Cast<ActionBlockTimingInfoEntity>().First(b => b.ResourceName == n).ResourceType));
            foreach (ActionBlockTimingInfoEntity entity in timing.ActionBlocks)
            {
                // Robot blocks become robot action blocks and analyzer blocks become set-busy
                // blocks; every other resource type becomes an overlap wait.
                ActionBlock block = entity.ResourceType == ResourceType.Robot ? new RobotActionBlock()
                    : entity.ResourceType == ResourceType.Analyzer ? (ActionBlock)new SetBusyActionBlock() : new WaitOverlapActionBlock();
                block.Type = entity.Type;
                block.StartTime = entity.StartTime;
                block.Duration = entity.Duration;
                block.AssignedResource = resources[entity.ResourceName];
                block.AssociatedJob = job;
                job.ActionBlocks.Add(block);
            }
            sample.Context.Environment.Job = job;
            // Cooler1 is the only overlapping resource; it and the job are set on the environment
            // before any block runs.
            sample.Context.Environment.OverlappingResources = new OverlappingResources(new IOverlappingResource[] { new OverlappingResource(machine.GetMachineObjectByName("Cooler1")) });
            // The indexes 0 and 2 used for the incubation time below depend on exactly this block
            // order.
            Assert.Equal("PutIncubator WaitOverlapped InjectSample SetBusy PutTray", string.Join(" ", job.ActionBlocks.Select(b => b.Type)));
            foreach (var block in job.ActionBlocks)
            {
                block.Execute(0);
                // Sleeping 1.1 s, just over the script's 1 s WaitOverlap, gives these blocks a
                // measurable duration; GC1Ready is switched on only when the SetBusy block is
                // finished.
                if (block.Type == ActionBlockType.WaitOverlapped || block.Type == ActionBlockType.SetBusy)
                {
                    Thread.Sleep(1100);
                    machine.SetSignal("GC1Ready", block.Type == ActionBlockType.SetBusy);
                    block.Finish();
                }
                // Each block must reach Finished within 5 s before the next one starts, which
                // keeps the run sequential.
                Assert.True(SpinWait.SpinUntil(() => block.State == ActionBlockState.Finished, 5000));
            }
            Assert.True(SpinWait.SpinUntil(() => sample.State == SampleState.Done, 5000));

            var memory = new MemoryTarget { Layout = "${message}" };
            var configuration = new LoggingConfiguration();
            // Only messages from the analyzer's own logger name, Debug and above, reach the memory
            // target, and the layout keeps just the message text.
            configuration.AddRule(LogLevel.Debug, LogLevel.Fatal, memory, typeof(SampleExecutionAnalyzer).FullName);
            LogManager.Configuration = configuration;
            var analyzer = new SampleExecutionAnalyzer(machine, machine);
            var events = sample.Context.Environment.ActivitySession.GetActivityEvents().ToList();
            TimeSpan[] times;
            try
            {
                times = analyzer.LogIncubationTime(sample, events).ToArray();
                analyzer.LogInjectedToReadyTime(sample);
                analyzer.LogActivityEventTable(sample);
            }
            finally
            {
                // Clearing the configuration in finally keeps the memory target from staying
                // attached when an analyzer call throws.
                LogManager.Configuration = null;
            }

            // Incubation runs from the end of the first block (PutIncubator) to the start of the
            // third (InjectSample).
            var incubation = job.ActionBlocks[2].ExecutionStartTime - job.ActionBlocks[0].ExecutionStopTime;
            // The Vial1 transport to Cooler1 comes after the Vial2 transport, so the last
            // TransportVialPutTargetBegin is the one that starts the exposure.
            var exposure = events.Single(e => e.EventName == "AspirateBegin").TimeStamp - events.Last(e => e.EventName == "TransportVialPutTargetBegin").TimeStamp;
            var signals = machine.GetEvents(DateTime.MinValue, DateTime.MaxValue).ToList();
            // The expected log lines below show signals[0] as GC1Injected and signals[1] as
            // GC1Ready.
            var injectedToReady = signals[1].Timestamp - signals[0].Timestamp;
            // LogIncubationTime yields the incubation time first and then the exposure time.
            Assert.Equal(new[] { incubation, exposure }, times);
            Assert.Equal(injectedToReady, analyzer.GetInjectedToReadyTime(sample));
            // TimeSpan.Seconds is only the seconds component, so a span of 61 s would be logged as
            // 1s; each event line carries an HH:mm:ss.fff stamp followed by one " - name: value"
            // line per argument, and lines starting "ActivityEvent " are left out of the
            // comparison.
            Assert.Equal(new[]
            {
                "Sample incubation time: " + incubation.Seconds + "s.",
                "Sample exposure time: " + exposure.Seconds + "s. in Cooler1",
                "Signal event " + signals[0].ObjectId + " | " + signals[0].Timestamp + " | GC1Injected",
                "Signal event " + signals[1].ObjectId + " | " + signals[1].Timestamp + " | GC1Ready",
                "GC Injected-to-Ready time: " + injectedToReady.Seconds + "s.",
                "Activity Event Table for sample scope " + sample.Context.Environment.ActivitySession.ScopeId,
            }.Concat(events.SelectMany(e => new[] { e.TimeStamp.ToString("HH:mm:ss.fff") + ": " + e.EventName }
                .Concat(e.EventArguments.Select(a => " - " + a.Name + ": " + a.Value)))), memory.Logs.Where(l => !l.StartsWith("ActivityEvent ")));
        }
    }
}
