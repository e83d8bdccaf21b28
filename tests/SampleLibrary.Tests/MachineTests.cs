/*
 * Drives the library's machine-side coordinators on the base class's in-memory machine, logger and
 * activity session. It checks the effects through the machine's journal of activities and status
 * messages, and through its signal values. The machine is set up with GC1 and the data system
 * ready, and tests change signals, values, errors and failing activities before calling in. The
 * incubator tests share the handler's single instance, so they reset it before use and, where
 * errors are injected, afterwards as well.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.Base.Exceptions;
using Telbezo.Palplus.Base.ParameterFramework;
using Telbezo.Palplus.Local.Api;
using Telbezo.Palplus.PalPlusApi;
using Telbezo.Palplus.Resources;
using Telbezo.Palplus.SampleLibrary.Implementation;
using Xunit;

namespace Telbezo.Palplus.SampleLibrary.Tests
{
    /// <summary>
    /// The library's machine-side classes on the in-memory machine, read from its journal and
    /// signals: readiness, fake injection, cleanup, positions and status messages.
    /// </summary>
    public class MachineTests : MachineTestBase
    {
        private string[] Journal()
        {
            // Each entry as text, such as "Wait(Time=2)" or "Status: …", in recording order.
            return machine.Journal.Select(e => e.ToString()).ToArray();
        }

        private bool SignalOn(string signalName)
        {
            // Reads the signal object's raw SignalOn value.
            return (bool)machine.GetMachineObjectByName(signalName).GetValue("SignalOn");
        }

        [Fact]
        public void ChromatographReadinessFollowsTheReadySignalOfTheRole()
        {
            var coordinator = new CSObjectCoordinator(machine, machine);

            // Out of the box GC1 is the only chromatograph, and both GC1 and the data system
            // report ready.
            Assert.Equal(new[] { "GC1" }, coordinator.ReadAvailableGcObjectsFromRobot());
            Assert.True(coordinator.IsCSReady("GC1"));
            Assert.True(coordinator.IsCdsReady(ClientId));
            machine.SetSignal("GC1Ready", false);
            Assert.False(coordinator.IsCSReady("GC1"));

            // With GC1Ready off, the wait is recorded as a single WaitForSyncSignal on that
            // signal.
            coordinator.WaitForCSReady(session, "GC1", logger);

            Assert.Equal(new[] { "WaitForSyncSignal(Signal=GC1Ready)" }, Journal());
            Assert.Equal("GC1Injected", coordinator.GetInjectedSignalFromSample("GC1").ObjectName);
        }

        [Theory]
        [InlineData(false, false)]
        [InlineData(false, true)]
        [InlineData(true, false)]
        public void ScriptWaitsForTheDataSystemUntilTheMachineReportsItReady(bool readyAtStart, bool beginExecute)
        {
            // The script waits for the data system and then washes; it runs through both Execute
            // and BeginExecute.
            var sample = TestSamples.Prepare(TestSamples.Create(machine, @"program CdsGate;
begin
    WaitForCdsReady();
    Wash(Solvent = ""Water"", Cycles = 2);
end"));
            var terminated = new ManualResetEvent(false);
            sample.SampleTerminated += s => terminated.Set();
            machine.SetValue("CDS1", "Ready", readyAtStart);
            Assert.Equal(readyAtStart, new CSObjectCoordinator(machine, machine).IsCdsReady(ClientId));
            string[] activitiesBeforeReady = null;
            // When the data system is not ready at start, a timer fires after 300 ms, records the
            // activities so far and sets Ready; otherwise it never fires and the snapshot stays
            // null.
            using (new Timer(_ => { activitiesBeforeReady = TestSamples.Activities(machine); machine.SetValue("CDS1", "Ready", true); },
                null, readyAtStart ? Timeout.Infinite : 300, Timeout.Infinite))
            {
                if (beginExecute)
                    sample.BeginExecute(null);
                else
                    sample.Execute();
                Assert.True(terminated.WaitOne(5000));
            }

            // An empty snapshot shows that Wash had not run while the data system was not ready.
            Assert.Equal(readyAtStart ? null : new string[0], activitiesBeforeReady);
            Assert.Equal(SampleState.Done, sample.State);
            // The wait itself is not recorded as an activity; only Wash is.
            Assert.Equal(new[] { "Wash(Solvent=Water, Cycles=2)" }, TestSamples.Activities(machine));
        }

        [Theory]
        [InlineData("NoSuchGC", null, null)]
        [InlineData("GC1", "Ready", null)]
        [InlineData("GC1", "Injected", null)]
        [InlineData("GC1", null, "GC1Ready")]
        public void ChromatographReadinessFailsForAnUnknownRoleAMissingSignalOrASignalInError(string role, string unsetParameter, string signalInError)
        {
            var coordinator = new CSObjectCoordinator(machine, machine);
            // Asking for GC1 first makes sure a role that was already answered does not make the
            // unknown role look valid.
            if (role != "GC1")
            {
                // Another role asked before must not answer for the unknown one.
                Assert.True(coordinator.IsCSReady("GC1"));
            }
            if (unsetParameter != null)
            {
                machine.SetValue("GC1", unsetParameter, null);
            }
            if (signalInError != null)
            {
                machine.SetError(signalInError, true);
            }

            // Asked twice: the second call must not take the first failed call as done.
            for (int i = 0; i < 2; i++)
            {
                // Each failure names the role in its message and carries a PalException inside.
                var error = Assert.Throws<PalOperationFailedException>(() => coordinator.IsCSReady(role));
                Assert.Contains(role, error.Message);
                Assert.IsAssignableFrom<PalException>(error.InnerException);
            }
        }

        [Fact]
        public void FakeInjectionWaitsForTheChromatographAndItsDelaySetsInjectedAndRethrowsTheOriginalError()
        {
            var coordinator = new FakeInjectionCoordinator(machine, machine, new StatusMessenger(machine), ClientId);
            var original = new PalOperationFailedException("Vial not found");
            // With GC1Ready off, the fake injection has to wait for the chromatograph first.
            machine.SetSignal("GC1Ready", false);

            coordinator.MarkForFakeInjection(original, false, true, true);
            var thrown = Assert.Throws<PalOperationFailedException>(
                () => coordinator.WaitForCsAndCdsDoFakeInjectionAndExit(session, "GC1", ClientId, logger));

            // The original error is thrown again as the same object once the fake injection is
            // done.
            Assert.Same(original, thrown);
            Assert.True(coordinator.FakeInjectionPerformed);
            Assert.True(SignalOn("GC1Injected"));
            // The recorded order is: announce, wait for GC1Ready, wait 2 s, then set GC1Injected,
            // each step preceded by its status message.
            Assert.Equal(new[]
            {
                "Status: A fake injection will be done.",
                "Status: Waiting for the chromatograph 'GC1' to be ready.",
                "WaitForSyncSignal(Signal=GC1Ready)",
                "Status: Waiting 2 s before the fake injection.",
                "Wait(Time=2)",
                "Status: Fake injection: setting signal 'GC1Injected'.",
                "SetSignal(Signal=GC1Injected)",
            }, Journal());
        }

        [Theory]
        [InlineData("SetSignal")]
        [InlineData("Wait")]
        public void FakeInjectionFailsForAFailingActivityWithTheOriginalErrorInside(string failingActivity)
        {
            var coordinator = new FakeInjectionCoordinator(machine, machine, new StatusMessenger(machine), ClientId);
            var original = new PalOperationFailedException("Vial not found");
            // The named activity throws the given error, so either the 2 s wait or the signal step
            // fails.
            machine.FailActivity(failingActivity, new PalActivityRuntimeError("Robot blocked", PalError.None, null));

            coordinator.MarkForFakeInjection(original, false, false, false);
            var thrown = Assert.Throws<PalActivityRuntimeError>(
                () => coordinator.WaitForCsAndCdsDoFakeInjectionAndExit(session, "GC1", ClientId, logger));

            // The activity error is wrapped with reason FakeInjectionFailed, the original error
            // inside and the activity's message in the text; the injection is not counted as done
            // and GC1Injected stays off.
            Assert.Equal(PalError.FakeInjectionFailed, thrown.Reason);
            Assert.Same(original, thrown.InnerException);
            Assert.Contains("Robot blocked", thrown.Message);
            Assert.False(coordinator.FakeInjectionPerformed);
            Assert.False(SignalOn("GC1Injected"));
        }

        [Fact]
        public void FakeInjectionDoesNothingWhenNotMarked()
        {
            var coordinator = new FakeInjectionCoordinator(machine, machine, new StatusMessenger(machine), ClientId);

            // When nothing is marked, no activity or status message is recorded.
            coordinator.WaitForCsAndCdsDoFakeInjectionAndExit(session, "GC1", ClientId, logger);

            Assert.Empty(machine.Journal);
        }

        [Fact]
        public void CleanupMovesHomeResetsAfterTheSampleAndResetsTheRobot()
        {
            var coordinator = new CleanupCoordinator(machine, machine, new StatusMessenger(machine));

            coordinator.MoveRobotArmsToHomePosition(session, logger);
            coordinator.ResetAfterSample(session, logger);
            coordinator.ResetRobot();

            Assert.Equal(new[]
            {
                "MoveToHome()",
                "Status: Resetting the robot arm.",
                "ResetAfterSample()",
                "Status: Resetting the system.",
                "Reset()",
            }, Journal());
            // Reset is recorded under the "Cleanup" session and the scheduler's client id, not
            // under the test's session.
            Assert.Equal("Cleanup", machine.Journal.Last().Session);
            Assert.Equal(MachineAccessHelper.SchedulerClientId, machine.Journal.Last().ClientId);
            // The static cleaning flag is clear again once the calls return.
            Assert.False(CleanupCoordinator.IsCleaning);
        }

        [Theory]
        [InlineData("MoveToHome")]
        [InlineData("ResetAfterSample")]
        [InlineData("Reset")]
        public void CleanupRaisesAFailedActivityWithItsName(string activity)
        {
            var coordinator = new CleanupCoordinator(machine, machine, new StatusMessenger(machine));
            var failure = new PalOperationFailedException("Arm blocked");
            machine.FailActivity(activity, failure);

            // The three steps run in order, so the failing one stops any steps after it.
            var error = Assert.Throws<PalOperationFailedException>(() =>
            {
                coordinator.MoveRobotArmsToHomePosition(session, logger);
                coordinator.ResetAfterSample(session, logger);
                coordinator.ResetRobot();
            });

            // The failure is wrapped, and the activity's name appears in quotes in the message;
            // the flag is cleared and the last journal entry is the failed one.
            Assert.Same(failure, error.InnerException);
            Assert.Contains("'" + activity + "'", error.Message);
            Assert.False(CleanupCoordinator.IsCleaning);
            Assert.True(machine.Journal.Last().Failed);
        }

        [Fact]
        public void IncubatorPlacesAreGivenLowestFirstFreedCountedAndReset()
        {
            var handler = IncubatorResourceHandler.Instance();
            // The handler is a single shared instance, so earlier state is cleared before
            // initializing.
            handler.Reset();
            var incubators = machine.GetMachineObjects(MachineObjectReference.FromDescription("IncubatorDescription"), ParameterFragment.Basic, false);
            handler.Initialize(incubators);
            var id = incubators.Single().ObjectId;

            // Places are handed out lowest free first: 1, 2, 3; freeing 2 makes it the next one
            // given, so S3 gets 2.
            Assert.Equal(1, handler.ReservePlace(id, ClientId, "S1"));
            Assert.Equal(2, handler.ReservePlace(id, ClientId, "S2"));
            Assert.Equal(3, handler.ReservePlace(id, ClientId, "S1"));
            handler.FreePlace(id, 2);
            Assert.False(handler.IsPlaceReserved(id, 2));
            Assert.Equal(2, handler.ReservePlace(id, ClientId, "S3"));
            // Six places with three taken leave 3 free; freeing S1's places 1 and 3 leaves 5, with
            // only place 2 still held.
            Assert.Equal(3, handler.NumberOfFreePlaces(id));
            handler.FreeAllPlaces(ClientId, "S1");
            Assert.Equal(5, handler.NumberOfFreePlaces(id));
            Assert.Equal(6, handler.NumberOfTotalPlaces(id));
            Assert.Equal(2, handler.GetReservedPosition(id));

            handler.Reset();
            // After Reset the incubator is unknown, and queries throw InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => handler.NumberOfFreePlaces(id));
        }

        [Fact]
        public void IncubatorRefusesAFullIncubatorAnUnknownIdAndAnIncubatorInError()
        {
            var handler = IncubatorResourceHandler.Instance();
            handler.Reset();
            var incubators = machine.GetMachineObjects(MachineObjectReference.FromDescription("IncubatorDescription"), ParameterFragment.Basic, false);
            handler.Initialize(incubators);
            var id = incubators.Single().ObjectId;
            // Six reservations fill every place.
            for (int i = 0; i < 6; i++)
            {
                handler.ReservePlace(id, ClientId, "S" + i);
            }

            // A full incubator, an unknown id and place 7 of 6 all fail with
            // PalOperationFailedException, not InvalidOperationException.
            Assert.Throws<PalOperationFailedException>(() => handler.ReservePlace(id, ClientId, "S7"));
            Assert.Throws<PalOperationFailedException>(() => handler.ReservePlace(Guid.NewGuid(), ClientId, "S7"));
            Assert.Throws<PalOperationFailedException>(() => handler.FreePlace(id, 7));

            handler.Reset();
            // With Agitator1 in error, initializing the same incubator list fails; the reset
            // afterwards keeps the shared instance from carrying this state into other tests.
            machine.SetError("Agitator1", true);
            Assert.Throws<PalOperationFailedException>(() => handler.Initialize(incubators));
            handler.Reset();
        }

        [Fact]
        public void StatusMessagesGoThroughTheSessionOrTheStatusServiceAndToTheLog()
        {
            var messenger = new StatusMessenger(machine);

            // Before a session is assigned, the message goes out without a session and is also
            // written to the execution log.
            messenger.EmitStatusMessageAndWriteToExecutionLog(MessagesKeys.Scheduler_FakeInjection_WaitForChromatograph, logger, new object[] { "GC1" }, ClientId);
            messenger.AssignActivitySession(session);
            messenger.EmitStatusMessage(MessagesKeys.Cleanup_Reset, ClientId);
            messenger.SuppressStatusMessages = true;
            // While suppressed, the message is not recorded at all.
            messenger.EmitStatusMessage(MessagesKeys.Cleanup_ResetRobotArm, ClientId);

            var entries = machine.Journal;
            Assert.Equal(new[] { "Status: Waiting for the chromatograph 'GC1' to be ready.", "Status: Resetting the system." }, Journal());
            // The first entry has no session, and the second carries the "Sample" session that was
            // assigned.
            Assert.Equal(new[] { null, "Sample" }, entries.Select(e => e.Session));
            Assert.Equal(new object[] { "GC1" }, entries[0].StatusMessage.Arguments);
            // The client id string is passed through and comes back as the same Guid.
            Assert.Equal(new Guid(ClientId), entries[0].StatusMessage.ClientId);
            Assert.Contains("Waiting for the chromatograph 'GC1' to be ready.", logger.GetDeltaLog());
        }
    }
}
