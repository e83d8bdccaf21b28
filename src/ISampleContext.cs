/*
 * Gathers what a running sample reaches beyond its script: its sample and client, loggers, machine
 * access, scheduler, script cache, start and end times and the flags for waiting, fake injection
 * and sequence abort. The error reaction mode it returns is the one error reaction code uses to
 * decide a failure's outcome.
 */
using System;
using Telbezo.Palplus.SampleLibrary.Api;
using Telbezo.Palplus.SampleLibrary.Implementation;
using Telbezo.Palplus.SampleLibrary.Implementation.ErrorReactionStrategies;
using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary
{
    /// <summary>Everything a sample needs around its script: machine, loggers, scheduler, flags.</summary>
    public interface ISampleContext : IContext, ISampleMetaData, IDisposable
    {
        ISample Sample { get; }
        string ClientId { get; }
        string ClientRoleName { get; }
        /// <summary>
        /// Hides the IContext Environment with the visitor environment type, which
        /// ErrorReactionMode writes the occurred exception into before throwing it on.
        /// </summary>
        new VisitorEnvironment Environment { get; set; }
        ErrorLogger ErrorLogger { get; }
        ILogger ExecutionLogger { get; }
        IMachineLayerAccess MachineLayerAccess { get; }
        ISchedulerController SchedulerController { get; }
        IScriptCache ScriptCache { get; }
        DateTime ExecutionStartTime { get; }
        DateTime ExecutionEndTime { get; }
        bool FakeInjectionPerformed { get; set; }
        bool IsMarkedForFakeInjection { get; }
        bool HasToWaitForChromatographBeforeStart { get; }
        bool HasToWaitForCdsBeforeStart { get; }
        /// <summary>
        /// Has no setter here; AbortSequenceMode sets it through the concrete SampleContext on a
        /// refused sample or a failed activity.
        /// </summary>
        bool SequenceAborted { get; }
        ErrorReactionMode GetErrorReactionStrategy();
    }
}
