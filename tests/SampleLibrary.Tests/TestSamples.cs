/*
 * Shared helpers for tests that run a sample against an InMemoryMachine. Create loads the method
 * definition XML held by SampleCreationTests and builds sample "S1". It wires the sample's context
 * to the machine and to one SchedulerHost that serves as controller, settings and batch. Prepare
 * then enqueues the sample and runs the timing calculation, which parses and validates the script.
 * ReadLog loads the execution log file that a run wrote, and Activities lists the activity entries
 * of the machine journal.
 */
using System.IO;
using System.Linq;
using System.Xml;
using Telbezo.Palplus.Local.Api;
using Telbezo.Palplus.SampleLibrary.DtoImplementation;
using Telbezo.Palplus.SampleLibrary.Host;
using Telbezo.Palplus.SampleLibrary.Implementation;

namespace Telbezo.Palplus.SampleLibrary.Tests
{
    /// <summary>Creates a sample from the example's method definition and binds it as the example does.</summary>
    internal static class TestSamples
    {
        public static Sample Create(InMemoryMachine machine, string script = null, object errorReactionMode = null)
        {
            // This cast requires the definition's JobBuilder to be a SampleDescription.
            var builder = (SampleDescription)ScriptDefinitionImporter.Load(SampleCreationTests.MethodXml, true).JobBuilder;
            var sample = (Sample)builder.Create("S1", "S1");
            var host = new SchedulerHost(machine) { ErrorReactionMode = errorReactionMode };
            var context = (SampleContext)sample.Context;
            // The client id and role name are fixed values. The execution logger below is built
            // with this same id.
            context.ClientId = "5a1e0c6e-0b7d-4f3e-9a52-3c1d2b8e7f01";
            context.ClientRoleName = "GC1";
            context.MachineLayerAccess = machine;
            context.Environment.MachineAccess = machine;
            context.SchedulerController = host;
            context.SchedulerSettings = host;
            context.ScriptCache = new ScriptCache();
            // Each sample logs into a fresh random folder under the temp path, so logs of separate
            // tests do not mix.
            context.ExecutionLogger = new SampleExecutionMemoryLogger(1000, context.ClientId, sample.SampleId, "InjectSample",
                Path.Combine(Path.GetTempPath(), "SampleLibraryTests", Path.GetRandomFileName()), 5, true, true);
            sample.Batch = host;
            // When script is null, the sample runs the plain-text script of the loaded method
            // definition.
            sample.Script.PlainTextScript = script ?? ((PlainTextScriptSource)builder.ScriptDefinition.ScriptSource).Script;
            return sample;
        }

        /// <summary>Queues, parses, validates and times the sample: Parsed when the script is correct.</summary>
        public static Sample Prepare(Sample sample)
        {
            sample.Status.Enqueue();
            ISampleTimingInformationEx timing;
            ((SampleScript)sample.Script).CalculateTimingInformation(sample.Context, out timing);
            return sample;
        }

        public static ExecutionLogData ReadLog(Sample sample)
        {
            // The reader is disposed before returning, so the log file is not left open.
            using (var reader = XmlReader.Create(sample.ExecutionLog.FullName))
            {
                return (ExecutionLogData)ExecutionLogData.ReadFromXmlDocument(reader);
            }
        }

        public static string[] Activities(InMemoryMachine machine)
        {
            return machine.Journal.Where(e => e.Kind == MachineJournalEntryKind.Activity).Select(e => e.ToString()).ToArray();
        }
    }
}
