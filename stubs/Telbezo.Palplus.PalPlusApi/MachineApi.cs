// Stand-in for the machine layer's API (Telbezo.Palplus.PalPlusApi): the data, execution and
// status services, activity sessions, machine object and activity data, status messages and
// activity events, with the members the sample library calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.Base.Exceptions;
using Telbezo.Palplus.Base.ParameterFramework;
using Telbezo.Palplus.Base.Units;
using Telbezo.Palplus.Resources;

namespace Telbezo.Palplus.PalPlusApi
{
    public interface IMachineDataService
    {
        /// <summary>The object, or null when the machine has none.</summary>
        IMachineObjectData GetMachineObject(MachineObjectReference reference, ParameterFragment fragment);
        IEnumerable<IMachineObjectData> GetMachineObjectByName(string objectName);
        /// <summary>The description, or null when the machine has none.</summary>
        IMachineObjectDescription GetMachineObjectDescription(string descriptionName);
        /// <summary>The objects of the description the reference names; with recursive, their children too.</summary>
        IEnumerable<IMachineObjectData> GetMachineObjects(MachineObjectReference descriptionReference, ParameterFragment fragment, bool recursive);
        /// <summary>The description, or null when the machine has no such activity.</summary>
        IActivityDescriptionData GetActivityDescription(string activityName);
    }

    public interface IMachineExecutionService
    {
        IActivitySession BeginActivitySession(string clientId, RobotResources resources, string name);
        IActivityResultData ExecuteActivity(IActivitySession activitySession, IActivityData activity);
    }

    public interface IMachineStatusService
    {
        void EmitStatusMessage(int priority, StatusMessage statusMessage);
    }

    /// <summary>A client's claim on machine resources; the activities of a sample run in it.</summary>
    public interface IActivitySession : IDisposable
    {
        string Name { get; }
        Guid ScopeId { get; }
        MachineObjectReference CreateVial(MachineObjectReference factory, int index);
        IMachineObjectData GetVolatileObject(MachineObjectReference reference);
        void EmitActivityEvent(ActivityEventData activityEvent);
        IEnumerable<ActivityEventData> GetActivityEvents();
        void EmitStatusMessage(StatusMessage statusMessage);
    }

    public interface IMachineObjectDescription
    {
        string Name { get; }
        IEnumerable<string> Capabilities { get; }
        IEnumerable<IParameterDescription> ParameterDescriptions { get; }
        bool HasCapability(string capability);
        MachineObjectReference GetReference();
    }

    public interface IMachineObjectData
    {
        string Name { get; }
        Guid ObjectId { get; }
        IMachineObjectDescription MachineObjectDescription { get; }
        IEnumerable<IParameter> Parameters { get; }
        IEnumerable<MachineObjectReference> Children { get; }
        bool HasError { get; }
        /// <summary>The value of the parameter; throws PalOperationFailedException when the object has none of that name.</summary>
        object GetValue(string parameterName);
    }

    public interface IActivityDescriptionData
    {
        string Name { get; }
        IEnumerable<IParameterDescription> ParameterDescriptions { get; }
        bool HasOutput { get; }
        /// <summary>How long the activity takes, in seconds.</summary>
        int NominalDuration { get; }
        /// <summary>The description of the parameter, or null when the activity has none of that name.</summary>
        IParameterDescription GetParameterDescription(string parameterName);
        IActivityData Create();
    }

    public interface IActivityData
    {
        string Name { get; }
        string ActivityName { get; }
        IActivityDescriptionData ActivityDescription { get; }
        IEnumerable<IParameter> Parameters { get; }
        T GetValue<T>(string parameterName);
        void SetValue<T>(string parameterName, T value);
        void SetValue(string parameterName, object value);
        void SetQuantity(string parameterName, Quantity value);
    }

    public interface IActivityResultData
    {
        IActivityDescriptionData ActivityDescription { get; }
        IEnumerable<IParameter> Parameters { get; }
        object GetValue(string parameterName);
        Quantity GetQuantity(string parameterName);
    }

    public interface IActivityDurationCalculator
    {
        /// <summary>The duration in seconds of the activity when it starts at startTime.</summary>
        int CalculateDuration(IActivityData activity, int startTime);
    }

