/*
 * Carries what the scheduler needs for one sample: the sample itself, the services it runs with
 * (machine layer, scheduler controller and settings, script cache, loggers), run-time flags and
 * signals, and its metadata of scheduler declarations and keyed instruction groups. Declarations
 * are not kept here; they are read and written through Environment.SchedulerDeclarations, so
 * Environment must be set before SchedulerDeclarations, AddOrUpdate or DuplicateTo are used. The
 * error reaction mode is built on the first GetErrorReactionStrategy call from SchedulerSettings,
 * SchedulerController and the two wait flags, so all of these must be set before that call.
 * Dispose releases both loggers and empties the instruction groups, and does so only once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telbezo.Palplus.Api.Mlp;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.Base.Common;
using Telbezo.Palplus.Resources;
using Telbezo.Palplus.SampleLibrary.Api;
using Telbezo.Palplus.SampleLibrary.Implementation.ErrorReactionStrategies;
using Telbezo.Palplus.SampleLibrary.Visitors;
using SampleState = Telbezo.Palplus.Api.Mlp.SampleState;

namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    /// <summary>
    /// Implements <see cref="ISampleContext"/>.
    /// Contains all the information that is necessary to schedule a <see cref="ISample"/>.
    /// </summary>
    internal sealed class SampleContext : ISampleContext
    {
        #region Fields

        /// <summary>
        /// Flag that determines if this instance has been disposed.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// The error reaction mode, created on first use.
        /// </summary>
        private ErrorReactionMode errorReactionMode;
        /// <summary>
        /// The saved instructions.
        /// </summary>
        private readonly IDictionary<int, IEnumerable<ISchedulingInstruction>> schedulingInstructions = new Dictionary<int, IEnumerable<ISchedulingInstruction>>();

        #endregion

        #region Constructors

        public SampleContext(ISample sample)
        {
            Sample = sample;
        }

        #endregion
        #region Properties
        public string ClientId { get; set; }
        public string ClientRoleName { get; set; }
        public ISample Sample { get; private set; }

        public ErrorLogger ErrorLogger { get; internal set; }

        public IMachineLayerAccess MachineLayerAccess { get; set; }

        /// <summary>
        /// Gets or sets the logger to log informational messages related to the execution of a sequence.
        /// </summary>
        /// <value>
        /// The execution logger.
        /// </value>
        public ILogger ExecutionLogger { get; set; }

        public VisitorEnvironment Environment { get; set; }

        public ISchedulerController SchedulerController { get; set; }

        public ISchedulerSettings SchedulerSettings { get; set; }

        public IScriptCache ScriptCache { get; set; }

        /// <summary>
        /// Builds the mode once and caches it, so later changes to the settings, the controller or
        /// the wait flags never reach a mode that already exists. Only the logger is refreshed: if
        /// ExecutionLogger was null when the mode was built, a logger assigned later is picked up
        /// on the next call.
        /// </summary>
        public ErrorReactionMode GetErrorReactionStrategy()
        {
            if (errorReactionMode == null)
            {
                errorReactionMode = ErrorReactionModeFactory.GetErrorReactionMode(SchedulerSettings.ErrorReactionMode);
                errorReactionMode.SampleContext = this;
                errorReactionMode.FakeInjectionController = SchedulerController.FakeInjection;
                errorReactionMode.ExecutionLogger = ExecutionLogger;

                // A sample that waits for neither the chromatograph nor the CDS counts as a
                // command sample. If both flags are false this is true; if either flag is true it
                // is false.
                errorReactionMode.IsCommandSample = !HasToWaitForCdsBeforeStart && !HasToWaitForChromatographBeforeStart;
            }

            if (errorReactionMode.ExecutionLogger == null)
            {
                errorReactionMode.ExecutionLogger = ExecutionLogger;
            }

            return errorReactionMode;
        }

        public DateTime ExecutionStartTime { get; set; }

        public DateTime ExecutionEndTime { get; set; }

        /// <summary>
        /// Injection is judged only by whether an injected signal has been recorded, independent of
        /// FakeInjectionPerformed.
        /// </summary>
        public bool IsInjected => InjectedSignal != null;
        public SignalEvent InjectedSignal { get; set; }
        public SignalEvent ReadySignal { get; set; }

        public bool FakeInjectionPerformed { get; set; }

        /// <summary>
        /// Only clears the mark and emits nothing, unlike MarkForFakeInjection, which also
        /// announces the mark.
        /// </summary>
        public void SkipFakeInjection() => IsMarkedForFakeInjection = false;

        public bool IsMarkedForFakeInjection { get; private set; }

        public void MarkForFakeInjection()
        {
            IsMarkedForFakeInjection = true;
            // The announcement goes through the machine layer with the client id, so
            // MachineLayerAccess must be set before marking.
            MachineLayerAccess.EmitStatusMessage(MessagesKeys.Scheduler_FakeInjection_AnnounceFakeInjection, ClientId, ExecutionLogger);
        }

        public bool SkippedSample { get; set; }

        public bool SequenceAborted { get; set; }

        public bool ResetAfterSampleDone { get; set; }

        public bool CleaningUp { get; set; }

        public bool HasToWaitForChromatographBeforeStart { get; set; }

        public bool HasToWaitForCdsBeforeStart { get; set; }

        #endregion Properties

        #region ISchedulingInstructionContainer

        /// <summary>
        /// Gets the collection of <see cref="ISchedulingInstruction"/> for this sample.
        /// </summary>
        /// <value>
        /// The collection of <see cref="ISchedulingInstruction"/> for this sample.
        /// </value>
        public IEnumerable<ISchedulingInstruction> Instructions => schedulingInstructions.Values.SelectMany(collection => collection);

        /// <summary>
        /// Adds the specified instructions to <see cref="schedulingInstructions" />.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="instructions">The instructions.</param>
        public void Add(int key, IEnumerable<ISchedulingInstruction> instructions)
        {
            // Dictionary.Add throws ArgumentException on a duplicate key, so each key holds
            // exactly one instruction group, stored as the given reference.
            schedulingInstructions.Add(key, instructions);
        }

        /// <summary>
        /// Gets the instructions.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="instructions">The schedulingInstructions.</param>
        /// <returns></returns>
        public bool TryGet(int key, out IEnumerable<ISchedulingInstruction> instructions)
        {
            instructions = null;

            // Checking first lets a missing key return false with instructions left null instead
            // of throwing KeyNotFoundException.
            if (!schedulingInstructions.ContainsKey(key))
            {
                return false;
            }

            instructions = schedulingInstructions[key];

            return true;
        }

        /// <summary>
        /// Finds <see cref="ISchedulingInstruction"/>s by their name.
        /// </summary>
        /// <param name="name">The name of the instruction.</param>
        /// <returns>A collection of results.</returns>
        public IEnumerable<ISchedulingInstruction> FindByName(string name)
        {
            throw new NotImplementedException();
        }

        #endregion "ISchedulingInstructionContainer" Implementation

        #region ISchedulerMetaData

        /// <summary>
        /// Declarations live in the visitor environment, so every holder of that environment sees
        /// the same declarations.
        /// </summary>
        public IEnumerable<ISchedulerDeclaration> SchedulerDeclarations => Environment.SchedulerDeclarations;

        public void AddOrUpdate(ISchedulerDeclaration schedulerDeclaration)
        {
            if (schedulerDeclaration == null)
            {
                throw new ArgumentNullException(nameof(schedulerDeclaration));
            }

            // Delegates to the container's AddOrUpdate, which builds a new declaration for an
            // unknown name and overwrites the value of an existing one. An unsupported name throws
            // from SchedulerDeclarations.Create.
            Environment.SchedulerDeclarations.AddOrUpdate(schedulerDeclaration.Name, schedulerDeclaration.Value);
        }

        #endregion "ISchedulerMetaData" Implementation

        /// <summary>
        /// Copies each declaration through the target's AddOrUpdate and each instruction group
        /// under its own key, cloning every instruction so the target shares no instruction objects
        /// with this context. A SampleMetaData or SampleContext target throws if it already holds
        /// one of the keys.
        /// </summary>
        public void DuplicateTo(ISampleMetaData other)
        {
            if (SchedulerDeclarations != null)
            {
                foreach (var declaration in SchedulerDeclarations)
                {
                    other.AddOrUpdate(declaration);
                }
            }

            if (Instructions != null)
            {
                foreach (var entry in schedulingInstructions)
                {
                    // A new list for each key keeps the copied groups independent of this
                    // context's stored collections.
                    var clonedInstructions = new List<ISchedulingInstruction>();

                    foreach (var instruction in entry.Value)
                    {
                        clonedInstructions.Add(instruction.Clone());
                    }

                    other.Add(entry.Key, clonedInstructions);
                }
            }
        }

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Releases all resources used by this instance.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release resources.</param>
        private void Dispose(bool disposing)
        {
            // A repeat call returns at once, so the loggers are disposed at most once.
            if (disposed)
            {
                return;
            }

            if (disposing)
            {
                // Disposing the context also disposes both loggers, so no other holder may go on
                // using them afterwards.
                ErrorLogger?.Dispose();
                ExecutionLogger?.Dispose();
                schedulingInstructions?.Clear();
            }

            disposed = true;
        }
        #endregion
    }
}
