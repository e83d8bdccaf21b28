// Stand-in for the machine's own record (see InMemoryMachine.cs): one thing that happened on the
// machine, for tests and the example to read.
using System.Collections.Generic;
using System.Linq;
using Telbezo.Palplus.PalPlusApi;

namespace Telbezo.Palplus.Local.Api
{
    public enum MachineJournalEntryKind
    {
        Activity,
        StatusMessage,
        Abort
    }

    public sealed class MachineJournalEntry
    {
        public MachineJournalEntry(MachineJournalEntryKind kind, string name, IDictionary<string, object> arguments,
            StatusMessage statusMessage, string clientId, string session, bool failed)
        {
            Kind = kind;
            Name = name;
            Arguments = arguments ?? new Dictionary<string, object>();
            StatusMessage = statusMessage;
            ClientId = clientId;
            Session = session;
            Failed = failed;
        }

        public MachineJournalEntryKind Kind { get; private set; }
        /// <summary>The activity's name, the status message's key, or the abort call.</summary>
        public string Name { get; private set; }
        /// <summary>The values of an activity's input parameters by name.</summary>
        public IDictionary<string, object> Arguments { get; private set; }
        public StatusMessage StatusMessage { get; private set; }
        public string ClientId { get; private set; }
        /// <summary>The name of the activity session it came through, or null.</summary>
        public string Session { get; private set; }
        /// <summary>True for an activity the machine was told to fail.</summary>
        public bool Failed { get; private set; }

        /// <summary>For example "SetSignal(Signal=GC1Injected)" or "Status: Resetting the system."</summary>
        public override string ToString()
        {
            if (Kind == MachineJournalEntryKind.StatusMessage)
            {
                return "Status: " + StatusMessage.GetLocalizedMessage();
            }
            var text = Name + "(" + string.Join(", ", Arguments.Select(a => a.Key + "=" + ActivityData.FormatValue(a.Value))) + ")";
            return Failed ? text + " failed" : text;
        }
    }
}
