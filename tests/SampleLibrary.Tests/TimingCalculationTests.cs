/*
 * Checks the timing calculation that turns a sample script into the action blocks the scheduler
 * places. CreateSample builds a standalone, enqueued sample on an InMemoryMachine with a memory
 * logger and optional sample-list parameters. Blocks runs CalculateTimingInformation and renders
 * each block as "Type Resource Start+Duration (PrimaryDuration)". Cases cover overlap tokens, a
 * wait taken from a sample-list parameter, scripts without overlap tokens, a lone SetBusy,
 * ExecuteOverlapped set to false, and scripts the calculator rejects.
 */
using System.IO;
using System.Linq;
using Telbezo.Palplus.Base.Units;
using Telbezo.Palplus.Local.Api;
using Telbezo.Palplus.SampleLibrary.Implementation;
using Telbezo.Palplus.SampleLibrary.TimingInformation;
using Xunit;

namespace Telbezo.Palplus.SampleLibrary.Tests
{
    public class TimingCalculationTests
    {
        /// <summary>
        /// Several tests derive variants from this script with string Replace, so the replaced
        /// fragments such as "time = 1 min" and "ExecuteOverlapped = true" must stay literally as
        /// written.
        /// </summary>
        private const string OverlappedScript = @"program Overlapped;
var
    n : Integer;
scheduler
    ExecuteOverlapped = true;
begin
    ChangeTool(Tool = @Syringe1);
    n := Allocate(resource = @Cooler1);
    TransportVial(Source = @Vial1, Target = @Cooler1);
    WaitOverlap(time = 1 min);
    TransportVial(Source = @Cooler1, Target = @Vial1);
    Release(resource = @Cooler1, position = n);
    Aspirate(Source = @Vial1, Volume = 5 uL);
    Inject(Destination = @FrontInjector, Volume = 5 uL);
    SetBusy(resource = @FrontInjector, time = 300 s);
    if $WashIsRequired then
        Wash(Solvent = ""Water"");
    end
end";

        /// <summary>
        /// The same logger is given to the context and to its environment. The rejection test
        /// relies on that log still taking entries after timing fails.
        /// </summary>
        private static (SampleContext Context, SampleScript Script, SampleExecutionMemoryLogger Log) CreateSample(string script, params IScriptParameter[] sampleListParameters)
        {
            var machine = new InMemoryMachine();
            var sample = new Sample("S1", "S1", new PlainTextScriptSource(script, null), "M", "hash", null, sampleListParameters, ScriptReturnValueType.None, false, false);
            var context = (SampleContext)sample.Context;
            var log = new SampleExecutionMemoryLogger(1000, "client", "S1", "M", Path.GetTempPath(), 1, true, true);
            context.MachineLayerAccess = machine;
            context.ExecutionLogger = log;
            context.Environment.MachineAccess = machine;
            context.Environment.ExecutionLogger = log;
            var sampleScript = (SampleScript)sample.Script;
            sampleScript.PlainTextScript = script;
            // The sample is enqueued before being returned, as Prepare in TestSamples does before
            // timing.
            sample.Status.Enqueue();
            return (context, sampleScript, log);
        }

        private static string[] Blocks(string script)
        {
            var sample = CreateSample(script);
            // On failure, the error logger's last reason becomes the assertion message.
            Assert.True(sample.Script.CalculateTimingInformation(sample.Context, out var timing), sample.Context.ErrorLogger.LastErrorReason);
            return timing.ActionBlocks.Cast<ActionBlockTimingInfoEntity>()
                .Select(b => $"{b.Type} {b.ResourceName} {b.StartTime}+{b.Duration} ({b.PrimaryDuration})").ToArray();
        }

        [Fact]
        public void OverlapTokensGiveTheNWaitOverlapBlocks()
        {
            // ChangeTool 30 s, Allocate at 30, TransportVial to 45, a wait of 60 s to 105,
            // TransportVial to 120, Release at 120, Aspirate and Inject to 134, SetBusy for 300 s
            // from 134 (the clock stays), the choice block's Wash to 146.
            Assert.Equal(new[]
            {
                "PutIncubator RobotArmLeft 0+45 (0)",
                "WaitOverlapped Cooler1 30+90 (60)",
                "InjectSample RobotArmLeft 105+29 (0)",
                "SetBusy FrontInjector 105+329 (300)",
                "PutTray RobotArmLeft 134+12 (0)"
            }, Blocks(OverlappedScript));

            // The choice block reaches the sample's instructions, where the run looks it up.
            var sample = CreateSample(OverlappedScript);
            sample.Script.CalculateTimingInformation(sample.Context, out _);
            // Single requires exactly one scheduler directive instruction. It comes from the
            // conditional Wash.
            var choice = sample.Context.Instructions.OfType<SchedulerDirectiveInstruction>().Single();
            Assert.Equal(new object[] { false, "Wash", 134, 12 },
                new object[] { choice.IsDispensable, choice.Children.Single().Name, choice.TimingInfo.StartTime, choice.TimingInfo.Duration });
        }

