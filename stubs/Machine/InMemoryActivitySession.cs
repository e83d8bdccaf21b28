// Stand-in for an activity session of the machine (see InMemoryMachine.cs): the client that
// opened it, the volatile vials created in it, and the activity events reported in it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.Base.Exceptions;
using Telbezo.Palplus.PalPlusApi;

namespace Telbezo.Palplus.Local.Api
{
    /// <summary>
    /// CreateVial checks the factory's capability and PositionCount, and keys vials by factory name
    /// and index, so a repeat call returns the same object, which can later be found by its id.
    /// Events are copied on read, and status messages go to the machine's journal under this
    /// session's name.
    /// </summary>
    public class InMemoryActivitySession : IActivitySession
    {
        private readonly InMemoryMachine machine;
        private readonly Dictionary<string, MachineObjectData> volatileObjects = new Dictionary<string, MachineObjectData>();
        private readonly List<ActivityEventData> activityEvents = new List<ActivityEventData>();

        public InMemoryActivitySession(InMemoryMachine machine, string clientId, string name)
        {
            this.machine = machine;
            ClientId = clientId;
            Name = name;
            ScopeId = Guid.NewGuid();
        }

        public string ClientId { get; private set; }
        public string Name { get; private set; }
        public Guid ScopeId { get; private set; }

        /// <summary>The vial at the 1-based index of a vial factory such as a rack; the same vial for the same index.</summary>
        public MachineObjectReference CreateVial(MachineObjectReference factory, int index)
        {
            var factoryObject = machine.FindObject(factory);
            if (factoryObject == null || !factoryObject.MachineObjectDescription.HasCapability(Capability.IVolatileVialFactory))
            {
                throw new PalInvalidResourceException(string.Format(CultureInfo.InvariantCulture, "'{0}' does not make vials.", factory));
            }
            if (index < 1 || index > (int)factoryObject.GetValue("PositionCount"))
            {
                throw new ArgumentOutOfRangeException("index", index, string.Format(CultureInfo.InvariantCulture, "'{0}' has no position {1}.", factoryObject.Name, index));
            }

            var name = string.Format(CultureInfo.InvariantCulture, "{0}Vial{1}", factoryObject.Name, index);
            MachineObjectData vial;
            if (!volatileObjects.TryGetValue(name, out vial))
            {
                vial = new MachineObjectData(name, Guid.NewGuid(), machine.GetMachineObjectDescription("VialDescription"));
                volatileObjects.Add(name, vial);
            }
            return vial.GetReference();
        }

        public IMachineObjectData GetVolatileObject(MachineObjectReference reference)
        {
            return volatileObjects.Values.FirstOrDefault(v => v.ObjectId == reference.ObjectId);
        }

        public void EmitActivityEvent(ActivityEventData activityEvent)
        {
            activityEvents.Add(activityEvent);
        }

        public IEnumerable<ActivityEventData> GetActivityEvents()
        {
            return activityEvents.ToList();
        }

        public void EmitStatusMessage(StatusMessage statusMessage)
        {
            machine.RecordStatusMessage(statusMessage, this);
        }

        public void Dispose()
        {
        }
    }
}
