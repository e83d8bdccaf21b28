using Telbezo.Palplus.Base;
using Telbezo.Palplus.PalPlusApi;

namespace Telbezo.Palplus.SampleLibrary
{
    /// <summary>
    /// The machine as a running sample sees it: its objects and activity descriptions, activity
    /// execution and the operator's status display.
    /// </summary>
    public interface IMachineLayerAccess
    {
        void AbortActivity(string clientId);
        void AbortActivityOnError(string clientId);
        T CreateActivity<T>() where T : ActivityData;
        void EmitStatusMessage(StatusMessage statusMessage);
        void EmitStatusMessage(string key, string clientId, ILogger executionLogger, params object[] arguments);
        /// <summary>Opens the activity session a sample's activities run in.</summary>
        IActivitySession BeginActivitySession(string clientId, RobotResources resources, string name);
        IActivityResultData ExecuteActivity(IActivitySession activitySession, IActivityData activity);
        void ExecuteActivityAsync(IActivitySession activitySession, IActivityData activity);
        IActivityDescriptionData GetActivityDescription(string activityName);
        /// <summary>The description, read again from the machine when refresh is set; null when unknown.</summary>
        IActivityDescriptionData GetActivityDescription(string activityName, bool refresh);
        /// <summary>The object, or null when the machine has none.</summary>
        IMachineObjectData GetMachineObject(MachineObjectReference reference);
        /// <summary>The object with all its parameters when extended is set, or null when the machine has none.</summary>
        IMachineObjectData GetMachineObject(MachineObjectReference reference, bool extended);
        IMachineObjectData GetMachineObjectByName(string objectName);
        IMachineObjectDescription GetMachineObjectDescription(string descriptionName);
    }
}