        [Fact]
        public void WaitGivenByASampleListParameterIsLeftToTheScheduler()
        {
            // The literal wait is replaced by a variable Pause with a default of 1 min. The
            // sample-list parameter then sets Pause to 90 s, and neither value shows up in the
            // block durations.
            var sample = CreateSample(OverlappedScript.Replace("n : Integer;", "n : Integer;\n    Pause : Time := 1 min;").Replace("time = 1 min", "time = Pause"),
                new ScriptParameter("Pause", new Quantity(90, "s")));

            Assert.True(sample.Script.CalculateTimingInformation(sample.Context, out var timing), sample.Context.ErrorLogger.LastErrorReason);

            // The wait does not move the clock: Release at 60 gives 30 s from the Allocate at 30,
            // all of it prolongation; the later blocks start that parameter's time later.
            var blocks = timing.ActionBlocks.Cast<ActionBlockTimingInfoEntity>().ToList();
            // SampleListDurationParamName names the parameter whose value the scheduler adds for
            // the wait.
            Assert.Equal(new object[] { "Pause", 30, 30, 0 },
                new object[] { blocks[1].SampleListDurationParamName, blocks[1].StartTime, blocks[1].Duration, blocks[1].PrimaryDuration });
            Assert.Equal(new[] { "Pause" }, blocks[2].StartTimeOffsetVariableNames);
        }

        [Fact]
        public void ScriptWithoutOverlapTokensGivesTheStandardBlocks()
        {
            // 30 + 15 + 8 + 6 s in one piece; Cooler1, named by TransportVial, is held on all 3
            // positions.
            Assert.Equal(new[]
            {
                "PrepareSample RobotArmLeft 0+59 (0)",
                "WaitOverlapped Cooler1 0+59 (59)",
                "WaitOverlapped Cooler1 0+59 (59)",
                "WaitOverlapped Cooler1 0+59 (59)",
                "SetBusy GC1 0+59 (59)"
            }, Blocks(@"program Standard;
begin
    ChangeTool(Tool = @Syringe1);
    TransportVial(Source = @Vial1, Target = @Cooler1);
    Aspirate(Source = @Vial1, Volume = 5 uL);
    Inject(Destination = @FrontInjector, Volume = 5 uL);
end"));
        }

        [Fact]
        public void SetBusyAloneGivesThePrepAheadBlocks()
        {
            // Aspirate and Inject take 0..14, and the 2 min SetBusy starts at 14. The following
            // Wash (12 s) becomes a PrepareSampleAhead block that also starts at 14, inside the
            // busy time.
            Assert.Equal(new[]
            {
                "PrepareSample RobotArmLeft 0+14 (0)",
                "SetBusy FrontInjector 14+120 (120)",
                "PrepareSampleAhead RobotArmLeft 14+12 (0)"
            }, Blocks(@"program PrepAhead;
begin
    Aspirate(Source = @Vial1, Volume = 5 uL);
    Inject(Destination = @FrontInjector, Volume = 5 uL);
    SetBusy(resource = @FrontInjector, time = 2 min);
    Wash(Solvent = ""Methanol"");
end"));
        }

        [Fact]
        public void ExecuteOverlappedFalseTimesTheScriptAsAStandardMethod()
        {
            // 30 + 15 + 15 + 8 + 6 + 12 s; the wait and the analyzer time are not counted.
            Assert.Equal("PrepareSample RobotArmLeft 0+86 (0)", Blocks(OverlappedScript.Replace("ExecuteOverlapped = true", "ExecuteOverlapped = false"))[0]);
        }

        /// <summary>
        /// Each row replaces part of OverlappedScript with replacement and expects the error text
        /// to end with error.
        /// </summary>
        [Theory]
        // Two waits with no activity between them.
        [InlineData("WaitOverlap(time = 1 min);", "WaitOverlap(time = 1 min); WaitOverlap(time = 1 min);",
                    "calculating timing-information: 'WaitOverlap'-token is not expected immediately after 'WaitOverlap'!")]
        // The first overlap token must be an Allocate.
        [InlineData("n := Allocate(resource = @Cooler1);", "WaitOverlap(time = 1 min); n := Allocate(resource = @Cooler1);",
                    "calculating timing-information: 1st overlap associated token has to be an 'Allocate'!")]
        public void ScriptTheCalculatorRejectsGivesFalseAndAnErrorAndLogsAgain(string part, string replacement, string error)
        {
            var sample = CreateSample(OverlappedScript.Replace(part, replacement));

            // A rejected script gives false together with a null timing, not a partial result.
            Assert.False(sample.Script.CalculateTimingInformation(sample.Context, out var timing));

            Assert.Null(timing);
            Assert.EndsWith(error, sample.Context.ErrorLogger.LastErrorReason);
            // The shared log still records after the failed calculation.
            sample.Log.Info("after timing");
            Assert.Contains("after timing", sample.Log.GetDeltaLog());
        }
    }
}
