/*
 * Runs short scripts on a fresh in-memory machine on which FailActivity makes Wash fail with an
 * operation-failed error. Each case checks the final state, the activity journal, the context
 * flags and the written log. The mode handed to TestSamples.Create picks the reaction to an
 * unhandled failure, and except blocks catch failures by exception name. Aborts are triggered from
 * the machine's SignalEventOccured handler when the script's SetSignal runs, so they land in the
 * middle of a run. Refuse ends a parsed sample without running it.
 */
using System.Linq;
using Telbezo.Palplus.Base.Exceptions;
using Telbezo.Palplus.Local.Api;
using Telbezo.Palplus.SampleLibrary.Implementation;
using Xunit;

namespace Telbezo.Palplus.SampleLibrary.Tests
{
    /// <summary>Error reaction modes, script exception handling, aborts and refusal, on a sample run on the in-memory machine.</summary>
    public class ErrorAndAbortTests
    {
        /// <summary>
        /// Journal form of the failing Wash; Cycles=3 appears although the scripts give only
        /// Solvent.
        /// </summary>
        private const string FailedWash = "Wash(Solvent=Water, Cycles=3) failed";
        private const string Vial2 = "Aspirate(Source=Vial2, Volume=1E-09, FillSpeed=5E-09)";

        private readonly InMemoryMachine machine = new InMemoryMachine();

        public ErrorAndAbortTests()
        {
            machine.FailActivity("Wash", new PalOperationFailedException("wash failed"));
        }

        /// <summary>
        /// A null mode gives neither a skipped sample nor an aborted sequence, as the first rows
        /// below show.
        /// </summary>
        private Sample Prepare(string body, object mode = null)
        {
            var sample = TestSamples.Prepare(TestSamples.Create(machine, "program P;\nbegin\n" + body + "\nend", mode));
            Assert.True(sample.State == SampleState.Parsed, sample.Context.ErrorLogger.LastErrorReason);
            return sample;
        }

        private Sample Run(string body, object mode = null)
        {
            var sample = Prepare(body, mode);
            sample.Execute();
            return sample;
        }

        private bool SignalOn(string name)
        {
            return (bool)machine.GetMachineObjectByName(name).GetValue("SignalOn");
        }

        // Part 1: error reaction modes.

        [Theory]
        [InlineData(null, false, false)]
        [InlineData("SkipSample", true, false)]
        [InlineData("AbortSequence", false, true)]
        public void AFailedActivityWithoutHandlerEndsInErrorWithTheModesFlag(string mode, bool skipped, bool sequenceAborted)
        {
            // Aspirate never runs: without a handler the run stops at the first failure in each of
            // these modes.
            var sample = Run("Wash(Solvent = \"Water\");\nAspirate(Source = @Vial2, Volume = 1 uL);", mode);

            Assert.Equal(SampleState.Error, sample.State);
            Assert.Equal(new[] { FailedWash }, TestSamples.Activities(machine));
            Assert.Equal(skipped, ((SampleContext)sample.Context).SkippedSample);
            Assert.Equal(sequenceAborted, sample.Context.SequenceAborted);
            var log = TestSamples.ReadLog(sample);
            Assert.True(log.HasErrors);
            Assert.Contains("wash failed", log.ExecutionLog);
            Assert.Equal(sequenceAborted, log.SequenceAborted);
            // None of these modes fakes an injection.
            Assert.False(SignalOn("GC1Injected"));
        }

        [Theory]
        [InlineData("")]
        [InlineData("\nAspirate(Source = @Vial2, Volume = 1 uL);")]
        public void UnderFakeInjectionAFailedActivityGetsTheChromatographsFakeInjectionAndEndsInError(string next)
        {
            // With or without a following statement, the failure is followed by GC1's fake
            // injection, that is its 2 s wait and its Injected signal, and Aspirate never runs.
            var sample = Run("Wash(Solvent = \"Water\");" + next, "FakeInjection");

            Assert.Equal(SampleState.Error, sample.State);
            Assert.Equal(new[] { FailedWash, "Wait(Time=2)", "SetSignal(Signal=GC1Injected)" }, TestSamples.Activities(machine));
            Assert.True(SignalOn("GC1Injected"));
            Assert.True(sample.Context.IsMarkedForFakeInjection);
            Assert.True(sample.Context.FakeInjectionPerformed);
            var log = TestSamples.ReadLog(sample);
            Assert.True(log.FakeInjectionPerformed);
            Assert.Contains("wash failed", log.ExecutionLog);
        }

        // Part 2: script exception handling.

        [Theory]
        [InlineData("on PalOperationFailedException do", SampleState.Done)]
        [InlineData("on PalInvalidOperationException, PalOperationFailedException do", SampleState.Done)]
        [InlineData("else", SampleState.Done)]
        [InlineData("on PalInvalidOperationException do", SampleState.Error)]
        public void AFailedActivityReachesTheHandlerOfItsName(string handler, SampleState state)
        {
            // Wash fails inside the block, so its Wait(1 s) is skipped. A matching handler runs
            // Aspirate and the run goes on to Wait(2 s), while a non-matching one lets the failure
            // end the run.
            var sample = Run("begin\nWash(Solvent = \"Water\");\nWait(Time = 1 s);\nexcept\n" + handler
                + "\nAspirate(Source = @Vial2, Volume = 1 uL);\nend\nWait(Time = 2 s);");

            Assert.Equal(state, sample.State);
            Assert.Equal(state == SampleState.Done ? new[] { FailedWash, Vial2, "Wait(Time=2)" } : new[] { FailedWash },
                TestSamples.Activities(machine));
        }

