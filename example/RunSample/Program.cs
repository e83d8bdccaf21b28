/*
 * Runs one sample from a method definition XML file. It imports the definition, sets the Injector
 * parameter and creates sample S1, then wires the sample's context to an InMemoryMachine and a
 * SchedulerHost. The sample is queued and its timing calculated; if that fails, the state and
 * logged errors are printed and 1 is returned. Otherwise the sample executes. The machine's
 * journal is printed, then the execution log, which is read back from XML. The exit code is 0 only
 * when the sample ends Done.
 */
using System;
using System.IO;
using System.Linq;
using Telbezo.Palplus.SampleLibrary;
using Telbezo.Palplus.SampleLibrary.DtoImplementation;
using Telbezo.Palplus.SampleLibrary.Host;
using Telbezo.Palplus.SampleLibrary.Implementation;
using System.Xml;
using Telbezo.Palplus.Local.Api;
using Telbezo.Palplus.SampleLibrary.TimingInformation;

namespace RunSample
{
    /// <summary>
    /// Does the host's part for one sample: imports a method definition, creates the sample, binds
    /// it to the in-memory machine and scheduler, queues, parses, validates and times it, runs it
    /// and prints what the machine received and the execution log.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // The first argument names the file, otherwise Method.xml is used; Path.Combine
            // returns a rooted argument unchanged, so an absolute path also works.
            string file = Path.Combine(AppContext.BaseDirectory, args.Length > 0 ? args[0] : "Method.xml");
            var import = ScriptDefinitionImporter.Load(File.ReadAllText(file), true);
            // The cast throws InvalidCastException if the imported job builder is not a
            // SampleDescription.
            var builder = (SampleDescription)import.JobBuilder;
            var injector = builder.MethodDefinition.GetParameter("Injector");
            // The injector is set on the method definition before Create, using the enumeration
            // value whose option name is Front.
            injector.Value = injector.ParameterDescription.EnumValues.GetValueByOptionName("Front");
            var sample = (Sample)builder.Create("S1", "Sample 1");
            sample.SampleStateChanged += (s, oldState, newState, time) => Console.WriteLine("State: {0} -> {1}", oldState, newState);

            var machine = new InMemoryMachine();
            var host = new SchedulerHost(machine);
            var context = (SampleContext)sample.Context;
            context.ClientId = "5a1e0c6e-0b7d-4f3e-9a52-3c1d2b8e7f01";
            context.ClientRoleName = "GC1";
            context.MachineLayerAccess = machine;
            context.Environment.MachineAccess = machine;
            // Overlappable is a flag bit: the environment is overlappable exactly when that bit is
            // set in the processing instruction.
            context.Environment.IsOverlappable = (builder.ScriptDefinition.ProcessingInstruction & JobProcessingInstruction.Overlappable) != 0;
            context.SchedulerController = host;
            context.SchedulerSettings = host;
            context.ScriptCache = new ScriptCache();
            context.ExecutionLogger = new SampleExecutionMemoryLogger(1000, context.ClientId, sample.SampleId,
                builder.MethodDefinition.MethodName ?? string.Empty, Path.Combine(Path.GetTempPath(), "RunSample"), 5, true, false);
            sample.Batch = host;
            // The plain-text script source is copied into the sample's script; the cast fails for
            // any other kind of source.
            sample.Script.PlainTextScript = ((PlainTextScriptSource)builder.ScriptDefinition.ScriptSource).Script;

            Console.WriteLine("Method {0}, hash {1}", builder.MethodDefinition.MethodName, ((SampleScript)sample.Script).MethodHash);
            sample.Status.Enqueue();
            ISampleTimingInformationEx timing;
            if (!((SampleScript)sample.Script).CalculateTimingInformation(context, out timing))
            {
                Console.WriteLine("The sample is {0}:", sample.State);
                foreach (var entry in context.ErrorLogger.ToArray())
                {
                    Console.WriteLine("  {0}", entry);
                }
                return 1;
            }

            Console.WriteLine("Timing blocks:");
            foreach (var block in timing.ActionBlocks)
            {
                Console.WriteLine("  {0}: start {1} s, duration {2} s", block.Type, block.StartTime, block.Duration);
            }

            sample.Execute();

            Console.WriteLine("Activities the machine received:");
            foreach (var entry in machine.Journal)
            {
                Console.WriteLine("  {0}", entry);
            }

            ExecutionLogData log;
            // ExecutionLog gives a file path, so the log is read back through an XmlReader that
            // the using block disposes.
            using (var reader = XmlReader.Create(sample.ExecutionLog.FullName))
            {
                log = (ExecutionLogData)ExecutionLogData.ReadFromXmlDocument(reader);
            }

            Console.WriteLine("Final state: {0}, return value: {1}", sample.State, log.ReturnValue);
            Console.WriteLine("Execution log:");
            Console.WriteLine(log.ToExecutionLogString());
            // Any end state other than Done gives exit code 1, as a failed timing calculation
            // does.
            return sample.State == SampleState.Done ? 0 : 1;
        }
    }
}
