using System;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.Base.Exceptions;
using Telbezo.Palplus.SampleLibrary.Execution;
using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    /// <summary>
    /// Runs a parsed sample on the calling thread: binds its environment to the machine and the
    /// client's data system, takes it to Running, runs the script and ends in Done, Error or Aborted.
    /// </summary>
    internal class SampleExecutionStrategySynchronous : SampleExecutionStrategy
    {
        public override void Run(ISample sample)
        {
            var context = (SampleContext)sample.Context;
            var environment = context.Environment;
            var script = (SampleScript)((Sample)sample).Script;

            environment.MachineAccess = context.MachineLayerAccess;
            environment.ExecutionLogger = context.ExecutionLogger;
            environment.ClientId = context.ClientId;
            environment.ClientDataSystem = context.SchedulerController.ResourceAccess.GetDataSystem(context.ClientId);
            environment.ErrorReactionStrategy = context.GetErrorReactionStrategy();
            context.ExecutionStartTime = DateTime.Now;
            ScriptParameterBinder.Bind(script, context);

            using (environment.ActivitySession = context.MachineLayerAccess.BeginActivitySession(context.ClientId, RobotResources.Robot, "Sample." + sample.SampleId))
            using (var activityScheduler = new ActivityScheduler(context.MachineLayerAccess as ISignalEventPublisher, environment.ActivitySession, context.ExecutionLogger))
            {
                environment.ActivityScheduler = activityScheduler;
                sample.Status.Execute();
                try
                {
                    script.ParsedScript.SyntaxTree.Root.Visit(new ExecutorVisitor(environment, context), null);
                    activityScheduler.WaitForPendingCalls(environment);
                    ThrowFakeInjectedError(context);
                    context.ExecutionEndTime = DateTime.Now;
                    sample.Status.EndExecution();
                }
                catch (PalAbortActivityException exception)
                {
                    logger.Info("Sample {0} aborted: {1}", sample.SampleId, exception.Message);
                    context.ExecutionEndTime = DateTime.Now;
                    sample.Status.Abort();
                }
                catch (PalException exception)
                {
                    logger.Info("Sample {0} failed: {1}", sample.SampleId, exception.Message);
                    context.ExecutionLogger.Error("Sample execution failed", exception);
                    context.ExecutionEndTime = DateTime.Now;
                    sample.Status.ExecutionTimeError();
                }
            }
        }

        /// <summary>
        /// A run whose failed activity was marked for a fake injection and that made no further
        /// call gets the fake injection at its end, and then fails with the error.
        /// </summary>
        private static void ThrowFakeInjectedError(SampleContext context)
        {
            var exception = context.Environment.OccurredException as PalException;
            if (exception == null || !context.IsMarkedForFakeInjection || context.FakeInjectionPerformed)
            {
                return;
            }

            context.GetErrorReactionStrategy().FakeInjectionController.DoFakeInjectionAtAppropriateTime(context);
            throw exception;
        }

        public override void RunAsync(ISample sample, AsyncCallback onActionBlockFinishedCallback)
        {
            throw new NotSupportedException("The synchronous strategy runs with Run only.");
        }

        public override void Abort()
        {
            // The run sees the abort request at its next activity.
        }
    }
}
