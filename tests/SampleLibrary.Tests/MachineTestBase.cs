using System;
using System.IO;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.Local.Api;
using Telbezo.Palplus.PalPlusApi;

namespace Telbezo.Palplus.SampleLibrary.Tests
{
    /// <summary>A fresh in-memory machine, an execution log and an activity session for each test.</summary>
    public abstract class MachineTestBase : IDisposable
    {
        // The client id of the machine's data system CDS1.
        protected const string ClientId = "5a1e0c6e-0b7d-4f3e-9a52-3c1d2b8e7f01";

        protected readonly InMemoryMachine machine = new InMemoryMachine();
        protected readonly SampleExecutionMemoryLogger logger;
        protected readonly IActivitySession session;
        private readonly string logDirectory = Path.Combine(Path.GetTempPath(), "MachineTests" + Guid.NewGuid().ToString("N"));

        protected MachineTestBase()
        {
            logger = new SampleExecutionMemoryLogger(100, ClientId, "S1", "Method", logDirectory, 1, true, true);
            session = machine.BeginActivitySession(ClientId, RobotResources.Robot, "Sample");
        }

        public void Dispose()
        {
            session.Dispose();
            logger.Dispose();
            Directory.Delete(logDirectory, true);
        }
    }
}
