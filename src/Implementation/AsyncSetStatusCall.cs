/*
 * Delayed call that emits a status message to the machine when invoked and records non-empty text
 * in the execution log.
 */
using Telbezo.Palplus.Base;
using Telbezo.Palplus.Base.Units;
using Telbezo.Palplus.PalPlusApi;

namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    public class AsyncSetStatusCall : AsyncCall
    {
        /// <summary>
        /// The fixed name SetStatus is what ToString shows for this call.
        /// </summary>
        public AsyncSetStatusCall(StatusMessage statusMessage, MachineObjectReference triggerSignal, Quantity time, IAsyncCallContext callContext)
            : base("SetStatus", triggerSignal, time, callContext)
        {
            StatusMessage = statusMessage;
        }        

        public StatusMessage StatusMessage { get; private set; }        

        public override void Invoke(IActivitySession session)
        {
            Context.MachineAccess.EmitStatusMessage(StatusMessage);
            // The message is always emitted, but only non-empty text also goes to the status log.
            if (StatusMessage.Message.Length > 0)
            {
                Context.ExecutionLogger.Status(StatusMessage.Message);
            }

            Context.ExecutionLogger.Debug(string.Format("Invoke({0})", this));
        }
    }
}
