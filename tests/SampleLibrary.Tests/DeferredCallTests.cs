/*
 * Runs small scripts on a fresh in-memory machine, one per case since xUnit builds a new instance
 * for each, to check deferred calls. An Invoke's activity runs after the statements that follow
 * it, only once its time has passed and, when it names a signal, once that signal is set. The run
 * itself does not end while such a call is pending, and an abort during that wait ends it as
 * Aborted. SetStatus texts, direct or invoked, reach the machine's status journal and the
 * execution log.
 */
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Telbezo.Palplus.Local.Api;
using Telbezo.Palplus.SampleLibrary.Implementation;
using Xunit;

namespace Telbezo.Palplus.SampleLibrary.Tests
{
    /// <summary>Invoke's deferred calls and SetStatus, on a sample run on the in-memory machine.</summary>
    public class DeferredCallTests
    {
        /// <summary>
        /// These are the journal forms of the two activities. The script's 1 uL appears in SI as
        /// 1E-09, and the scripts give no FillSpeed.
        /// </summary>
        private const string Wash = "Wash(Solvent=Water, Cycles=3)";
        private const string Aspirate = "Aspirate(Source=Vial2, Volume=1E-09, FillSpeed=5E-09)";

        private readonly InMemoryMachine machine = new InMemoryMachine();

        private Sample Prepare(string body)
        {
            // The body is wrapped in program P; begin ... end, and a failed parse shows the last
            // error reason as the assertion message.
            var sample = TestSamples.Prepare(TestSamples.Create(machine, "program P;\nbegin\n" + body + "\nend"));
            Assert.True(sample.State == SampleState.Parsed, sample.Context.ErrorLogger.LastErrorReason);
            return sample;
        }

        [Fact]
        public void AnInvokeWithATimeRunsItsActivityAfterThatTime()
        {
            var sample = Prepare("Invoke(activity = Wash(Solvent = \"Water\"), time = 0.2 s);\nAspirate(Source = @Vial2, Volume = 1 uL);");
            var watch = Stopwatch.StartNew();

            sample.Execute();

            // Execute lasts at least the Invoke's 0.2 s, so the run waits for its pending call
            // before it ends.
            Assert.True(watch.ElapsedMilliseconds >= 200, watch.ElapsedMilliseconds + " ms");
            Assert.Equal(SampleState.Done, sample.State);
            // Aspirate is journaled before Wash although it is written after it, so the Invoke did
            // not block the script.
            Assert.Equal(new[] { Aspirate, Wash }, TestSamples.Activities(machine));
        }

        [Fact]
        public void AnInvokeWithASignalRunsItsActivityOnceTheSignalComesAndItsTimeHasPassed()
        {
            var sample = Prepare("Invoke(activity = Wash(Solvent = \"Water\"), signal = @GC1Injected, time = 0.2 s);\nAspirate(Source = @Vial2, Volume = 1 uL);");
            var terminated = new ManualResetEventSlim();
            sample.SampleTerminated += s => terminated.Set();
            // Execute runs on a background thread so the run can stay pending while this thread
            // sets the signal.
            new Thread(sample.Execute) { IsBackground = true }.Start();

            // After 300 ms, which is longer than the 0.2 s time, Wash has still not run, so time
            // alone does not release a call that also names a signal.
            Assert.False(terminated.Wait(300));
            Assert.Equal(new[] { Aspirate }, TestSamples.Activities(machine));
            var watch = Stopwatch.StartNew();
            machine.SetSignal("GC1Injected", true);

            Assert.True(terminated.Wait(5000));
            // The 0.2 s is still waited after the signal, because the earlier 300 ms did not count
            // toward it.
            Assert.True(watch.ElapsedMilliseconds >= 200, watch.ElapsedMilliseconds + " ms");
            Assert.Equal(SampleState.Done, sample.State);
            Assert.Equal(new[] { Aspirate, Wash }, TestSamples.Activities(machine));
        }

        [Fact]
        public void AnAbortWhileTheRunWaitsForItsDeferredCallsEndsInAborted()
        {
            var sample = Prepare("Invoke(activity = Wash(Solvent = \"Water\"), signal = @GC1Injected);\nAspirate(Source = @Vial2, Volume = 1 uL);");
            var terminated = new ManualResetEventSlim();
            sample.SampleTerminated += s => terminated.Set();
            new Thread(sample.Execute) { IsBackground = true }.Start();
            Assert.False(terminated.Wait(100));

            // Abort is called from this thread while Execute waits on the other one.
            sample.Abort();

            Assert.True(terminated.Wait(5000));
            Assert.Equal(SampleState.Aborted, sample.State);
            // Wash never runs.
            Assert.Equal(new[] { Aspirate }, TestSamples.Activities(machine));
        }

        [Fact]
        public void SetStatusAndAnInvokedSetStatusReachTheMachinesStatusJournal()
        {
            // The invoked SetStatus fills its text with "GC1Injected". The direct one gets the
            // object @GC1 and shows its name GC1.
            var sample = Prepare("Invoke(activity = SetStatus(key = \"Scheduler_DoFakeInjection\", \"GC1Injected\"), time = 0.1 s);\n"
                + "SetStatus(key = \"Scheduler_FakeInjection_WaitForChromatograph\", @GC1);");

            sample.Execute();

            Assert.Equal(SampleState.Done, sample.State);
            // Only status entries are compared: the direct SetStatus comes first and the invoked
            // one follows after 0.1 s.
            Assert.Equal(new[] { "Status: Waiting for the chromatograph 'GC1' to be ready.", "Status: Fake injection: setting signal 'GC1Injected'." },
                machine.Journal.Where(e => e.Kind == MachineJournalEntryKind.StatusMessage).Select(e => e.ToString()));
            var log = TestSamples.ReadLog(sample).ExecutionLog;
            // The same text is also written to the sample's execution log.
            Assert.Contains("Fake injection: setting signal 'GC1Injected'.", log);
        }
    }
}
