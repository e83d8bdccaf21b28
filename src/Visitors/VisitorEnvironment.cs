using System;
using System.Collections.Generic;
using System.Threading;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.Base.Units;
using Telbezo.Palplus.PalPlusApi;
using Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree;
using Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree.Helper;
using Telbezo.Palplus.SampleLibrary.Implementation;
using Telbezo.Palplus.SampleLibrary.Implementation.ErrorReactionStrategies;
using Telbezo.Palplus.SampleLibrary.Resources;
using Telbezo.Palplus.SampleLibrary.TimingInformation;

namespace Telbezo.Palplus.SampleLibrary.Visitors
{
    /// <summary>
    /// What the visitors share while they validate, time and run one script: the error and
    /// execution logs, the machine and its activity session, the abort request, the exception
    /// and critical-section state, the job, the overlap hand-off, and the values the script set.
    /// </summary>
    public class VisitorEnvironment : IAsyncCallContext, IDisposable
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private readonly List<MachineObjectReference> toolsUsed = new List<MachineObjectReference>();
        private readonly AutoResetEvent activityConfirmation = new AutoResetEvent(false);

        public VisitorEnvironment(ErrorLogger errorLogger)
        {
            ErrorLogger = errorLogger;
            SchedulerDeclarations = new SchedulerDeclarations();
            AbortRequest = AbortRequest.None;
        }

        public ErrorLogger ErrorLogger { get; private set; }
        public ILogger ExecutionLogger { get; set; }
        public string SampleId { get; set; }
        public string ClientId { get; set; }
        public IMachineLayerAccess MachineAccess { get; set; }
        public IActivitySession ActivitySession { get; set; }
        public DataSystem ClientDataSystem { get; set; }
        public Job Job { get; set; }
        public bool IsOverlappable { get; set; }
        public OverlappingResources OverlappingResources { get; set; }
        public SchedulerDeclarations SchedulerDeclarations { get; private set; }
        public ErrorReactionMode ErrorReactionStrategy { get; set; }
        public IActivityScheduler ActivityScheduler { get; set; }
        public object Visitor { get; set; }

        public AbortRequest AbortRequest { get; set; }
        public bool AbortRequested { get { return AbortRequest != AbortRequest.None; } }
        public bool CriticalSection { get; set; }
        public bool ExceptionHandling { get; set; }
        public bool ExceptionRaisedFromScript { get; set; }
        public Exception OccurredException { get; set; }

        public IActivityData CurrentActivity { get; set; }
        public ISourceBounds CurrentActivityBounds { get; set; }
        public object ScriptReturnValue { get; set; }

        /// <summary>Called when an action block (WaitOverlap, SetBusy) hands control back.</summary>
        public AsyncCallback ActionBlockFinishedCallback { get; set; }
        /// <summary>Set by the run when it reaches a WaitOverlap or SetBusy.</summary>
        public EventWaitHandle WaitUntilWaitOverlap { get; set; }
        /// <summary>Set by the scheduler to let the run go on after a WaitOverlap or SetBusy.</summary>
        public WaitHandle WaitInWaitOverlap { get; set; }

        /// <summary>When set, each activity waits for ConfirmActivity before it starts.</summary>
        public bool StepwiseExecution { get; set; }

        IMachineLayerAccess IAsyncCallContext.MachineAccess { get { return MachineAccess; } }

        public void AddToolUsed(MachineObjectReference tool)
        {
            if (!toolsUsed.Contains(tool))
            {
                toolsUsed.Add(tool);
            }
        }

        public void SetValue<T>(string name, T value)
        {
            values[name] = value;
        }

        public void SetQuantity(string name, Quantity value)
        {
            values[name] = value;
        }

        public void WaitActivityConfirmation()
        {
            activityConfirmation.WaitOne();
        }

        public void ConfirmActivity()
        {
            activityConfirmation.Set();
        }

        public void Dispose()
        {
            values.Clear();
            activityConfirmation.Dispose();
        }
    }
}
