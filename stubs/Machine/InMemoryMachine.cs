// Stand-in for the machine itself (robot, tools, trays and vials, incubator, chromatographs, data
// system) and its data, execution and status services: one plain in-memory machine configured by
// Machine.json (embedded in the library), where values with a unit are given in that unit and
// kept in SI, as parameters keep them. Running an activity records it in the journal and
// applies its plain effect (SetSignal switches the signal on; TransportVial and Aspirate report
// their activity events to the session, as the machine's own activities do); waits return at
// once. A caller can set signals and values and make a named activity fail, for the error paths;
// a data system's Ready value set so is reported to CdsReadyController and to CdsReadyChanged.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.Base.Exceptions;
using Telbezo.Palplus.Base.ParameterFramework;
using Telbezo.Palplus.Base.Units;
using Telbezo.Palplus.PalPlusApi;
using Telbezo.Palplus.PalPlusObjects.Activities;
using Telbezo.Palplus.SampleLibrary;
using Telbezo.Palplus.SampleLibrary.Implementation;

namespace Telbezo.Palplus.Local.Api
{
    /// <summary>
    /// Construction reads the configuration in passes: descriptions first, then objects, then their
    /// children and values, then activities. Afterwards it reports each data system's readiness, so
    /// CdsReadyController knows every configured client id from the start. Object ids come from a
    /// hash of the name. ExecuteActivity looks up any failure set for the activity and writes the
    /// journal entry, with the input parameters and the failed flag, before it throws, so a failed
    /// call still shows in Journal. Locks guard the journal, the failures and the signal events,
    /// and the journal and signal events are read as copies. A signal event arises only when a
    /// signal goes from off to on; it is then both stored for GetEvents and raised through
    /// SignalEventOccured.
    /// </summary>
    public class InMemoryMachine : IMachineLayerAccess, IMachineDataService, IMachineExecutionService, IMachineStatusService,
        ISignalEventPublisher, ISignalEventCollection
    {
        private readonly Dictionary<string, IMachineObjectDescription> objectDescriptions = new Dictionary<string, IMachineObjectDescription>();
        private readonly List<MachineObjectData> objects = new List<MachineObjectData>();
        private readonly Dictionary<string, IActivityDescriptionData> activityDescriptions = new Dictionary<string, IActivityDescriptionData>();
        private readonly Dictionary<string, PalException> failures = new Dictionary<string, PalException>();
        private readonly List<MachineJournalEntry> journal = new List<MachineJournalEntry>();
        private readonly List<SignalEvent> signalEvents = new List<SignalEvent>();

        /// <summary>The machine of the embedded Machine.json.</summary>
        public InMemoryMachine()
            : this(typeof(InMemoryMachine).Assembly.GetManifestResourceStream("Machine.json"))
        {
        }

        /// <summary>The machine of a configuration in the form of Machine.json.</summary>
        public InMemoryMachine(Stream configuration)
        {
            using (var document = JsonDocument.Parse(configuration))
            {
                Load(document.RootElement);
            }

            foreach (var dataSystem in objects.Where(o => o.MachineObjectDescription.Name == "DataSystemDescription"))
            {
                ReportCdsReady(dataSystem);
            }
        }

        public event EventHandler<SignalEventArgs> SignalEventOccured;

        /// <summary>A data system's Ready value was set: its client id and the value.</summary>
        public event Action<string, bool> CdsReadyChanged;

        /// <summary>What happened on the machine, in order.</summary>
        public IList<MachineJournalEntry> Journal
        {
            get { lock (journal) { return journal.ToList(); } }
        }

        #region Control by the caller

        /// <summary>Switches the signal of that name on or off.</summary>
        public void SetSignal(string signalName, bool on)
        {
            SetSignalState(FindByName(signalName), on);
        }

        /// <summary>
        /// Sets a parameter of the object of that name (an object parameter takes a reference or null);
        /// a data system reports its readiness afterwards.
        /// </summary>
        public void SetValue(string objectName, string parameterName, object value)
        {
            MachineObjectData machineObject = FindByName(objectName);
            MachineObjectHelper.GetParameterAndThrowExceptionIfNotAvailable(parameterName, machineObject).Value = value;
            if (machineObject.MachineObjectDescription.Name == "DataSystemDescription")
            {
                ReportCdsReady(machineObject);
            }
        }

        /// <summary>Makes the object of that name report an error, or no longer.</summary>
        public void SetError(string objectName, bool hasError)
        {
            FindByName(objectName).HasError = hasError;
        }

        /// <summary>Makes every later call of the activity fail with the error; null lets it succeed again.</summary>
        public void FailActivity(string activityName, PalException error)
        {
            lock (failures)
            {
                failures[activityName] = error;
            }
        }

        #endregion

        #region IMachineLayerAccess

        public void AbortActivity(string clientId)
        {
            Record(new MachineJournalEntry(MachineJournalEntryKind.Abort, "AbortActivity", null, null, clientId, null, false));
        }

        public void AbortActivityOnError(string clientId)
        {
            Record(new MachineJournalEntry(MachineJournalEntryKind.Abort, "AbortActivityOnError", null, null, clientId, null, false));
        }

        public T CreateActivity<T>() where T : ActivityData
        {
            return new ActivityFactory(this).Create<T>();
        }

        public void EmitStatusMessage(StatusMessage statusMessage)
        {
            RecordStatusMessage(statusMessage, null);
        }

        /// <summary>The key's text with the arguments, through the library's StatusMessenger.</summary>
        public void EmitStatusMessage(string key, string clientId, ILogger executionLogger, params object[] arguments)
        {
            new StatusMessenger(this).EmitStatusMessageAndWriteToExecutionLog(key, executionLogger, arguments, clientId);
        }

        public IActivityResultData ExecuteActivity(IActivitySession activitySession, IActivityData activity)
        {
            PalException failure;
            lock (failures)
            {
                failures.TryGetValue(activity.ActivityName, out failure);
            }

            var session = activitySession as InMemoryActivitySession;
            var arguments = activity.Parameters.Where(p => p.ParameterDescription.Direction == ParameterDirection.Input)
                .ToDictionary(p => p.Name, p => p.Value);
            Record(new MachineJournalEntry(MachineJournalEntryKind.Activity, activity.ActivityName, arguments, null,
                session == null ? null : session.ClientId, session == null ? null : session.Name, failure != null));
            if (failure != null)
            {
                throw failure;
            }

            switch (activity.ActivityName)
            {
                case "SetSignal":
                    SetSignalState(FindObject(activity.GetValue<MachineObjectReference>("Signal")), true);
                    break;
                case "Inject":
                    var signal = activity.GetValue<MachineObjectReference>("Signal");
                    if (signal != null)
                    {
                        SetSignalState(FindObject(signal), true);
                    }
                    break;
                case "Incubate":
                    FindObject(activity.GetValue<MachineObjectReference>("Incubator")).Parameters.First(p => p.Name == "Temperature").Value = activity.GetValue<double>("Temperature");
                    break;
                case "TransportVial":
                    Report(session, "TransportVialPutTargetBegin", activity.GetValue<MachineObjectReference>("Source"),
                        new ActivityEventArgumentData("TargetName", FindObject(activity.GetValue<MachineObjectReference>("Target")).Name));
                    break;
                case "Aspirate":
                    Report(session, "PenetrateObject", activity.GetValue<MachineObjectReference>("Source"));
                    Report(session, "AspirateBegin", activity.GetValue<MachineObjectReference>("Source"));
                    break;
                case "ReadTemperature":
                    activity.SetValue("Temperature", FindObject(activity.GetValue<MachineObjectReference>("Incubator")).GetValue("Temperature"));
                    break;
            }

            return activity as IActivityResultData;
        }

        public void ExecuteActivityAsync(IActivitySession activitySession, IActivityData activity)
        {
            ExecuteActivity(activitySession, activity);
        }

        public IActivityDescriptionData GetActivityDescription(string activityName)
        {
            IActivityDescriptionData description;
            return activityDescriptions.TryGetValue(activityName, out description) ? description : null;
        }

        /// <summary>The in-memory machine is always current, so refresh changes nothing.</summary>
        public IActivityDescriptionData GetActivityDescription(string activityName, bool refresh)
        {
            return GetActivityDescription(activityName);
        }

        public IMachineObjectData GetMachineObject(MachineObjectReference reference)
        {
            return FindObject(reference);
        }

        /// <summary>The in-memory machine always gives all parameters.</summary>
        public IMachineObjectData GetMachineObject(MachineObjectReference reference, bool extended)
        {
            return FindObject(reference);
        }

        public IMachineObjectData GetMachineObjectByName(string objectName)
        {
            return objects.FirstOrDefault(o => o.Name == objectName);
        }

        public IMachineObjectDescription GetMachineObjectDescription(string descriptionName)
        {
            IMachineObjectDescription description;
            return objectDescriptions.TryGetValue(descriptionName, out description) ? description : null;
        }

        #endregion

        #region Machine services

        public IMachineObjectData GetMachineObject(MachineObjectReference reference, ParameterFragment fragment)
        {
            return FindObject(reference);
        }

        IEnumerable<IMachineObjectData> IMachineDataService.GetMachineObjectByName(string objectName)
        {
            return objects.Where(o => o.Name == objectName).ToList();
        }

        public IEnumerable<IMachineObjectData> GetMachineObjects(MachineObjectReference descriptionReference, ParameterFragment fragment, bool refresh)
        {
            return objects.Where(o => o.MachineObjectDescription.Name == descriptionReference.DescriptionName).ToList();
        }

        public IActivitySession BeginActivitySession(string clientId, RobotResources resources, string name)
        {
            return new InMemoryActivitySession(this, clientId, name);
        }

        void IMachineStatusService.EmitStatusMessage(int priority, StatusMessage statusMessage)
        {
            RecordStatusMessage(statusMessage, null);
        }

        public IEnumerable<SignalEvent> GetEvents(DateTime start, DateTime end)
        {
            lock (signalEvents)
            {
                return signalEvents.Where(e => start <= e.Timestamp && e.Timestamp <= end).ToList();
            }
        }

        #endregion

        internal void RecordStatusMessage(StatusMessage statusMessage, InMemoryActivitySession session)
        {
            Record(new MachineJournalEntry(MachineJournalEntryKind.StatusMessage, statusMessage.Key, null, statusMessage,
                statusMessage.ClientId.ToString(), session == null ? null : session.Name, false));
        }

        /// <summary>The object the reference names (by id, else by name), or null.</summary>
        internal MachineObjectData FindObject(MachineObjectReference reference)
        {
            if (reference == null)
            {
                return null;
            }
            if (reference.ObjectId != Guid.Empty)
            {
                return objects.FirstOrDefault(o => o.ObjectId == reference.ObjectId);
            }
            return objects.FirstOrDefault(o => o.Name == reference.ObjectName && o.MachineObjectDescription.Name == reference.DescriptionName);
        }

        private MachineObjectData FindByName(string objectName)
        {
            var machineObject = objects.FirstOrDefault(o => o.Name == objectName);
            if (machineObject == null)
            {
                throw new ArgumentException(string.Format("The machine has no object '{0}'.", objectName), "objectName");
            }
            return machineObject;
        }

        private void Record(MachineJournalEntry entry)
        {
            lock (journal)
            {
                journal.Add(entry);
            }
        }

        /// <summary>The activity event about the object, with its id, to the session the activity runs in.</summary>
        private static void Report(InMemoryActivitySession session, string eventName, MachineObjectReference machineObject, params ActivityEventArgumentData[] arguments)
        {
            if (session != null)
            {
                session.EmitActivityEvent(new ActivityEventData(eventName, DateTime.Now,
                    new[] { new ActivityEventArgumentData("ObjectId", machineObject.ObjectId.ToString()) }.Concat(arguments).ToArray()));
            }
        }

        /// <summary>Reports the data system's readiness to CdsReadyController and to CdsReadyChanged.</summary>
        private void ReportCdsReady(MachineObjectData dataSystem)
        {
            var clientId = (string)dataSystem.GetValue("ClientId");
            var ready = (bool)dataSystem.GetValue("Ready");
            CdsReadyController.Instance().SetCdsReady(clientId, ready);
            var changed = CdsReadyChanged;
            if (changed != null)
            {
                changed(clientId, ready);
            }
        }

        /// <summary>Sets SignalOn; a signal coming on is a signal event.</summary>
        private void SetSignalState(MachineObjectData signal, bool on)
        {
            var signalOn = MachineObjectHelper.GetParameterAndThrowExceptionIfNotAvailable("SignalOn", signal);
            var wasOn = (bool)signalOn.Value;
            signalOn.Value = on;
            if (on && !wasOn)
            {
                var signalEvent = new SignalEvent(signal.ObjectId, DateTime.Now);
                lock (signalEvents)
                {
                    signalEvents.Add(signalEvent);
                }
                var handler = SignalEventOccured;
                if (handler != null)
                {
                    handler(this, new SignalEventArgs(signalEvent));
                }
            }
        }

        #region Configuration

        private void Load(JsonElement root)
        {
            foreach (var description in root.GetProperty("objectDescriptions").EnumerateArray())
            {
                var name = description.GetProperty("name").GetString();
                objectDescriptions.Add(name, new MachineObjectDescription(name,
                    Items(description, "capabilities").Select(c => c.GetString()),
                    Items(description, "parameters").Select(ReadParameterDescription)));
            }

            var objectSpecs = root.GetProperty("objects").EnumerateArray().ToList();
            foreach (var spec in objectSpecs)
            {
                var name = spec.GetProperty("name").GetString();
                objects.Add(new MachineObjectData(name, IdOf(name), objectDescriptions[spec.GetProperty("description").GetString()]));
            }

            // References are by name, so values and children are set once all objects exist.
            foreach (var spec in objectSpecs)
            {
                var machineObject = FindByName(spec.GetProperty("name").GetString());
                foreach (var child in Items(spec, "children"))
                {
                    machineObject.Children.Add(FindByName(child.GetString()).GetReference());
                }
                JsonElement values;
                if (spec.TryGetProperty("values", out values))
                {
                    foreach (var value in values.EnumerateObject())
                    {
                        var parameter = MachineObjectHelper.GetParameterAndThrowExceptionIfNotAvailable(value.Name, machineObject);
                        var description = parameter.ParameterDescription;
                        if (description.ValueType == typeof(MachineObjectReference))
                        {
                            parameter.Value = FindByName(value.Value.GetString()).GetReference();
                        }
                        else if (description.HasUnit)
                        {
                            parameter.Value = new Quantity(value.Value.GetDouble(), description.Unit);
                        }
                        else
                        {
                            parameter.Value = ReadValue(value.Value);
                        }
                    }
                }
            }

            foreach (var activity in root.GetProperty("activities").EnumerateArray())
            {
                var name = activity.GetProperty("name").GetString();
                activityDescriptions.Add(name, new ActivityDescriptionData(name, activity.GetProperty("duration").GetInt32(),
                    Items(activity, "parameters").Select(ReadParameterDescription)));
            }
        }

        private static IEnumerable<JsonElement> Items(JsonElement element, string arrayName)
        {
            JsonElement array;
            return element.TryGetProperty(arrayName, out array) ? array.EnumerateArray().ToList() : new List<JsonElement>();
        }

        /// <summary>The same name gives the same id on every load.</summary>
        private static Guid IdOf(string objectName)
        {
            return new Guid(MD5.HashData(Encoding.UTF8.GetBytes(objectName)));
        }

        private static object ReadValue(JsonElement value)
        {
            switch (value.ValueKind)
            {
                case JsonValueKind.Number:
                    return value.GetDouble();
                case JsonValueKind.True:
                case JsonValueKind.False:
                    return value.GetBoolean();
                case JsonValueKind.Null:
                    return null;
            }
            return value.GetString();
        }

        private static IParameterDescription ReadParameterDescription(JsonElement spec)
        {
            var type = spec.GetProperty("type").GetString();
            switch (type)
            {
                case "int":
                    return Describe(spec, e => e.GetInt32());
                case "double":
                    return Describe(spec, e => e.GetDouble());
                case "bool":
                    return Describe(spec, e => e.GetBoolean());
                case "string":
                    return Describe(spec, e => e.GetString());
                case "object":
                    return Describe<MachineObjectReference>(spec, null);
            }
            throw new FormatException(string.Format("Unknown parameter type '{0}'.", type));
        }

        private static ParameterDescription<T> Describe<T>(JsonElement spec, Func<JsonElement, T> read) where T : IComparable<T>, IEquatable<T>
        {
            var description = new ParameterDescription<T>(spec.GetProperty("name").GetString());
            JsonElement item;
            if (spec.TryGetProperty("unit", out item))
            {
                description.Unit = UnitPool.GetUnit(item.GetString());
            }
            if (spec.TryGetProperty("mandatory", out item))
            {
                description.IsMandatory = item.GetBoolean();
            }
            if (spec.TryGetProperty("output", out item) && item.GetBoolean())
            {
                description.Direction = ParameterDirection.Output;
            }
            if (spec.TryGetProperty("default", out item))
            {
                description.HasDefault = true;
                description.Default = description.HasUnit ? (T)(object)description.Unit.ToSI(item.GetDouble()) : read(item);
            }
            if (spec.TryGetProperty("options", out item))
            {
                description.Enumeration = Enumeration<T>.FromPairs(item.EnumerateObject().Select(o => new KeyValuePair<T, string>(read(o.Value), o.Name)));
            }
            return description;
        }

        #endregion
    }
}
