/*
 * Runs the TestSamples default sample on a fresh in-memory machine with Execute. It then checks
 * the sequence of state changes, the activities the machine recorded in order, and the final state
 * and return value in the log.
 */
using System.Collections.Generic;
using Telbezo.Palplus.Base.Units;
using Telbezo.Palplus.Local.Api;
using Telbezo.Palplus.SampleLibrary.Implementation;
using Xunit;

namespace Telbezo.Palplus.SampleLibrary.Tests
{
    public class SampleRunTests
    {
        [Fact]
        public void ExecuteRunsTheExampleToDoneOnTheMachine()
        {
            var machine = new InMemoryMachine();
            var sample = TestSamples.Create(machine);
            var states = new List<SampleState>();
            // Subscribed before Prepare, so the Queued and Parsed changes are captured too.
            sample.SampleStateChanged += (s, oldState, newState, time) => states.Add(newState);

            TestSamples.Prepare(sample).Execute();

            Assert.Equal(new[] { SampleState.Queued, SampleState.Parsed, SampleState.Running, SampleState.Done }, states);
            Assert.Equal(new[]
            {
                "Aspirate(Source=Vial1, Volume=1E-09, FillSpeed=5E-09)",
                "Inject(Destination=FrontInjector, Volume=1E-09, Signal=none)",
                "Wash(Solvent=Methanol, Cycles=3)",
                "Aspirate(Source=Vial1, Volume=2E-09, FillSpeed=5E-09)",
                "Inject(Destination=FrontInjector, Volume=2E-09, Signal=none)",
                "Wait(Time=2)",
            }, TestSamples.Activities(machine));
            var log = TestSamples.ReadLog(sample);
            Assert.Equal(SampleState.Done, log.FinalState);
            // The volume is a floating-point SI value, so it is compared with a tolerance of
            // 1e-20.
            Assert.Equal(3e-9, ((Quantity)log.ReturnValue).ValueSI, 1e-20);
        }
    }
}
