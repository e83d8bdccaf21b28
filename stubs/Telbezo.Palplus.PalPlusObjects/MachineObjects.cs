// Stand-in for the machine layer's typed object views (Telbezo.Palplus.PalPlusObjects): a typed
// view reads and writes the parameters of one machine object or activity by name. The views
// named by the sample library (GC, LC, InputSignal, OutputSignal, SimulatedInputEvent) live in
// .MachineObjects.
using System;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.Base.Exceptions;
using Telbezo.Palplus.Base.ParameterFramework;
using Telbezo.Palplus.PalPlusApi;

namespace Telbezo.Palplus.PalPlusObjects
{
    /// <summary>One parameter through its typed view; an absent parameter reads as the default of T.</summary>
    public sealed class Param<T>
    {
        private readonly string name;
        private readonly IParameter parameter;

        public Param(string name, IParameter parameter)
        {
            this.name = name;
            this.parameter = parameter;
        }

        public T Value
        {
            get { return parameter == null || parameter.Value == null ? default(T) : (T)parameter.Value; }
            set
            {
                if (parameter == null)
                {
                    throw new PalInvalidOperationException(string.Format("There is no parameter '{0}' to set.", name));
                }
                parameter.Value = value;
            }
        }
    }

    /// <summary>Typed view of a machine object of the description named after the view ("GC" views "GCDescription").</summary>
    public abstract class TypedMachineObject
    {
        private readonly IMachineObjectData data;

        protected TypedMachineObject(IMachineObjectData data)
        {
            this.data = data;
        }

        public string Name { get { return data.Name; } }
        public Guid ObjectId { get { return data.ObjectId; } }

        protected Param<T> Get<T>(string parameterName)
        {
            return new Param<T>(parameterName, MachineObjectHelper.GetParameter(parameterName, data));
        }
    }

    public static class MachineObjectFactory
    {
        /// <summary>The typed view of the object, or null for null or an object of another description.</summary>
        public static T Create<T>(IMachineObjectData machineObject) where T : TypedMachineObject
        {
            if (machineObject == null || machineObject.MachineObjectDescription.Name != typeof(T).Name + "Description")
            {
                return null;
            }
            return (T)Activator.CreateInstance(typeof(T), machineObject);
        }
    }
}

namespace Telbezo.Palplus.PalPlusObjects.MachineObjects
{
    public class GC : TypedMachineObject
    {
        public GC(IMachineObjectData data) : base(data) { }

        public Param<MachineObjectReference> Ready { get { return Get<MachineObjectReference>("Ready"); } }
        public Param<MachineObjectReference> Injected { get { return Get<MachineObjectReference>("Injected"); } }
        public Param<MachineObjectReference> Prepare { get { return Get<MachineObjectReference>("Prepare"); } }
        /// <summary>In seconds.</summary>
        public Param<double> FakeInjectionDelay { get { return Get<double>("FakeInjectionDelay"); } }
    }

    public class LC : TypedMachineObject
    {
        public LC(IMachineObjectData data) : base(data) { }

        public Param<MachineObjectReference> Ready { get { return Get<MachineObjectReference>("Ready"); } }
        public Param<MachineObjectReference> Injected1 { get { return Get<MachineObjectReference>("Injected1"); } }
        public Param<MachineObjectReference> Injected2 { get { return Get<MachineObjectReference>("Injected2"); } }
        public Param<MachineObjectReference> Injected3 { get { return Get<MachineObjectReference>("Injected3"); } }
        public Param<MachineObjectReference> Injected4 { get { return Get<MachineObjectReference>("Injected4"); } }
        public Param<MachineObjectReference> FakeInjectionSignal { get { return Get<MachineObjectReference>("FakeInjectionSignal"); } }
        /// <summary>In seconds.</summary>
        public Param<double> FakeInjectionDelay { get { return Get<double>("FakeInjectionDelay"); } }
    }

    /// <summary>A signal the machine receives; on while SignalOn.</summary>
    public class InputSignal : TypedMachineObject
    {
        public InputSignal(IMachineObjectData data) : base(data) { }

        public Param<bool> SignalOn { get { return Get<bool>("SignalOn"); } }
        public Param<MachineObjectReference> Source { get { return Get<MachineObjectReference>("Source"); } }
    }

    /// <summary>A signal the machine sends to its Destination.</summary>
    public class OutputSignal : TypedMachineObject
    {
        public OutputSignal(IMachineObjectData data) : base(data) { }

        public Param<MachineObjectReference> Destination { get { return Get<MachineObjectReference>("Destination"); } }
    }

    /// <summary>An input source that comes on when its TriggerEvent fires, instead of a wire.</summary>
    public class SimulatedInputEvent : TypedMachineObject
    {
        public SimulatedInputEvent(IMachineObjectData data) : base(data) { }

        public Param<MachineObjectReference> TriggerEvent { get { return Get<MachineObjectReference>("TriggerEvent"); } }
    }
}