    public enum MachineObjectChangedType
    {
        Added,
        Modified,
        Removed
    }

    /// <summary>Told when a machine object is added, changed or removed.</summary>
    public interface IMachineObjectObserver
    {
        void Update(IMachineObjectData machineObject, MachineObjectChangedType changedType);
    }

    /// <summary>Names of machine object capabilities.</summary>
    public static class Capability
    {
        public static string IIndexableComposite = "IIndexableComposite";
        public static string IVolatileObjectFactory = "IVolatileObjectFactory";
        public static string IVolatileVialFactory = "IVolatileVialFactory";
    }

    public static class MachineObjectHelper
    {
        /// <summary>The object's parameter of that name, or null.</summary>
        public static IParameter GetParameter(string parameterName, IMachineObjectData machineObject)
        {
            return machineObject.Parameters.FirstOrDefault(p => p.Name == parameterName);
        }

        public static IParameter GetParameterAndThrowExceptionIfNotAvailable(string parameterName, IMachineObjectData machineObject)
        {
            var parameter = GetParameter(parameterName, machineObject);
            if (parameter == null)
            {
                throw new PalOperationFailedException(string.Format(CultureInfo.InvariantCulture,
                    "Machine object '{0}' has no parameter '{1}'.", machineObject.Name, parameterName));
            }
            return parameter;
        }
    }

    /// <summary>The activity durations that timing uses; by default the description's nominal duration.</summary>
    public static class DurationCalculatorRegistry
    {
        public static IDictionary<string, IActivityDurationCalculator> Instances = new Dictionary<string, IActivityDurationCalculator>
        {
            { "Wait", new WaitDurationCalculator() }
        };

        public static IActivityDurationCalculator DefaultActivityDurationCalculator(string activityName)
        {
            return new NominalDurationCalculator();
        }

        private sealed class NominalDurationCalculator : IActivityDurationCalculator
        {
            public int CalculateDuration(IActivityData activity, int startTime)
            {
                return activity.ActivityDescription.NominalDuration;
            }
        }

        /// <summary>A wait lasts its Time.</summary>
        private sealed class WaitDurationCalculator : IActivityDurationCalculator
        {
            public int CalculateDuration(IActivityData activity, int startTime)
            {
                return (int)Math.Ceiling(activity.GetValue<double>("Time"));
            }
        }
    }

    /// <summary>A message for the operator's display, by key with its arguments.</summary>
    public class StatusMessage
    {
        public StatusMessage(Guid clientId, string key, string message, object[] arguments)
            : this(clientId, key, message, arguments, 0)
        {
        }

        /// <summary>With a display duration, the message is shown for that many milliseconds.</summary>
        public StatusMessage(Guid clientId, string key, string message, object[] arguments, int displayDuration)
        {
            ClientId = clientId;
            Key = key;
            Message = message;
            Arguments = arguments ?? new object[0];
            DisplayDuration = displayDuration;
        }

        public Guid ClientId { get; private set; }
        public string Key { get; private set; }
        public string Message { get; private set; }
        public object[] Arguments { get; private set; }
        public int DisplayDuration { get; private set; }

        /// <summary>The key's text in the current UI culture; the message as given for an unknown key.</summary>
        public string GetLocalizedMessage()
        {
            return ModelTranslations.FormatMessage(Key, Arguments, CultureInfo.CurrentUICulture) ?? Message;
        }

        public override string ToString()
        {
            return Message;
        }
    }

    public class ActivityEventArgumentData
    {
        public ActivityEventArgumentData(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public string Value { get; private set; }
    }

    /// <summary>Something an activity reported while running, such as "PenetrateObject".</summary>
    public class ActivityEventData
    {
        public ActivityEventData(string eventName, DateTime timeStamp, params ActivityEventArgumentData[] arguments)
        {
            EventName = eventName;
            TimeStamp = timeStamp;
            EventArguments = arguments.ToList();
        }

        public string EventName { get; private set; }
        public DateTime TimeStamp { get; private set; }
        public IEnumerable<ActivityEventArgumentData> EventArguments { get; private set; }
    }
}
