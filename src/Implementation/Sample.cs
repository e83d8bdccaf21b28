namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    using System;
    using System.Globalization;
    using System.IO;

    using NLog;

    using Telbezo.Palplus.SampleLibrary.SampleStatus;

    /// <summary>
    ///  The <c>Sample</c> represents a sample whose script is executed.
    /// </summary>
    public sealed class Sample : ISample, IExecutable, ITriggerable, IDisposable
    {
        /// <summary>
        /// One logger shared by all samples and keyed by the full type name; each sample's own run
        /// output goes to Context.ExecutionLogger instead.
        /// </summary>
        private static readonly Logger logger = LogManager.GetLogger(typeof(Sample).FullName);

        /// <summary>
        /// Defines if the disposable resources are already disposed.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// The state of this samples execution
        /// </summary>
        private SampleStatusBase status;

        /// <summary>
        /// The execution strategy to use for this sample
        /// </summary>
        private SampleExecutionStrategy executionStrategy;

        /// <summary>
        /// Defines if the sample as a whole terminates its execution
        /// </summary>
        private bool terminated;

        /// <summary>
        /// The name of this sample that is displayed in the GUI.
        /// </summary>
        private string displayName = string.Empty;

        /// <summary>
        /// Raised when this sample has terminated its execution.
        /// </summary>
        public event Action<ISample> SampleTerminated;

        /// <summary>
        /// Raised when the state of this sample changes.
        /// </summary>
        public event Action<ISample, SampleState, SampleState, DateTime> SampleStateChanged;

        /// <summary>
        /// Fired before execution log will be closed.
        /// </summary>
        public event Action<ISample> ExecutionLogClosing;

        /// <summary>
        /// Initializes a new instance of the <see cref="Sample"/> class.
        /// </summary>
        /// <param name="sampleId">The unique ID of the sample to execute.</param>
        /// <param name="displayName">
        /// The name of the sample. If the name is <c>null</c>, the Sample Id is used as Display Name.
        /// Note that the <see cref="SampleId"/> cannot be used for display as it may contain special characters.
        /// </param>
        /// <param name="scriptSource">The source of the script being executed by this sample.</param>
        /// <param name="methodName">The name of the method being used for this sample.</param>
        /// <param name="methodHash">The method's hash value.</param>
        /// <param name="methodParameterValues">Parameters to the script.</param>
        /// <param name="sampleListParameterValues">Sequence parameters to the script.</param>
        /// <param name="returnValueType">The return value option.</param>
        /// <param name="waitForChromatograph">
        /// <c>true</c> if sample execution has to wait for a certain chromatograph role to be in ready state before
        /// starting the run.
        /// </param>
        /// <param name="waitForCds">
        /// <c>true</c> if sample execution has to wait for a cds client to be in ready state before starting the run.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// The sample identifier, script source or return value type is <c>null</c>.
        /// </exception>
        public Sample(
            string sampleId, 
            string displayName, 
            IScriptSource scriptSource, 
            string methodName, 
            string methodHash, 
            System.Collections.Generic.IEnumerable<IScriptParameter> methodParameterValues, 
            System.Collections.Generic.IEnumerable<IScriptParameter> sampleListParameterValues,
            ScriptReturnValueType returnValueType, 
            bool waitForChromatograph, 
            bool waitForCds)
        {
            // An empty identifier is rejected as well as null, because DisplayName falls back to
            // SampleId and ToString embeds it.
            if (string.IsNullOrEmpty(sampleId))
            {
                throw new ArgumentNullException("sampleId");
            }

            if (scriptSource == null)
            {
                throw new ArgumentNullException("scriptSource");
            }

            // The return value type is kept on the script and cannot be replaced later, so it has
            // to be checked here.
            if (returnValueType == null)
            {
                throw new ArgumentNullException("returnValueType");
            }

            // Missing parameter lists become empty lists, so the script never holds null lists.
            // Both lists are copied below, so later changes to the caller's collections do not
            // reach the script.
            if (methodParameterValues == null)
            {
                methodParameterValues = new System.Collections.Generic.List<IScriptParameter>();
            }

            if (sampleListParameterValues == null)
            {
                sampleListParameterValues = new System.Collections.Generic.List<IScriptParameter>();
            }

            // Set basic stuff
            this.Created = DateTime.Now;
            // Created uses local time. The context and environment are built next, and the
            // environment takes the context's ErrorLogger, so both report into one error log.
            this.SampleId = sampleId;

            // Create context
            this.Context = new SampleContext(this)
                               {
                                   ErrorLogger = new ErrorLogger(),
                                   HasToWaitForChromatographBeforeStart = waitForChromatograph,
                                   HasToWaitForCdsBeforeStart = waitForCds
                               };

            // Create environment
            this.Context.Environment = new Telbezo.Palplus.SampleLibrary.Visitors.VisitorEnvironment(this.Context.ErrorLogger)
                                           {
                                               SampleId = sampleId
                                           };

            // Create script
            this.Script = new SampleScript
                              {
                                  Source = scriptSource,
                                  ReturnValueType = returnValueType,
                                  MethodParameters =
                                      new System.Collections.Generic.List<IScriptParameter>(
                                      methodParameterValues),
                                  SampleListParameters =
                                      new System.Collections.Generic.List<IScriptParameter>(
                                      sampleListParameterValues),
                                  MethodName = methodName,
                                  MethodHash = methodHash,
                              };

            // A null name leaves the field empty so the getter falls back to SampleId. The guard
            // is needed because the setter throws on null.
            if (displayName != null)
            {
                this.DisplayName = displayName;
            }

            // The sample has just been created
            this.status = new SampleCreated(this);
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            // Uses the invariant culture, so the result is the same on every machine, e.g.
            // "Sample.S17".
            return string.Format(CultureInfo.InvariantCulture, "Sample.{0}", this.SampleId);
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Only the first call has an effect; the disposed flag turns later calls into no-ops.
            this.Dispose(true);
        }

        /// <summary>
        /// Gets the unique identifier of this sample.
        /// </summary>
        /// <value>The sample identifier.</value>
        public string SampleId { get; private set; }

        /// <summary>
        /// Gets the <see cref="DateTime"/> at which this instance has been created.
        /// </summary>
        /// <value>The time of creation of this sample.</value>
        public DateTime Created { get; private set; }

        /// <summary>
        /// Gets or sets the name of this sample that is displayed in the GUI.
        /// </summary>
        /// <value>The name of this sample</value>
        /// <remarks>If the name is <c>null</c>, the Sample Id is used as Display Name.
        /// Note that the <see cref="SampleId"/> cannot be used for display as it may contain special characters.
        /// </remarks>
        public string DisplayName
        {
            get
            {
                // An empty name also falls back, so assigning "" makes the sample show its
                // SampleId again.
                if (string.IsNullOrEmpty(this.displayName))
                {
                    return this.SampleId;
                }

                return this.displayName;
            }

            set
            {
                // Null is refused; assign an empty string to go back to showing SampleId.
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                this.displayName = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Intrinsic Abort Behavior has to be suppressed.
        /// Do not use this feature from a script! 
        /// </summary>
        /// <value>
        /// <c>true</c> if the Intrinsic Abort Behavior has to be suppressed; otherwise, <c>false</c>.
        /// </value>
        public bool SuppressAnyCleanupAndReset { get; set; }

        /// <summary>
        /// Gets the state of execution
        /// </summary>
        /// <value>
        /// The state
        /// </value>
        public SampleState State
        {
            // Reads through Status, so it always reflects the status object most recently stored
            // by ChangeStatus.
            get { return this.Status.State; }
        }

        /// <summary>
        /// Gets the state of this sample
        /// </summary>
        /// <value>The state of this sample.</value>
        public SampleStatusBase Status
        {
            get
            {
                return this.status;
            }

            private set
            {
                // Nothing happens when the new status has the same state. The new object is then
                // not stored either, so replacing Running with another Running instance keeps the
                // old instance.
                if (this.status.State != value.State)
                {
                    var oldState = this.status.State;
                    this.status = value;

                    // The execution logger may not exist yet. The change is then still stored and
                    // the event still raised, but nothing is logged.
                    if (this.Context.ExecutionLogger != null)
                    {
                        this.Context.ExecutionLogger.Debug(string.Format("Sample State: {0}", this.status.State));
                    }

                    // On reaching a final state the log is finished in this order: final state,
                    // skipped flag (true only for Error), sequence-aborted flag, the closing event
                    // while the log is still open, then close. The closed file is kept in
                    // ExecutionLog.
                    if (this.status.State.IsFinal() && this.Context != null && this.Context.ExecutionLogger != null)
                    {
                        this.Context.ExecutionLogger.FinalState(this.status.State);
                        this.Context.ExecutionLogger.ReportSampleSkipped(this.status.State == SampleState.Error);
                        this.Context.ExecutionLogger.ReportSequenceAborted(this.Context.SequenceAborted);
                        this.FireExecutionLogClosing();
                        this.ExecutionLog = this.Context.ExecutionLogger.CloseLog();
                    }

                    // Raised last, so handlers already see the new State and, for a final state,
                    // the filled ExecutionLog.
                    this.FireSampleStateChanged(this, oldState, value.State);
                }
            }
        }

        /// <summary>
        /// Changes the status.
        /// </summary>
        /// <param name="newStatus">The new status.</param>
        public void ChangeStatus(SampleStatusBase newStatus)
        {
            // Public route to the private Status setter; a status with the same state as the
            // current one is ignored.
            this.Status = newStatus;
        }

        /// <summary>
        /// Ends the execution.
        /// </summary>
        public void EndExecution()
        {
            // Only the termination flag is set, not the state, so no state change or log closing
            // is triggered here.
            logger.Debug(string.Format("{0}: Sample.{1} terminated.", DateTime.Now, this.SampleId));

            // Set termination flag - do not use State otherwise State is recalculated!
            this.terminated = true;

            // Notify that the sample has finished executing
            this.FireSampleTerminated(this);
        }

        /// <summary>
        /// Gets a value indicating whether this instance is terminated.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is terminated; otherwise, <c>false</c>.
        /// </value>
        public bool IsTerminated
        {
            get
            {
                return this.terminated;
            }
        }

        /// <summary>
        /// Refuses the sample with a given reason.
        /// </summary>
        /// <remarks>Can be called by static methods from within static constructor.</remarks>
        /// <param name="reason">The refusal reason.</param>
        /// <exception cref="ArgumentException">The <paramref name="reason"/> is <c>null</c> or empty.</exception>
        public void Refuse(string reason)
        {
            // The reason is required because it becomes the script's InvalidReason and is written
            // to the execution log.
            if (string.IsNullOrEmpty(reason))
            {
                throw new ArgumentException("is null or empty", "reason");
            }

            // Set the reason to the Script so it may be obtained through IScriptResult
            this.Script.InvalidReason = reason;

            // The parsed script is disposed and the plain text dropped, so a refused sample keeps
            // no runnable script content.
            if (this.Script.ParsedScript != null)
            {
                this.Script.ParsedScript.Dispose();
            }

            if (this.Script.PlainTextScript != null)
            {
                this.Script.PlainTextScript = null;
            }

            // Entries are enabled before the error is written so the reason reaches the log even
            // if logging was switched off. This assumes an execution logger exists.
            this.Context.ExecutionLogger.EnableLogEntries();
            this.Context.ExecutionLogger.Error(reason);

            // Perform the task in case of error
            this.Context.GetErrorReactionStrategy().HandleRefusedSample(this);

            // The error reaction strategy may already have put the sample into a final state; in
            // that case the status is left alone.
            if (!this.State.IsFinal())
            {
                // Set the plain status, because we do not want to initiate the cleanup before 
                // the sample even started
                this.Status.ValidationTimeError();
            }
        }

        /// <summary>
        /// Gets the script of this sample.
        /// </summary>
        /// <value>The script.</value>
        public ISampleScript Script { get; private set; }

        /// <summary>
        /// Gets or sets the objects that are bound to this sample.
        /// </summary>
        public ISampleContext Context { get; set; }

        /// <summary>
        /// Gets or sets the execution batch that contains this <see cref="ISample"/>.
        /// </summary>
        public ISampleBatch Batch { get; set; }

        /// <summary>
        /// Gets a value indicating whether abort has been requested for this execution.
        /// </summary>
        /// <value><c>true</c> if abort has been requested; otherwise, <c>false</c>.</value>
        public bool IsAbortRequested
        {
            // The abort flag lives on the shared environment, which is where RequestAbort and
            // Abort both set it.
            get { return this.Context.Environment.AbortRequested; }
        }

        /// <summary>
        /// Requests abort of the sample. This is done by user request.
        /// </summary>
        public void RequestAbort()
        {
            // A user request only sets the flag to User; running machines are stopped only by
            // Abort.
            this.RequestAbort(true);
        }

        /// <summary>
        /// Same as RequestAbort, but the flag is marked Intrinsic, i.e. caused by an error rather
        /// than the user.
        /// </summary>
        internal void RequestAbortOnError()
        {
            this.RequestAbort(false);
        }

        /// <summary>
        /// Requests abort of the sample. This is done by user request.
        /// </summary>
        public void Abort()
        {
            // A user abort also stops machine activity and the running execution strategy.
            this.Abort(true);
        }

        /// <summary>
        /// An error-driven abort uses AbortActivityOnError instead of AbortActivity.
        /// </summary>
        internal void AbortOnError()
        {
            this.Abort(false);
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance was read from a cache.
        /// </summary>
        public bool IsCached { get; set; }

        /// <summary>
        /// The logic of the <see cref="Sample"/>.  This method is synchronous,
        /// the method returns not before the sample execution is finished.
        /// If the sample may be run in parallel with own execution, only
        /// the asynchronous method <see cref="ISample.BeginExecute(AsyncCallback)"/>
        /// should be used.
        /// </summary>
        /// <remarks>The <see cref="ISample"/> may call the Abort() method on an instance of this class in another thread
        /// to stop this sample execution.
        /// </remarks>
        public void Execute()
        {
            // A strategy left by BeginExecute is reused. Otherwise an overlappable environment
            // gets the asynchronous strategy even though this call blocks.
            if (this.executionStrategy == null)
            {
                if (this.Context.Environment.IsOverlappable)
                {
                    this.executionStrategy = new SampleExecutionStrategyAsynchronous();
                }
                else
                {
                    this.executionStrategy = new SampleExecutionStrategySynchronous();
                }
            }

            // Run blocks until the script is done. Afterwards the strategy is disposed and cleared
            // so the next run starts with a fresh one, and only then is SampleTerminated raised.
            this.executionStrategy.Run(this);
            this.executionStrategy.Dispose();
            this.executionStrategy = null;

            this.EndExecution();
        }

        /// <summary>
        /// The logic of the <see cref="Sample"/>.  This method run the script of this sample
        /// asynchronously and the method returns immediately after the execution
        /// is started.
        /// </summary>
        /// <param name="onActionBlockFinishedCallback">The on action block finished callback.</param>
        /// <remarks>The <see cref="ISample"/> may call the Abort() method on an instance of this class in another thread
        /// to stop this sample execution.
        /// </remarks>
        public void BeginExecute(AsyncCallback onActionBlockFinishedCallback)
        {
            // Always asynchronous. The strategy stays referenced after this call returns, so Abort
            // can still reach it while the script runs.
            if (this.executionStrategy == null)
            {
                this.executionStrategy = new SampleExecutionStrategyAsynchronous();
            }

            this.executionStrategy.RunAsync(this, onActionBlockFinishedCallback);
        }

        /// <summary>
        /// The <see cref="FileInfo"/> object that references the <see cref="ISample"/>'s
        /// execution log.  The property is <c>null</c> until the <see cref="ISample"/> finishes
        /// its execution.  The log file must remain untouched until the last <see cref="ISampleBatch"/>
        /// in the <see cref="ISequence"/> is finished.
        /// </summary>
        public FileInfo ExecutionLog { get; set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="Sample"/> has a trigger.
        /// </summary>
        /// <returns><c>True</c> if this sample obtains a trigger, <c>false</c> otherwise.</returns>
        public bool HasTrigger()
        {
            // There is a trigger, if this sample validates and is initialized with a role name
            if (string.IsNullOrEmpty(this.Context.ClientRoleName) && this.Context.HasToWaitForChromatographBeforeStart)
            {
                // Waiting for a chromatograph without a role name means no trigger at all, even
                // when a CDS wait is also requested.
                return false;
            }

            // Neither wait requested means no trigger. Example: chromatograph wait with a role
            // name, or CDS wait alone, both give a trigger.
            if (this.Context.HasToWaitForChromatographBeforeStart == false && this.Context.HasToWaitForCdsBeforeStart == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns a value indicating whether the <see cref="Sample"/> has been triggered.
        /// </summary>
        /// <returns><c>True</c> if this sample been triggered, <c>false</c> otherwise.</returns>
        /// <remarks>Triggering a sample is hard to describe. In the early stages of VIALS this remembered creating an environment
        /// for the whole sequence of <see cref="Sample"/>s before actually running them one after the other. The reason was, that the high-level
        /// command translation required access to all defined method names, peak identities, relative retention times and such stuff,
        /// in order being able to find all resources such as injectors, pumps, detectors and such stuff.
        /// <para>
        /// This way of operation has been dropped but all over the core libraries there may be found references or input parameters regarding the
        /// sample trigger. In fact, there is no such creation of an environment anymore before starting the sequence.
        /// </para>
        /// </remarks>
        public bool IsTriggered()
        {
            // If this sample does not support the IWaitChromatograph interface, we do not have to wait
            if (!this.HasTrigger())
            {
                // Without a trigger the sample counts as ready right away.
                logger.Info(
                    "IsTriggered(Client ID {0}, Sample ID {1}): Has no trigger,  returns true",
                    this.Context.ClientId,
                    this.SampleId);
                return true;
            }

            // Is the Chromatograph ready?
            bool isChromatographReady = true;
            if (this.Context.HasToWaitForChromatographBeforeStart)
            {
                try
                {
                    // The chromatograph is looked up by role name on every call, so each poll sees
                    // its current readiness.
                    bool tmpChromatographReady =
                        this.Context.SchedulerController.ResourceAccess.GetChromatograph(this.Context.ClientRoleName).IsReady;
                    isChromatographReady &= tmpChromatographReady;

                    logger.Info(
                        "IsTriggered(Client ID {0}, Sample ID {1}): IsCSReady() returns {2}",
                        this.Context.ClientId,
                        this.SampleId,
                        tmpChromatographReady);
                }
                catch (Telbezo.Palplus.Base.Exceptions.PalResourceNotAvailableException)
                {
                    // An unknown role name refuses the sample, which also moves it to an error
                    // state, and reports not ready.
                    this.Refuse(
                        string.Format(
                        CultureInfo.InvariantCulture,
                        "No Chromatograph object named '{0}' found. Maybe you've set the wrong role name.",
                        this.Context.ClientRoleName));

                    return false;
                }
                catch (Telbezo.Palplus.Base.Exceptions.PalInvalidResourceException e)
                {
                    //// If the Chromatograph says 'Invalid' we cannot do anything, so we start anyway and the Chromatograph will fail
                    logger.Info(
                        "IsTriggered(Client ID {0}, Sample ID {1}): Exception in IsCSReady() returns true",
                        this.Context.ClientId,
                        this.SampleId);
                    logger.Info(
                        "IsTriggered(Client ID {0}, Sample ID {1}): Exception: {2}",
                        this.Context.ClientId,
                        this.SampleId,
                        e.Message);
                    // An invalid chromatograph counts as ready, and the CDS check is skipped
                    // entirely.
                    return true;
                }
            }

            // Is the CDS ready?
            if (this.Context.HasToWaitForCdsBeforeStart)
            {
                bool isCdsReady = true;
                // The data system is looked up by client id, not by role name.
                Telbezo.Palplus.SampleLibrary.Resources.DataSystem tmpCdsClient = this.Context.SchedulerController.ResourceAccess.GetDataSystem(this.Context.ClientId);
                // No data system for this client counts as ready.
                if (tmpCdsClient == null)
                {
                    logger.Info(string.Format(CultureInfo.InvariantCulture, "No CDS associated with client-id '{0}' found!", this.Context.ClientId));
                    isChromatographReady &= isCdsReady;
                }
                else
                {
                    isCdsReady = tmpCdsClient.IsReady;
                    isChromatographReady &= isCdsReady;
                }

                // Repeating the AND leaves the result unchanged.
                isChromatographReady &= isCdsReady;

                logger.Info(
                    "IsTriggered(Client ID {0}, Sample ID {1}): IsCdsReady() returns {2}",
                    this.Context.ClientId,
                    this.SampleId,
                    isCdsReady);
            }

            logger.Info(
                "IsTriggered(Client ID {0}, Sample ID {1}): returns {2}",
                this.Context.ClientId,
                this.SampleId,
                isChromatographReady);
            // True only if every required device is ready, e.g. chromatograph ready but CDS busy
            // gives false.
            return isChromatographReady;
        }

        private void Abort(bool userAbort)
        {
            // Batch and Environment are read here before any check, so both must be set before
            // Abort is called.
            logger.Debug(
                string.Format(
                "{0}.Abort(): Batch.CleaningUp={1}, Context.Environment.AbortRequested={2}",
                this.SampleId,
                this.Batch.CleaningUp,
                this.Context.Environment.AbortRequest));

            // Only issue an abort to the underlying machines if this sample has not been aborted by not done yet
            if (this.Context.Environment != null && !this.Context.Environment.AbortRequested)
            {
                // Regardless of whether the state has changed or not, set the abort flag
                // in order to prevent the state change to Aborting by setting this flag first
                this.Context.Environment.AbortRequest = userAbort ? Telbezo.Palplus.SampleLibrary.Visitors.AbortRequest.User : Telbezo.Palplus.SampleLibrary.Visitors.AbortRequest.Intrinsic;

                // If the batch is about to be cleaned up and the sample to be aborted is the last one
                // do not abort it
                if (!this.Batch.CleaningUp || this.Batch.IsEmptyBatch)
                {
                    // Machines are stopped only when the batch is not cleaning up, or when the
                    // batch is empty. Both calls use the scheduler client id.
                    if (userAbort)
                    {
                        this.Context.MachineLayerAccess.AbortActivity(MachineAccessHelper.SchedulerClientId);
                    }
                    else
                    {
                        this.Context.MachineLayerAccess.AbortActivityOnError(MachineAccessHelper.SchedulerClientId);
                    }
                }

                // Abort the execution strategy as well
                // If the error strategy has requested the abort of the execution, the execution strategy
                // must not check this.
                if (this.executionStrategy != null)
                {
                    // The strategy is only non-null while a run is in progress; between runs only
                    // the flag is set.
                    this.executionStrategy.Abort();
                }
            }
        }

        /// <summary>
        /// Nothing is stopped here; the flag is picked up later by the running execution.
        /// </summary>
        private void RequestAbort(bool userAbort)
        {
            // Only set the abort flag, it will be evaluated inside Sample.Execute() and the PreOpcodeProcessAction
            this.Context.Environment.AbortRequest = userAbort ? Telbezo.Palplus.SampleLibrary.Visitors.AbortRequest.User : Telbezo.Palplus.SampleLibrary.Visitors.AbortRequest.Intrinsic;
        }

        private void FireSampleStateChanged(ISample sample, SampleState oldState, SampleState newState)
        {
            if (this.SampleStateChanged != null)
            {
                // The timestamp is local time taken when the event is raised, not when the status
                // object was created.
                DateTime timestamp = DateTime.Now;
                this.SampleStateChanged(sample, oldState, newState, timestamp);
            }
        }

        private void FireSampleTerminated(ISample sample)
        {
            if (this.SampleTerminated != null)
            {
                this.SampleTerminated(sample);
            }
        }

        private void FireExecutionLogClosing()
        {
            if (this.ExecutionLogClosing != null)
            {
                this.ExecutionLogClosing(this);
            }
        }

        /// <summary>
        /// The environment is read from the context after the context has been disposed, so the
        /// context has to keep that reference through its own Dispose.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    // Free managed resources that are required again if this instance is restarted
                    if (this.Script != null)
                    {
                        this.Script.Dispose();
                    }

                    if (this.Context != null)
                    {
                        this.Context.Dispose();

                        if (this.Context.Environment != null)
                        {
                            this.Context.Environment.Dispose();
                        }
                    }

                    logger.Debug("Sample.{0} unused data disposed.", this.SampleId);
                }

                // Free native resources, if there are any.
                this.disposed = true;
            }
        }
    }
}
