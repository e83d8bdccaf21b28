/*
 * Exercises the chromatograph objects that the scheduler host picks for a role name, the
 * data-system wait and the fake-injection coordinator, all against the in-memory machine, session,
 * logger and client id inherited from MachineTestBase. Each case first changes the machine by
 * clearing a parameter, switching a signal or putting one in error. It then acts through the
 * chromatograph and checks the outcome together with the machine's journal, which Journal renders
 * as strings. Chromatograph is typed dynamic, so members outside IChromatograph, such as
 * CheckConfiguration and DoFakeInjection, bind at run time on whichever class the host returns.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.Base.Exceptions;
using Telbezo.Palplus.Local.Api;
using Telbezo.Palplus.PalPlusApi;
using Telbezo.Palplus.SampleLibrary.Implementation;
using Telbezo.Palplus.SampleLibrary.Resources;
using Telbezo.Palplus.SampleLibrary.Visitors;
using Telbezo.Palplus.SampleLibrary.Host;
using Xunit;

namespace Telbezo.Palplus.SampleLibrary.Tests
{
    /// <summary>
    /// GasChromatograph, LiquidChromatograph and the waits of ResourceExtensionMethods on the
    /// in-memory machine: readiness, configuration check, waiting and fake injection.
    /// </summary>
    public class ChromatographTests : MachineTestBase
    {
        /// <summary>The GasChromatograph or LiquidChromatograph of a role name, as the scheduler finds it.</summary>
        private dynamic Chromatograph(string name)
        {
            // A new SchedulerHost is built on every call, so each lookup is made over the machine
            // as the case has changed it so far.
            return new SchedulerHost(machine).GetChromatograph(name);
        }

        private string[] Journal()
        {
            // Entries render as forms like "Wait(Time=2)", "SetSignal(Signal=GC1Injected)" or
            // "Status: ..." and are compared in order.
            return machine.Journal.Select(e => e.ToString()).ToArray();
        }

        [Theory]
        [InlineData("GC1")]
        [InlineData("LC1")]
        public void ReadyFollowsTheReadySignalAndTheConfiguredMachinePassesTheCheck(string name)
        {
            // The dynamic result is converted to IChromatograph at run time.
            IChromatograph chromatograph = Chromatograph(name);

            Assert.True(chromatograph.IsReady);
            chromatograph.WaitUntilIsReady(session, machine);
            // Switching the ready signal off makes IsReady false and turns the next wait into a
            // machine call.
            machine.SetSignal(name + "Ready", false);
            Assert.False(chromatograph.IsReady);
            chromatograph.WaitUntilIsReady(session, machine);

            // Only the second wait appears, so a wait made while already ready leaves no journal
            // entry.
            Assert.Equal(new[] { "WaitForSyncSignal(Signal=" + name + "Ready)" }, Journal());
            string error;
            // Success comes with an empty error string, not null.
            Assert.True(((dynamic)chromatograph).CheckConfiguration(out error));
            Assert.Equal(string.Empty, error);
        }

        /// <summary>
        /// The GC1ReadyEvent row shows that the check compares the ready event's TriggerEvent with
        /// the injected signal's Destination. For LC1, clearing Injected1 alone is enough for the
        /// "All ... not configured" message.
        /// </summary>
        [Theory]
        [InlineData("GC1", "GC1", "Ready", "GC1.Ready is not configured.")]
        [InlineData("GC1", "GC1Ready", "Source", "GC1Ready.Source is not configured.")]
        [InlineData("GC1", "GC1", "Injected", "GC1.Injected is not configured.")]
        [InlineData("GC1", "GC1Injected", "Destination", "GC1Injected.Destination is not configured.")]
        [InlineData("GC1", "GC1ReadyEvent", "TriggerEvent", "GC1ReadyEvent.TriggerEvent does not match with GC1Injected.Destination")]
        [InlineData("LC1", "LC1", "Ready", "LC1.Ready is not configured.")]
        [InlineData("LC1", "LC1Ready", "Source", "LC1Ready.Source is not configured.")]
        [InlineData("LC1", "LC1", "Injected1", "All LC1.Injected parameters are not configured.")]
        [InlineData("LC1", "LC1Injected", "Destination", "At least one LC1.Injected.Destination parameter must be configured.")]
        public void CheckConfigurationNamesTheMissingSignal(string name, string objectName, string parameterName, string message)
        {
            // A null value clears that parameter on the in-memory machine before the chromatograph
            // is looked up.
            machine.SetValue(objectName, parameterName, null);
            string error;

            Assert.False(Chromatograph(name).CheckConfiguration(out error));
            Assert.Equal(message, error);
        }

        /// <summary>
        /// Clearing GC1.Ready makes IsReady fail as an invalid resource, while putting the GC1Ready
        /// signal into error makes reading it fail as an operation error.
        /// </summary>
        [Theory]
        [InlineData("Ready", null, typeof(PalInvalidResourceException))]
        [InlineData(null, "GC1Ready", typeof(PalOperationFailedException))]
        public void ReadyThrowsForAMissingOrFailingSignal(string unsetParameter, string signalInError, Type errorType)
        {
            if (unsetParameter != null)
            {
                machine.SetValue("GC1", unsetParameter, null);
            }
            if (signalInError != null)
            {
                machine.SetError(signalInError, true);
            }
            IChromatograph chromatograph = Chromatograph("GC1");

            // IsReady is a property, so its getter is wrapped in a lambda for Assert.Throws.
            Assert.Throws(errorType, () => chromatograph.IsReady);
        }

        [Fact]
        public void DataSystemWaitReturnsOnceReady()
        {
            var dataSystem = new DataSystem(ClientId);
            var environment = new VisitorEnvironment(new ErrorLogger());
            // The timer sets IsReady on a pool thread after 100 ms while WaitUntilIsReady blocks
            // this thread, and the using disposes the timer afterwards.
            using (new Timer(_ => dataSystem.IsReady = true, null, 100, Timeout.Infinite))
            {
                dataSystem.WaitUntilIsReady(environment);
            }

            Assert.True(dataSystem.IsReady);
            // A wait that ends through readiness leaves AbortRequest at None.
            Assert.Equal(AbortRequest.None, environment.AbortRequest);
        }

        [Theory]
        [InlineData(AbortRequest.User, typeof(PalUserAbortActivityException))]
        [InlineData(AbortRequest.Intrinsic, typeof(PalIntrinsicAbortActivityException))]
        public void DataSystemWaitEndsWithTheRequestedAbort(AbortRequest request, Type errorType)
        {
            // The abort is requested before the wait starts and the data system never becomes
            // ready, so only the abort can end the wait.
            var environment = new VisitorEnvironment(new ErrorLogger()) { AbortRequest = request };

            Assert.Throws(errorType, () => new DataSystem(ClientId).WaitUntilIsReady(environment));
            // The wait consumes the request: AbortRequest is back to None after the exception.
            Assert.Equal(AbortRequest.None, environment.AbortRequest);
        }

        private SampleContext Context()
        {
            // The sample comes from the method XML of SampleCreationTests and is then wired to
            // this machine, client id, logger and session, so the fake injection acts on the
            // machine whose journal is read.
            var sample = (Sample)((SampleDescription)ScriptDefinitionImporter.Load(SampleCreationTests.MethodXml, true).JobBuilder).Create("S1", "S1");
            var context = (SampleContext)sample.Context;
            context.MachineLayerAccess = machine;
            context.ClientId = ClientId;
            context.ExecutionLogger = logger;
            context.Environment.ActivitySession = session;
            return context;
        }

        [Theory]
        [InlineData("GC1", new[] { "Status: Waiting 2 s before the fake injection.", "Wait(Time=2)", "Status: Fake injection: setting signal 'GC1Injected'.", "SetSignal(Signal=GC1Injected)" })]
        [InlineData("LC1", new[] { "Status: Fake injection: setting signal 'LC1Injected'.", "SetSignal(Signal=LC1Injected)" })]
        public void FakeInjectionWaitsItsDelaySetsTheSignalAndMarksTheContext(string name, string[] journal)
        {
            var context = Context();

            // True means the signal was set, and the context is marked as performed.
            Assert.True(Chromatograph(name).DoFakeInjection(context));

            Assert.True(context.FakeInjectionPerformed);
            Assert.True((bool)machine.GetMachineObjectByName(name + "Injected").GetValue("SignalOn"));
            Assert.Equal(journal, Journal());
        }

        /// <summary>
        /// With GC1.Injected cleared, the delay still runs before the missing signal stops the
        /// injection. LC1 without FakeInjectionSignal stops before any status or wait.
        /// </summary>
        [Theory]
        [InlineData("GC1", "Injected", new[] { "Status: Waiting 2 s before the fake injection.", "Wait(Time=2)" })]
        [InlineData("LC1", "FakeInjectionSignal", new string[0])]
        public void FakeInjectionWithoutItsSignalSetsNothing(string name, string parameterName, string[] journal)
        {
            machine.SetValue(name, parameterName, null);
            var context = Context();

            Assert.False(Chromatograph(name).DoFakeInjection(context));

            Assert.False(context.FakeInjectionPerformed);
            Assert.Equal(journal, Journal());
        }

        [Fact]
        public void FakeInjectionCoordinatorGivesACommandSampleItsOriginalError()
        {
            // The machine fills both machine-layer arguments and also backs the status messenger,
            // so status messages land in the same journal.
            var coordinator = new FakeInjectionCoordinator(machine, machine, new StatusMessenger(machine), ClientId);
            var original = new PalOperationFailedException("Vial not found");

            // With the flags as given here, the later call rethrows this very exception instead of
            // injecting.
            coordinator.MarkForFakeInjection(original, true, false, false);

            Assert.Same(original, Assert.Throws<PalOperationFailedException>(
                () => coordinator.WaitForCsAndCdsDoFakeInjectionAndExit(session, "GC1", ClientId, logger)));
            Assert.False(coordinator.FakeInjectionPerformed);
            // Only the announcement reaches the journal: there is no wait and no signal.
            Assert.Equal(new[] { "Status: A fake injection will be done." }, Journal());
        }
    }
}
