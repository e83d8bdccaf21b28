// Stand-in for the scheduler service that drives this library (the host program): it holds the
// scheduler settings and the batch state, finds the chromatograph of a role name on the machine,
// keeps one data system a client id that follows the in-memory machine's readiness, and hands a
// fake injection on to the chromatograph's own DoFakeInjection.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.Base.Exceptions;
using Telbezo.Palplus.Base.ParameterFramework;
using Telbezo.Palplus.Local.Api;
using Telbezo.Palplus.PalPlusApi;
using Telbezo.Palplus.PalPlusObjects;
using Telbezo.Palplus.PalPlusObjects.MachineObjects;
using Telbezo.Palplus.SampleLibrary.Api;
using Telbezo.Palplus.SampleLibrary.Implementation;
using Telbezo.Palplus.SampleLibrary.Resources;

namespace Telbezo.Palplus.SampleLibrary.Host
{
    /// <summary>The machine it works on must also be its data service (the in-memory machine is).</summary>
    public class SchedulerHost : ISchedulerController, ISchedulerSettings, IResourceAccess, IFakeInjectionController, ISampleBatch
    {
        private readonly IMachineLayerAccess machine;
        private readonly Dictionary<string, DataSystem> dataSystems = new Dictionary<string, DataSystem>();

        public SchedulerHost(IMachineLayerAccess machine)
        {
            this.machine = machine;
            var inMemoryMachine = machine as InMemoryMachine;
            if (inMemoryMachine != null)
            {
                inMemoryMachine.CdsReadyChanged += OnCdsReadyChanged;
            }
        }

        /// <summary>The error reaction mode handed to ErrorReactionModeFactory; null for the default.</summary>
        public object ErrorReactionMode { get; set; }

        public bool CleaningUp { get; set; }

        public bool IsEmptyBatch { get; set; }

        public IFakeInjectionController FakeInjection { get { return this; } }

        public IResourceAccess ResourceAccess { get { return this; } }

        public IChromatograph GetChromatograph(string roleName)
        {
            return FindChromatograph(roleName);
        }

        /// <summary>
        /// The data system whose ClientId is the client id, the same object on every call, ready as
        /// the machine says; null when none.
        /// </summary>
        public DataSystem GetDataSystem(string clientId)
        {
            IMachineObjectData data = ((IMachineDataService)machine)
                .GetMachineObjects(MachineObjectReference.FromDescription("DataSystemDescription"), ParameterFragment.Extended, false)
                .FirstOrDefault(o => (string)o.GetValue("ClientId") == clientId);
            if (data == null)
            {
                return null;
            }

            lock (dataSystems)
            {
                DataSystem dataSystem;
                if (!dataSystems.TryGetValue(clientId, out dataSystem))
                {
                    dataSystem = new DataSystem(clientId) { IsReady = (bool)data.GetValue("Ready") };
                    dataSystems.Add(clientId, dataSystem);
                }

                return dataSystem;
            }
        }

        private void OnCdsReadyChanged(string clientId, bool ready)
        {
            DataSystem dataSystem;
            lock (dataSystems)
            {
                dataSystems.TryGetValue(clientId, out dataSystem);
            }

            if (dataSystem != null)
            {
                dataSystem.IsReady = ready;
            }
        }

        public bool DoFakeInjectionAtAppropriateTime(ISampleContext sampleContext)
        {
            IChromatograph chromatograph = FindChromatograph(sampleContext.ClientRoleName);
            var gasChromatograph = chromatograph as GasChromatograph;
            return gasChromatograph != null
                ? gasChromatograph.DoFakeInjection(sampleContext)
                : ((LiquidChromatograph)chromatograph).DoFakeInjection(sampleContext);
        }

        private IChromatograph FindChromatograph(string roleName)
        {
            IMachineObjectData data = roleName == null ? null : machine.GetMachineObjectByName(roleName);
            if (data == null)
            {
                throw new PalResourceNotAvailableException(string.Format(CultureInfo.InvariantCulture, "No chromatograph named '{0}'.", roleName));
            }

            switch (data.MachineObjectDescription.Name)
            {
                case "GCDescription":
                    return new GasChromatograph(roleName, MachineObjectFactory.Create<GC>(data), machine);
                case "LCDescription":
                    return new LiquidChromatograph(roleName, MachineObjectFactory.Create<LC>(data), machine);
            }

            throw new PalInvalidResourceException(string.Format(CultureInfo.InvariantCulture, "'{0}' is no chromatograph.", roleName));
        }
    }
}
