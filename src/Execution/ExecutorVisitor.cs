/*
 * Runs a checked script tree against a machine, statement by statement. Each activity call is
 * logged, sent to the machine access layer, and its output parameter is turned back into a script
 * value. PAL errors go to the error reaction strategy, but abort exceptions pass through. Built-in
 * calls are handled here: Allocate and Release of overlapping resources; WaitOverlap and SetBusy,
 * which hand control to another thread through two wait handles and then check for an abort;
 * SetStatus, which resolves localized messages; Invoke, which queues a deferred activity or status
 * message on the scheduler; and CompareStr. Shared run state lives in the environment, while the
 * visitor keeps only the sample metadata and a count of WaitOverlap calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Resources;
using NLog;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.Base.Exceptions;
using Telbezo.Palplus.Base.Mathematics;
using Telbezo.Palplus.Base.ParameterFramework;
using Telbezo.Palplus.Base.Units;
using Telbezo.Palplus.PalPlusApi;
using Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree;
using Telbezo.Palplus.SampleLibrary.ContextAnalysis;
using Telbezo.Palplus.SampleLibrary.Implementation;
using Telbezo.Palplus.SampleLibrary.TimingInformation;
using Telbezo.Palplus.SampleLibrary.Visitors;
using Telbezo.Palplus.Resources;
using Type = Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree.Type;

namespace Telbezo.Palplus.SampleLibrary.Execution
{
    /// <summary>
    /// This is the main visitor that makes the execution of a
    /// syntax tree possible.
    /// </summary>
    internal sealed class ExecutorVisitor : ScriptRunner
    {
        /// <summary>
        /// Class-wide diagnostic logger. It is separate from Environment.ExecutionLogger, which
        /// holds the execution log the user sees.
        /// </summary>
        private static readonly Logger logger = LogManager.GetLogger(typeof(ExecutorVisitor).FullName);

        /// <summary>
        /// Searched by DoVisitSchedulerDirectiveExpression for the instruction that belongs to a
        /// directive expression. It is assigned only in the constructor.
        /// </summary>
        private ISampleMetaData sampleMetadata;

        /// <summary>
        /// Counts the WaitOverlap calls made through this instance; the n-th call reads the n-th
        /// WaitOverlapActionBlock of the job. This class only ever increments it, so the count runs
        /// for the whole life of the visitor.
        /// </summary>
        private int waitOverlapCalls;

        /// <summary>
        /// Creates a visitor, using the given environment.
        /// </summary>
        /// <param name="environment">Environment object containing relevant things for this visitor</param>
        public ExecutorVisitor(VisitorEnvironment environment, ISampleMetaData metadata)
            : base(environment)
        {
            this.sampleMetadata = metadata;
        }

        /// <summary>
        /// Runs one activity call in a fixed order: report the start (which can block in stepwise
        /// mode), execute, report the end, then convert the result. If the error strategy returned
        /// null in place of a result, the call yields null.
        /// </summary>
        protected override object DoExecuteActivity(IActivityData activityData)
        {
            ReportActivityStart(activityData);
            IActivityResultData returnData = ExecuteActivity(activityData);
            ReportActivityEnd(activityData, returnData);
            return EvaluateReturnValue(returnData);
        }

        /// <summary>
        /// Converts the machine result into the value the script sees. It returns null when there
        /// is no result or the activity declares no output.
        /// </summary>
        private static object EvaluateReturnValue(IActivityResultData returnData)
        {
            if (returnData == null || returnData.ActivityDescription.HasOutput == false)
            {
                return null;
            }
            // Only the first Output-direction parameter is used. First throws if HasOutput is true
            // but no parameter has that direction.
            IParameter returnParameter = returnData.Parameters.First(p => p.ParameterDescription.Direction == ParameterDirection.Output);
            // A double that carries a unit is read through GetQuantity, so the unit stays with the
            // number. Everything else, including a double without a unit, is returned through
            // GetValue as stored.
            if (returnParameter.ParameterDescription.HasUnit && returnParameter.ParameterDescription.ValueType == typeof(double))
            {
                return returnData.GetQuantity(returnParameter.Name);
            }
            return returnData.GetValue(returnParameter.Name);
        }

        private void ReportActivityEnd(IActivityData activityData, IActivityResultData returnData)
        {
            // Nothing is logged for a call whose error handling produced no result.
            if (returnData != null)
            {
                // The result object's own ToString supplies the text after "return value =".
                string returnValueInfo = string.Format(CultureInfo.InvariantCulture, ", return value = {0}", returnData);
                string statusMessage = string.Format(CultureInfo.InvariantCulture, "Activity finished: '{0}'{1}", activityData.ActivityName, returnValueInfo);
                Environment.ExecutionLogger.Debug(statusMessage);
            }
        }

        private IActivityResultData ExecuteActivity(IActivityData activityData)
        {
            try
            {
                // Executes the activity synchronously in the environment's current activity
                // session.
                return Environment.MachineAccess.ExecuteActivity(Environment.ActivitySession, activityData);
            }
            catch (PalAbortActivityException)
            {
                // Abort requests are rethrown unchanged, so they end execution instead of reaching
                // the error reaction strategy in the clause below.
                throw;
            }
            catch (PalException e)
            {
                // Any other PAL error is reported and replaced by whatever result the strategy
                // returns. If that result is null, the script call yields null.
                return DoPalExceptionErrorHandling(e, activityData);
            }
        }

        private IActivityResultData DoPalExceptionErrorHandling(PalException e, IActivityData activityData)
        {
            // Logging happens before the strategy runs, so the error is recorded even if the
            // strategy itself throws.
            ReportError(e);
            return Environment.ErrorReactionStrategy.HandlePalExceptionAtEndOfActivity(activityData, e);
        }

        private void ReportError(PalException palException)
        {
            // Runtime errors carrying a reason code are written to the execution log as a
            // localized entry, built from the exception's key and arguments. Every other PAL
            // exception goes only to the diagnostic logger, together with the exception.
            var activityRuntimeException = palException as PalActivityRuntimeError;
            if (activityRuntimeException != null)
            {
                Environment.ExecutionLogger.Error((int)activityRuntimeException.Reason, activityRuntimeException.LocalizationKey, activityRuntimeException.LocalizationArguments);
                // With an empty key the localized entry has no text, so the raw exception message
                // is also written to the diagnostic log.
                if (activityRuntimeException.LocalizationKey == string.Empty)
                {
                    logger.Error("Localization Key of PalActivityFailedException is empty. Message: {0}", activityRuntimeException.Message);
                }
            }
            else
            {
                logger.ErrorException("Error while executing sample:", palException);
            }
        }

        private void ReportActivityStart(IActivityData activityData)
        {
            // In stepwise mode the thread blocks until the environment confirms the activity,
            // before the start is logged and before anything is sent to the machine.
            if (Environment.StepwiseExecution)
            {
                Environment.WaitActivityConfirmation();
                Environment.ExecutionLogger.Debug(string.Format(CultureInfo.InvariantCulture, "Start stepwise: '{0}'", activityData));
            }
            else
            {
                Environment.ExecutionLogger.Debug(string.Format(CultureInfo.InvariantCulture, "Activity called: '{0}'", activityData));
            }
        }

        /// <summary>
        /// Creates a machine-side vial for one element of an array expression and stores its
        /// reference as the expression's value. Errors from the machine and an out-of-range index
        /// are both wrapped in PalOperationFailedException. In the PAL case the message holds the
        /// array text and the index, for example "Expression: A[3]".
        /// </summary>
        protected override void DoRegisterVolatileObject(ArrayElementExpression expression, int currentIndex, MachineObjectReference arrayMachineObjectReference)
        {
            MachineObjectReference vialMachineObjectReference;
            try
            {
                vialMachineObjectReference = Environment.ActivitySession.CreateVial(arrayMachineObjectReference, currentIndex);
                Environment.ExecutionLogger.Info(string.Format(CultureInfo.InvariantCulture, "Creating volatile object '{0}' on '{1}', index '{2}'",
                                                    vialMachineObjectReference.ObjectName, arrayMachineObjectReference.ObjectName, currentIndex));
            }
            catch (PalException e)
            {
                throw new PalOperationFailedException(string.Format(CultureInfo.InvariantCulture, "Expression: {0}[{1}]", expression.Array.String, currentIndex), e);
            }
            catch (ArgumentOutOfRangeException ex)
            {
                throw new PalOperationFailedException(ex.Message, ex);
            }

            // This runs only after the vial was created, so a failure leaves the expression's
            // previous value in place.
            expression.Value = vialMachineObjectReference;
        }

        protected override SchedulingInstruction DoVisitSchedulerDirectiveExpression(SchedulerDirectiveLiteralExpression expression)
        {
            string literal = expression.Literal[0].String;
            SchedulerDirectiveInstruction instruction = null;
            // Linear scan of the metadata instructions; the first SchedulerDirectiveInstruction
            // whose Expression equals this expression under == is used.
            foreach (ISchedulingInstruction item in sampleMetadata.Instructions)
            {
                if ((item is SchedulerDirectiveInstruction) &&
                    ((SchedulerDirectiveInstruction)item).Expression == expression)
                {
                    instruction = item as SchedulerDirectiveInstruction;
                    break;
                }
            }
            // The expression value becomes true when the instruction is not dispensable and false
            // when it is. Without a match the value is left unchanged, and the method returns null
            // either way.
            if (instruction != null)
            {
                expression.Value = !(instruction.IsDispensable);
            }

            return null;
        }

        protected override void DoExecuteAllocate(Call call)
        {
            // Allocation needs a job with at least one action block of any kind. Without one the
            // call fails before the resource argument is read.
            if (Environment.Job == null || !Environment.Job.ActionBlocks.Any())
            {
                throw new PalOperationFailedException("Sample has no Timing Information assigned");
            }

            // Reads the "resource" argument as a machine object, passing "IOverlappingTarget" as
            // the expected kind.
            IMachineObjectData resource = GetMachineObjectFromArgument(call, "resource", "IOverlappingTarget");

            int position;
            // Reserves a position on the resource for this sample. On success the position becomes
            // the call's return value. On failure the attempt is logged and the script is stopped
            // with PalOperationFailedException.
            if (Environment.OverlappingResources.TryAllocate(resource.ObjectId, Environment.SampleId, out position))
            {
                call.ReturnValue = position;
                Environment.ExecutionLogger.Info(string.Format("Allocate(resource='{0}') returns Position={1}", resource, position));
            }
            else
            {
                Environment.ExecutionLogger.Info(string.Format("Allocate(resource='{0}') failed.", resource));
                throw new PalOperationFailedException(string.Format("Allocate(resource='{0}') failed.", resource));
            }
        }

        protected override void DoExecuteWaitOverlap(Call call)
        {
            // Like Allocate, this requires a job with at least one action block before anything
            // else happens.
            if (Environment.Job == null || !Environment.Job.ActionBlocks.Any())
            {
                throw new PalOperationFailedException("Sample has no timing information assigned");
            }

            // The counter is incremented before the lookup, so the first call reads index 0.
            waitOverlapCalls++;

            DateTime executionStart = DateTime.Now;
            Environment.ActivitySession.EmitActivityEvent(new ActivityEventData("WaitOverlap", executionStart));
            // Uses local time (DateTime.Now), the same instant that was sent with the activity
            // event.
            logger.Debug(executionStart.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + ": WaitOverlap");

            Nullable<int> nominalWaitTime = null;
            var actionBlocks = Environment.Job.ActionBlocks.OfType<WaitOverlapActionBlock>().ToArray();
            // Example: with two WaitOverlapActionBlocks, the first and second calls read blocks 0
            // and 1. A third call finds none, keeps nominalWaitTime null and logs the time as 0.
            // The nominal time is only used for logging here.
            if (actionBlocks.Count() >= waitOverlapCalls)
            {
                nominalWaitTime = actionBlocks[waitOverlapCalls - 1].NominalWaitTime;
            }
            else
            {
                logger.Info("DoublePro-like script with more than one wait-overlap call.");
            }

            Environment.ExecutionLogger.Info(string.Format(CultureInfo.InvariantCulture, "Call WaitOverlap(time = {0})", nominalWaitTime ?? 0));

            // Both handles must exist before control is handed over. This check comes after the
            // log entry but before the callback runs.
            if (Environment.WaitUntilWaitOverlap == null || Environment.WaitInWaitOverlap == null)
            {
                throw new InvalidOperationException("required events for WaitOverlap are null");
            }

            if (Environment.ActionBlockFinishedCallback != null)
            {
                // The callback is invoked with null to report that the current action block has
                // finished.
                Environment.ActionBlockFinishedCallback(null);
            }

            // Set tells the other side that this thread has reached the wait point, and WaitOne
            // then blocks until that side releases it. If the order were reversed, the thread
            // would block without ever signalling.
            Environment.WaitUntilWaitOverlap.Set();
            Environment.WaitInWaitOverlap.WaitOne();

            // After resuming, a pending abort is honoured unless a critical section is active. The
            // request is cleared before throwing so it is raised only once. Intrinsic maps to the
            // intrinsic exception; any other requested value maps to a user abort.
            if (Environment.AbortRequested && !Environment.CriticalSection)
            {
                Exception ex = Environment.AbortRequest == AbortRequest.Intrinsic ? new PalIntrinsicAbortActivityException() : new PalUserAbortActivityException();
                Environment.AbortRequest = AbortRequest.None;
                throw ex;
            }
        }

        protected override void DoExecuteRelease(Call call)
        {
            // All arguments are evaluated first, so their Value properties are filled before
            // position and resource are read.
            foreach (var item in call.Arguments.List)
            {
                item.ArgumentExpression.Visit(this, null);
            }

            int position = call.GetArgument("position").GetIntValue();
            IMachineObjectData resource = GetMachineObjectFromArgument(call, "resource", "IOverlappingTarget");
            Environment.ExecutionLogger.Info(string.Format(CultureInfo.InvariantCulture, "Call Release(resource={0}, position={1})", resource.Name, position));

            // Returns the position to the resource. Unlike Allocate, no job or action-block check
            // is made here.
            Environment.OverlappingResources.Release(resource.ObjectId, position);
        }

        protected override object DoVisitSetStatus(Call call, object statement)
        {
            string keyArgumentValue = string.Empty;
            List<object> args = new List<object>();

            bool isDynamicDisplay = false;
            int dynamicDisplayDurationInMs = 0;

            foreach (Argument item in call.Arguments.List)
            {
                // Arguments must be evaluated before their values are read below.
                item.ArgumentExpression.Visit(this, null);
            }

            // The first named "key" argument is required; First throws when it is missing. Its
            // value is cast directly to string.
            keyArgumentValue = (string)call.Arguments.List.First(p => p.IsNamedArgument() && p.ParameterName.String == "key").ArgumentExpression.Value;

            // Unnamed arguments become format arguments in their original order. Machine objects
            // are replaced by their object names, and other values are passed as they are.
            for (int i = 0; i < call.Arguments.List.Count; i++)
            {
                if (!call.Arguments.List[i].IsNamedArgument())
                {
                    var argVal = call.Arguments.List[i].ArgumentExpression.Value as MachineObjectReference;
                    if (argVal != null)
                    {
                        args.Add(argVal.ObjectName);
                    }
                    else
                    {
                        args.Add(call.Arguments.List[i].ArgumentExpression.Value);
                    }
                }
            }

            bool isResolved = GetResourceString(keyArgumentValue, out string resourceStr, args.ToArray());
            // The optional named "duration" must hold a Quantity. Its SI value (seconds) is scaled
            // to milliseconds and truncated, so 2.5 s gives 2500 ms and 0.0019 s gives 1 ms.
            Argument durationArg = call.Arguments.List.FirstOrDefault(p => p.IsNamedArgument() && p.ParameterName.String == "duration");

            if (durationArg != null)
            {
                Quantity dynamicDisplayDuration = (Quantity)durationArg.ArgumentExpression.Value;
                dynamicDisplayDurationInMs = (int)(dynamicDisplayDuration.ValueSI * 1000);
                isDynamicDisplay = true;
            }

            // ClientId is parsed as a Guid for the message. The key, the resolved text and the
            // arguments travel together, and the timed form is used only when a duration was
            // given.
            StatusMessage message = isDynamicDisplay ? new StatusMessage(new Guid(Environment.ClientId), keyArgumentValue, resourceStr, args.ToArray(), dynamicDisplayDurationInMs) :
                    new StatusMessage(new Guid(Environment.ClientId), keyArgumentValue, resourceStr, args.ToArray());
            Environment.MachineAccess.EmitStatusMessage(message);

            // Resolved text is logged as a status entry and fallback text as a warning. An empty
            // string is not logged at all.
            if (resourceStr.Length > 0)
            {
                if (isResolved)
                {
                    Environment.ExecutionLogger.Status(resourceStr);
                }
                else
                {
                    Environment.ExecutionLogger.Warn(resourceStr);
                }
            }

            return null;
        }

        /// <summary>
        /// Looks up resourceKey in the current UI culture and formats it with the arguments. It
        /// returns true only when the key is found and formatting succeeds. Otherwise
        /// resourceString holds the key plus a marker: a missing key "X" gives "X (Key not found
        /// error)" and false.
        /// </summary>
        private bool GetResourceString(string resourceKey, out string resourceString, params object[] resourceArgs)
        {
            bool result = true;
            resourceString = string.Empty;

            try
            {
                string format = Messages.ResourceManager.GetString(resourceKey, AppEnvironment.CurrentUICulture);

                if (format != null)
                {
                    try
                    {
                        // A FormatException arises, for example, when the text contains "{1}" but
                        // only one argument was supplied. The key is then reported with the
                        // format-error marker.
                        resourceString = string.Format(CultureInfo.InvariantCulture, format, resourceArgs);
                    }
                    catch (FormatException)
                    {
                        resourceString = string.Format(CultureInfo.InvariantCulture, "{0} (Format error in message)", resourceKey);
                        result = false;
                    }
                }
                else
                {
                    resourceString = string.Format(CultureInfo.InvariantCulture, "{0} (Key not found error)", resourceKey);
                    result = false; ;
                }
            }
            catch (MissingManifestResourceException)
            {
                // A missing resource set is reported with the same format-error marker as a bad
                // format string.
                resourceString = string.Format(CultureInfo.InvariantCulture, "{0} (Format error in message)", resourceKey);
                result = false;
            }

            return result;
        }

        protected override void DoErrorHandlingWhenLeftValueOfAssignmentIsNull(string errorMessage)
        {
            // Both paths throw: a null or empty message gives ArgumentNullException, anything else
            // gives PalOperationFailedException carrying the message.
            if (string.IsNullOrEmpty(errorMessage))
            {
                throw new ArgumentNullException("errorMessage");
            }
            throw new PalOperationFailedException(errorMessage);
        }

        protected override void DoErrorHandlingWhenMandatoryParameterIsNull(string activityName, string parameterName)
        {
            // Logs the message to the execution log before throwing, so the user sees it even if
            // the exception is handled higher up.
            string msg = string.Format(CultureInfo.InvariantCulture, "{0}: Parameter '{1}' cannot be null.", activityName, parameterName);
            Environment.ExecutionLogger.Error(msg);
            throw new PalOperationFailedException(msg);
        }

        protected override void DoExecuteSetBusy(Call call)
        {
            // Uses the same thread handover and abort check as WaitOverlap, but it neither
            // requires a job nor uses the WaitOverlap counter.
            Nullable<int> waitTime = null;

            // The resource is read with "IInjector" as the expected kind; it is used only in the
            // log entry.
            IMachineObjectData resource = GetMachineObjectFromArgument(call, "resource", "IInjector");

            if (Environment.Job != null)
            {
                // Takes the wait time from the first SetBusy action block. With no job or no such
                // block, the time is logged as 0.
                var nonvolatileBusyActionBlock = Environment.Job.ActionBlocks.FirstOrDefault(ab => ab.Type == ActionBlockType.SetBusy);
                if (nonvolatileBusyActionBlock != null)
                {
                    waitTime = nonvolatileBusyActionBlock.NominalWaitTime;
                }
            }

            Environment.ExecutionLogger.Info(string.Format(CultureInfo.InvariantCulture, "Call SetBusy(resource = {0}, time = {1})", resource, waitTime ?? 0));

            if (Environment.WaitUntilWaitOverlap == null || Environment.WaitInWaitOverlap == null)
            {
                throw new InvalidOperationException("required events for WaitOverlap are null");
            }

            if (Environment.ActionBlockFinishedCallback != null)
            {
                Environment.ActionBlockFinishedCallback(null);
            }

            Environment.WaitUntilWaitOverlap.Set();
            Environment.WaitInWaitOverlap.WaitOne();

            // Same abort handling as WaitOverlap: the request is cleared before the matching
            // exception is thrown.
            if (Environment.AbortRequested && !Environment.CriticalSection)
            {
                Exception ex = (Environment.AbortRequest == AbortRequest.Intrinsic) ? new PalIntrinsicAbortActivityException() : new PalUserAbortActivityException();
                Environment.AbortRequest = AbortRequest.None;
                throw ex;
            }
        }

        /// <summary>
        /// No setup is needed before a program run in this visitor.
        /// </summary>
        protected override void DoBeginExecuteProgram()
        {
        }

        /// <summary>
        /// No teardown is needed after a program run in this visitor.
        /// </summary>
        protected override void DoEndExecuteProgram()
        {
        }

        protected override void DoVisitInvoke(Call call, object statement)
        {
            // Arguments are matched by parameter name without checking whether they are named, and
            // the first match wins. "activity" is the only required one.
            Argument activityArg = call.Arguments.List.FirstOrDefault(arg => arg.ParameterName.String == "activity");

            if (activityArg == null)
            {
                throw new PalInvalidOperationException(string.Format("Missing mandatory parameter '{0}' in Invoke", "activity"));
            }

            Argument signalArg = call.Arguments.List.FirstOrDefault(arg => arg.ParameterName.String == "signal");
            MachineObjectReference signal = null;

            // The optional "signal" is evaluated now. Its type must be an object type and its
            // value a MachineObjectReference, otherwise an error is recorded against its source
            // span and execution stops.
            if (signalArg != null)
            {
                signalArg.ArgumentExpression.Visit(this, null);
                Expression signalExpression = signalArg.ArgumentExpression;
                signal = signalExpression.Value as MachineObjectReference;

                if (!Type.IsObjectType(signalExpression.DataType) || signal == null)
                {
                    Environment.ErrorLogger.AddInvokeInvalidSignalArgumentError(signalExpression.Bounds, signalExpression.Value);
                    throw new PalInvalidOperationException(string.Format("'Invoke': Invalid 'signal' argument value: '{0}'", signalExpression.Value));
                }
            }

            Argument timeArg = call.Arguments.List.FirstOrDefault(arg => arg.ParameterName.String == "time");
            // Without a "time" argument, the offset from the signal is zero seconds.
            Quantity signalOffset = new Quantity(0.0, "s");

            if (timeArg != null)
            {
                timeArg.ArgumentExpression.Visit(this, null);
                Expression timeExpression = timeArg.ArgumentExpression;
                if (!Type.IsQuantityType(timeExpression.DataType) || !(timeExpression.Value is Quantity))
                {
                    Environment.ErrorLogger.AddInvokeInvalidTimeArgumentError(timeExpression.Bounds, timeExpression.Value);
                    throw new PalInvalidOperationException(string.Format("'Invoke': Invalid 'time' argument value: '{0}'", timeExpression.Value));
                }

                signalOffset = (Quantity)timeExpression.Value;
            }

            // The activity argument must be a function call in the syntax tree. It is not
            // evaluated here; its own arguments are evaluated while the status message or activity
            // is built below.
            FunctionCallExpression activityExpression = activityArg.ArgumentExpression as FunctionCallExpression;

            if (activityExpression == null)
            {
                throw new PalResourceNotAvailableException(string.Format("Invalid activity call in Invoke"));
            }

            IAsyncCall asyncCall = null;
            // SetStatus is the one call handled without the machine's activity list. The outer
            // call is marked BuiltIn, and a status message is prepared for delayed emission.
            if (activityExpression.Call.Identifier.Token.String == "SetStatus")
            {
                call.Type = CallType.BuiltIn;
                StatusMessage statusMessage;
                CreateStatusMessage(activityExpression, out statusMessage);
                asyncCall = new AsyncSetStatusCall(statusMessage, signal, signalOffset, Environment);
            }
            else
            {
                // Any other name must be an activity the machine describes; a null description
                // stops execution. The description is stored on the call so CreateActivity can
                // build parameters from it.
                activityExpression.Call.ActivityDescription = Environment.MachineAccess.GetActivityDescription(activityExpression.Call.Identifier.Token.String, true);
                if (activityExpression.Call.ActivityDescription == null)
                {
                    throw new PalInvalidOperationException(string.Format("Unavailable activity '{0}' in Invoke.", activityExpression.Call.Identifier.Token.String));
                }

                IActivityData activity;
                CreateActivity(activityExpression, out activity);
                asyncCall = new AsyncActivityCall(activity, signal, signalOffset, Environment);
            }

            // The call is only queued; the scheduler runs it later, relative to the signal and
            // offset.
            this.Environment.ActivityScheduler.Add(asyncCall);
        }

        /// <summary>
        /// Builds an activity instance and fills one parameter per argument, evaluating each
        /// argument just before it is converted. Set parameters are checked first, then Integer,
        /// Float, Boolean and String expressions, and each of these ends with continue. Anything
        /// left over reaches the None, object, quantity and vector branches below.
        /// </summary>
        private void CreateActivity(FunctionCallExpression functionCall, out IActivityData activity)
        {
            activity = functionCall.Call.ActivityDescription.Create();
            StringBuilder sb = new StringBuilder();

            foreach (Argument argument in functionCall.Call.Arguments.List)
            {
                // The parameter description is looked up by the argument's name and drives the
                // conversion for Set parameters and object arguments.
                IParameterDescription parameterDescription = functionCall.Call.ActivityDescription.GetParameterDescription(argument.ParameterName.String);
                argument.ArgumentExpression.Visit(this, null);

                if (sb.Length > 0)
                {
                    sb.Append(", ");
                }

                try
                {
                    // For Set parameters, a string value is treated as an option name and mapped
                    // to that option's value. Any other value is used directly, converted to the
                    // parameter's value type.
                    if (Type.ToDataType(parameterDescription) == "Set")
                    {
                        if (parameterDescription.ValueType == typeof(int))
                        {
                            int value;
                            if (argument.ArgumentExpression.Value is string)
                            {
                                value = (int)parameterDescription.EnumValues.GetValueByOptionName((string)argument.ArgumentExpression.Value);
                            }
                            else
                            {
                                value = (int)argument.ArgumentExpression.Value;
                            }
                            activity.SetValue<int>(argument.ParameterName.String, value);
                            sb.Append(argument.ParameterName.String).Append("=").Append(value);
                        }
                        else if (parameterDescription.ValueType == typeof(double))
                        {
                            double value;
                            if (argument.ArgumentExpression.Value is string)
                            {
                                value = (double)parameterDescription.EnumValues.GetValueByOptionName((string)argument.ArgumentExpression.Value);
                            }
                            else
                            {
                                // ToSuperSetValue widens the value to double, for example an
                                // integer 3 becomes 3.0.
                                value = (double)OperationTypeChecker.ToSuperSetValue(typeof(double), argument.ArgumentExpression.Value);
                            }
                            activity.SetValue<double>(argument.ParameterName.String, value);
                            sb.Append(argument.ParameterName.String).Append("=").Append(value);
                        }
                        else if (parameterDescription.ValueType == typeof(bool))
                        {
                            bool value;

                            if (argument.ArgumentExpression.Value is string)
                            {
                                value = (bool)parameterDescription.EnumValues.GetValueByOptionName((string)argument.ArgumentExpression.Value);
                            }
                            else
                            {
                                value = (bool)argument.ArgumentExpression.Value;
                            }

                            activity.SetValue<bool>(argument.ParameterName.String, value);
                            sb.Append(argument.ParameterName.String).Append("=").Append(value);
                        }
                        else if (parameterDescription.ValueType == typeof(string))
                        {
                            // For string-valued sets the argument must be an option name; the
                            // stored value is the option's value, not the name itself.
                            string value = (string)parameterDescription.EnumValues.GetValueByOptionName((string)argument.ArgumentExpression.Value);
                            activity.SetValue<string>(argument.ParameterName.String, value);
                            sb.Append(argument.ParameterName.String).Append("=").Append(value);
                        }

                        continue;
                    }

                    // Integer expressions may fill double or int parameters, so 5 becomes 5.0 for
                    // a double. Any other target records a wrong-type error and throws.
                    if (argument.ArgumentExpression.DataType == "Integer")
                    {
                        if (parameterDescription.ValueType == typeof(double))
                        {
                            double value = Convert.ToDouble(argument.ArgumentExpression.Value, CultureInfo.InvariantCulture);
                            activity.SetValue<double>(argument.ParameterName.String, value);
                            sb.Append(argument.ParameterName.String).Append("=").Append(value);
                        }
                        else if (parameterDescription.ValueType == typeof(int))
                        {
                            int value = Convert.ToInt32(argument.ArgumentExpression.Value, CultureInfo.InvariantCulture);
                            activity.SetValue<int>(argument.ParameterName.String, value);
                            sb.Append(argument.ParameterName.String).Append("=").Append(value);

                        }
                        else
                        {
                            Environment.ErrorLogger.AddWrongTypeError(argument.ParameterName.Bounds, argument.ArgumentExpression.Value.GetType().ToString(), "Integer");
                            throw new PalActivityRuntimeError(string.Format(CultureInfo.InvariantCulture, "Type mismatch in parameter '{0}' of call '{1}'. Expected Integer, got '{2}'.", argument.ParameterName.String, functionCall.Call.Identifier.String, parameterDescription.ValueType),
                                                        PalError.Group72_Scheduler_TypeNotImplemented,
                                                        MessagesKeys.Scheduler_TypeNotImplemented,
                                                        parameterDescription.ValueType);

                        }

                        continue;
                    }

                    // Float expressions are always stored as double, whatever the parameter's
                    // declared type.
                    if (argument.ArgumentExpression.DataType == "Float")
                    {
                        double value = Convert.ToDouble(argument.ArgumentExpression.Value, CultureInfo.InvariantCulture);
                        activity.SetValue<double>(argument.ParameterName.String, value);
                        sb.Append(argument.ParameterName.String).Append("=").Append(value);
                        continue;
                    }

                    if (argument.ArgumentExpression.DataType == "Boolean")
                    {
                        bool value = Convert.ToBoolean(argument.ArgumentExpression.Value, CultureInfo.InvariantCulture);
                        activity.SetValue<bool>(argument.ParameterName.String, value);
                        sb.Append(argument.ParameterName.String).Append("=").Append(value);
                        continue;
                    }

                    if (argument.ArgumentExpression.DataType == "String")
                    {
                        string value = Convert.ToString(argument.ArgumentExpression.Value, CultureInfo.InvariantCulture);
                        activity.SetValue<string>(argument.ParameterName.String, value);
                        sb.Append(argument.ParameterName.String).Append("=").Append(value);
                        continue;
                    }
                }
                catch (ArgumentException)
                {
                    // An ArgumentException, such as an unknown option name, is recorded as a
                    // not-in-set error and is not rethrown. The argument then falls through to the
                    // checks below.
                    Environment.ErrorLogger.AddNotInSetError(argument.Bounds, argument.ArgumentExpression.Value.ToString());
                }
                catch (PalInvalidResourceException e)
                {
                    // Incompatible resources are recorded against the parameter name and rethrown
                    // unchanged.
                    Environment.ErrorLogger.AddActivityExecutionError(argument.ParameterName.Bounds, functionCall.Call.Identifier.String, e.Message);
                    throw;
                }
                catch (InvalidCastException)
                {
                    // For example, unboxing a value of another type into int or bool lands here
                    // and stops execution.
                    Environment.ErrorLogger.AddActivityExecutionError(argument.ParameterName.Bounds, functionCall.Call.Identifier.String, "Invalid cast");
                    throw new PalOperationFailedException("Invalid cast");
                }

                // An explicit None with a null value sets the parameter to null.
                if (argument.ArgumentExpression.DataType == "None" && argument.ArgumentExpression.Value == null)
                {
                    activity.SetValue(argument.ParameterName.String, null);
                    sb.Append(argument.ParameterName.String).Append("=").Append("none");
                }
                else if (Type.IsObjectType(argument.ArgumentExpression.DataType))
                {
                    // A value that cannot be cast to MachineObjectReference is treated as null. A
                    // null for a mandatory parameter throws through
                    // DoErrorHandlingWhenMandatoryParameterIsNull, while an optional one is set to
                    // null.
                    MachineObjectReference mor;
                    try
                    {
                        mor = (MachineObjectReference)argument.ArgumentExpression.Value;
                    }
                    catch (InvalidCastException)
                    {
                        mor = null;
                    }
                    if (mor == null && parameterDescription.IsMandatory)
                    {
                        DoErrorHandlingWhenMandatoryParameterIsNull(activity.Name, argument.ParameterName.String);
                    }
                    else
                    {
                        try
                        {
                            activity.SetValue<MachineObjectReference>(argument.ParameterName.String, mor);
                            sb.Append(argument.ParameterName.String).Append("=").Append(argument.ArgumentExpression.String);
                        }
                        catch (PalInvalidResourceException e)
                        {
                            Environment.ExecutionLogger.Error(string.Format(CultureInfo.InvariantCulture, "{0}: Referenced machine object not compatible", activity), e);
                            throw;
                        }
                    }
                }
                else if (Type.IsQuantityType(argument.ArgumentExpression.DataType))
                {
                    // A null quantity is only recorded as an error and the parameter stays unset.
                    // A value that is not a Quantity is recorded and also throws.
                    if (argument.ArgumentExpression.Value == null)
                    {
                        Environment.ErrorLogger.AddWrongTypeError(argument.ParameterName.Bounds, "null", "Quantity");
                    }
                    else
                    {
                        if (!(argument.ArgumentExpression.Value is Quantity))
                        {
                            Environment.ErrorLogger.AddWrongTypeError(argument.ParameterName.Bounds, argument.ArgumentExpression.Value.GetType().ToString(), "Quantity");
                            throw new PalActivityRuntimeError(
                                string.Format(CultureInfo.InvariantCulture, "Type mismatch in parameter '{0}' of call '{1}'. Expected Quantity, got '{2}'.", argument.ParameterName.String, functionCall.Call.Identifier.String, argument.ArgumentExpression.DataType.ToString()),
                                PalError.Group72_Scheduler_TypeNotImplemented,
                                MessagesKeys.Scheduler_TypeNotImplemented,
                                argument.ArgumentExpression.DataType.ToString());
                        }
                        Quantity quantity = (Quantity)argument.ArgumentExpression.Value;
                        activity.SetQuantity(argument.ParameterName.String, quantity);
                        sb.Append(argument.ParameterName.String).Append("=").Append(quantity);
                    }
                }
                else if (Type.IsVectorType(argument.ArgumentExpression.DataType))
                {
                    // Both vector error cases are only recorded; the parameter stays unset and the
                    // loop goes on.
                    if (argument.ArgumentExpression.Value == null)
                    {
                        Environment.ErrorLogger.AddWrongTypeError(argument.ParameterName.Bounds, "null", "Vector");
                    }
                    else if (!(argument.ArgumentExpression.Value is Vector))
                    {
                        Environment.ErrorLogger.AddWrongTypeError(argument.ParameterName.Bounds, argument.ArgumentExpression.Value.GetType().ToString(), "Vector");
                    }
                    else
                    {
                        Vector value = (Vector)argument.ArgumentExpression.Value;
                        activity.SetValue<Vector>(argument.ParameterName.String, value);
                        sb.Append(argument.ParameterName.String).Append("=").Append(value);
                    }
                }
            }
        }

        private void CreateStatusMessage(FunctionCallExpression functionCall, out StatusMessage statusMessage)
        {
            // Builds the status message that Invoke sends later. Unlike SetStatus, machine objects
            // are not replaced by names here.
            string message = string.Empty;
            List<object> args = new List<object>();

            foreach (Argument item in functionCall.Call.Arguments.List)
            {
                item.ArgumentExpression.Visit(this, null);
            }

            string keyArg = functionCall.Call.Arguments.List.FirstOrDefault(arg => arg.ParameterName.String == "key").ArgumentExpression.Value as string;

            // Every argument after the first becomes a format argument, named or not, in list
            // order.
            for (int i = 1; i < functionCall.Call.Arguments.List.Count; i++)
            {
                args.Add(functionCall.Call.Arguments.List[i].ArgumentExpression.Value);
            }

            // If the key value is not a string the message stays empty. The resolution result is
            // ignored, so fallback text such as "key (Key not found error)" is sent as the
            // message.
            if (keyArg != null)
            {
                GetResourceString(keyArg, out message, args.ToArray());
            }

            statusMessage = new StatusMessage(new Guid(Environment.ClientId), keyArg, message, args.ToArray());
        }

        protected override object DoVisitCompareStr(Call call, object statement)
        {
            // Compares two strings and returns string.Compare's result as an Integer: negative,
            // zero or positive. The comparison uses the current culture.
            foreach (Argument item in call.Arguments.List)
            {
                item.ArgumentExpression.Visit(this, null);
            }

            string string1, string2;
            bool caseSensitive;

            string1 = GetNamedArgumentStringValue(call, "string1");
            string2 = GetNamedArgumentStringValue(call, "string2");

            // caseSensitive defaults to true and trimBlanks to false; when present, each must hold
            // a bool, or the cast throws. Example: "abc" against " ABC " with caseSensitive false
            // and trimBlanks true gives 0.
            caseSensitive = HasNamedArgument(call, "caseSensitive") ? (bool)GetNamedArgumentValue(call, "caseSensitive") : true;

            bool trimBlanks = HasNamedArgument(call, "trimBlanks") ? (bool)GetNamedArgumentValue(call, "trimBlanks") : false;
            if (trimBlanks)
            {
                string1 = string1.Trim();
                string2 = string2.Trim();
            }

            call.ReturnValue = string.Compare(string1, string2, !caseSensitive);
            call.ReturnDataType = "Integer";

            return null;
        }

        /// <summary>
        /// Both a missing argument and a non-string value throw. A null value is not a string, so
        /// it takes the type error.
        /// </summary>
        private string GetNamedArgumentStringValue(Call call, string argumentName)
        {
            string stringValue = string.Empty;
            if (HasNamedArgument(call, argumentName))
            {
                if (GetNamedArgumentValue(call, argumentName) is string)
                {
                    stringValue = (string)GetNamedArgumentValue(call, argumentName);
                }
                else
                {
                    throw new PalInvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Argument '{0}' must be of type string", argumentName));
                }
            }
            else
            {
                throw new PalInvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Argument '{0}' not found during execution", argumentName));
            }

            return stringValue;
        }

        private bool HasNamedArgument(Call call, string argumentName)
        {
            return GetNamedArgument(call, argumentName) != null;
        }

        /// <summary>
        /// Callers check HasNamedArgument first, because this reads the Value of the found argument
        /// directly.
        /// </summary>
        private object GetNamedArgumentValue(Call call, string argumentName)
        {
            return GetNamedArgument(call, argumentName).ArgumentExpression.Value;
        }

        private Argument GetNamedArgument(Call call, string argumentName)
        {
            // Only named arguments are considered, and the first one with a matching name wins.
            return call.Arguments.List.FirstOrDefault(p => p.IsNamedArgument() && p.ParameterName.String == argumentName);
        }

    }
}