        [Theory]
        [InlineData("raise PalActivityRuntimeError \"stop\";", SampleState.Done, "Wait(Time=2)")]
        [InlineData("Wash(Solvent = \"Water\");", SampleState.Error, FailedWash)]
        public void ARaisedExceptionReachesItsHandlerAndOneRaisedInAHandlerGoesOn(string failure, SampleState state, string last)
        {
            // In the first row the raised PalActivityRuntimeError is handled by Aspirate and the
            // run continues. In the second, Wash's failure reaches its handler, which raises
            // again; that exception is not caught by the same except block, so the run ends in
            // Error and the log holds "again".
            var sample = Run("begin\n" + failure + "\nexcept\non PalActivityRuntimeError do Aspirate(Source = @Vial2, Volume = 1 uL);\n"
                + "on PalOperationFailedException do raise PalInvalidOperationException \"again\";\nend\nWait(Time = 2 s);");

            Assert.Equal(state, sample.State);
            Assert.Equal(last, TestSamples.Activities(machine).Last());
            Assert.Equal(state == SampleState.Error, TestSamples.ReadLog(sample).ExecutionLog.Contains("again"));
        }

        [Theory]
        [InlineData("critical ", new[] { "SetSignal(Signal=GC1Prepare)", "Wait(Time=1)" })]
        [InlineData("", new[] { "SetSignal(Signal=GC1Prepare)" })]
        public void ACriticalBlockHoldsAnAbortBackUntilItEnds(string critical, string[] activities)
        {
            var sample = Prepare(critical + "begin\nSetSignal(Signal = @GC1Prepare);\nWait(Time = 1 s);\nend\nWait(Time = 2 s);");
            // The abort is requested from within the block, when SetSignal fires the machine's
            // signal event.
            machine.SignalEventOccured += (s, e) => sample.RequestAbort();

            sample.Execute();

            Assert.Equal(SampleState.Aborted, sample.State);
            // With critical, the block's Wait(1 s) still runs before the abort takes effect;
            // without it the run stops right after SetSignal. The Wait(2 s) after the block runs
            // in neither case.
            Assert.Equal(activities, TestSamples.Activities(machine));
        }

        // Part 3: aborts and refusal.

        [Theory]
        [InlineData("Abort", "AbortActivity")]
        [InlineData("AbortOnError", "AbortActivityOnError")]
        [InlineData("RequestAbort", null)]
        public void AnAbortDuringARunStopsItAtItsNextActivityAndEndsInAborted(string abort, string machineAbort)
        {
            var sample = Prepare("SetSignal(Signal = @GC1Prepare);\nWait(Time = 1 s);\nAspirate(Source = @Vial2, Volume = 1 uL);");
            machine.SignalEventOccured += (s, e) =>
            {
                if (abort == "Abort") sample.Abort();
                else if (abort == "AbortOnError") sample.AbortOnError();
                else sample.RequestAbort();
            };

            sample.Execute();

            Assert.Equal(SampleState.Aborted, sample.State);
            // Status messages are filtered out. Abort sends AbortActivity, AbortOnError sends
            // AbortActivityOnError, and RequestAbort sends nothing to the machine, yet all three
            // stop the run before Wait.
            var journal = machine.Journal.Where(e => e.Kind != MachineJournalEntryKind.StatusMessage).Select(e => e.Name);
            Assert.Equal(new[] { "SetSignal", machineAbort }.Where(n => n != null), journal);
            Assert.Equal(SampleState.Aborted, TestSamples.ReadLog(sample).FinalState);
        }

        [Theory]
        [InlineData(null, false, false, false)]
        [InlineData("SkipSample", true, false, false)]
        [InlineData("AbortSequence", false, true, false)]
        [InlineData("FakeInjection", false, false, true)]
        public void RefuseEndsInRefusedWithItsReasonAndTheModesReaction(string mode, bool skipped, bool sequenceAborted, bool faked)
        {
            // Refuse is called on the parsed sample without Execute.
            var sample = Prepare("Wait(Time = 1 s);", mode);

            sample.Refuse("no vial");

            Assert.Equal(SampleState.Refused, sample.State);
            Assert.Equal("no vial", ((SampleScript)sample.Script).InvalidReason);
            Assert.Contains("no vial", TestSamples.ReadLog(sample).ExecutionLog);
            Assert.Equal(skipped, ((SampleContext)sample.Context).SkippedSample);
            Assert.Equal(sequenceAborted, sample.Context.SequenceAborted);
            // Only the FakeInjection mode sets GC1Injected on a refusal.
            Assert.Equal(faked, SignalOn("GC1Injected"));
            Assert.Equal(faked, sample.Context.FakeInjectionPerformed);
        }
    }
}
