/*
 * Abstract base for analyzer resources that wrap a machine object of type T and read their
 * readiness from a configured Ready signal through the machine layer. IsReady resolves the
 * subclass's Ready reference, builds an InputSignal from it and returns its SignalOn value. When
 * anything on that path is missing or in error, it throws instead of returning false. DataSystem
 * is a separate holder of a ready flag that raises StateChanged only when the value really
 * changes.
 */
using Telbezo.Palplus.Base;
using Telbezo.Palplus.Base.Exceptions;
using Telbezo.Palplus.PalPlusObjects;
using Telbezo.Palplus.PalPlusObjects.Activities;
using Telbezo.Palplus.PalPlusObjects.MachineObjects;
using Telbezo.Palplus.SampleLibrary.TimingInformation;

namespace Telbezo.Palplus.SampleLibrary.Resources
{
    public abstract class Chromatograph<T> : Resource, IChromatograph
    {
        protected Chromatograph(string name, T machineObject, IMachineLayerAccess machineLayerAccess) : base(name, ResourceType.Analyzer, 1)
        {
            Name = name;
            MachineObject = machineObject;
            MachineAccess = machineLayerAccess;
        }

        public string Name { get; private set; }

        public bool IsReady
        {
            // Checks run in order: an unset reference or an unresolved object raises
            // PalInvalidResourceException, and an object reporting HasError raises
            // PalOperationFailedException; the signal value is read only after all three pass.
            get
            {
                if(Ready == null)
                {
                    throw new PalInvalidResourceException(string.Format("{0}.Ready not set", Name));    
                }
                var machineObject = MachineAccess.GetMachineObject(Ready, true);
                if (machineObject == null)
                {
                    throw new PalInvalidResourceException(string.Format("{0}.Ready signal machine object not found.", Name));
                }
                if(machineObject.HasError)
                {
                    throw new PalOperationFailedException(string.Format("{0}.Ready signal machine object has an error", Name));
                }
                var inputSignal =  MachineObjectFactory.Create<InputSignal>(machineObject);
                return inputSignal.SignalOn.Value;
            }
        }

        public abstract MachineObjectReference Ready { get; }
        public abstract MachineObjectReference GetInjectedSignal(System.Guid objectId);
        public abstract bool DoFakeInjection(ISampleContext sampleContext);


        public abstract bool CheckConfiguration(out string configurationError);
        protected T MachineObject { get; set; } // Don't use this in core, rather use Name
        protected IMachineLayerAccess MachineAccess { get; set; }
    }


    public class DataSystem
    {
        public delegate void StateChangedEventHandler(bool isReady);

        private bool isReady;

        /// <summary>
        /// Sets the flag through the property, but no handler can be subscribed yet, so no
        /// StateChanged is raised here.
        /// </summary>
        public DataSystem()
        {
            // Default 
            IsReady = true;
        }
        public event StateChangedEventHandler StateChanged;

        /// <summary>
        /// Leaves the flag at its default of false, unlike the parameterless constructor.
        /// </summary>
        public DataSystem(string clientId)
        {
            ClientId = clientId;
        }

        public string ClientId { get; private set; }

        public bool IsReady
        {
            get
            {
                return isReady;
            }
            set
            {
                // Assigning the current value again is a no-op, so setting true twice in a row
                // raises StateChanged once.
                if (isReady == value)
                {
                    return;
                }

                isReady = value;
                NotifyReadyStateChanged(isReady);    
            }
        }

        private void NotifyReadyStateChanged(bool newState)
        {
            if (StateChanged != null)
                StateChanged(newState);
        }
    }
}
