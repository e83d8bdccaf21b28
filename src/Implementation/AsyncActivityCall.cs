/*
 * Delayed call that hands one activity to the machine access when invoked, using AsyncCall's delay
 * and signal handling.
 */
using Telbezo.Palplus.Base;
using Telbezo.Palplus.Base.Units;
using Telbezo.Palplus.PalPlusApi;

namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    public class AsyncActivityCall : AsyncCall
    {
        /// <summary>
        /// The activity's name becomes the call's Name, so activity must not be null.
        /// </summary>
        public AsyncActivityCall(IActivityData activity, MachineObjectReference triggerSignal, Quantity time, IAsyncCallContext context)
            : base(activity.ActivityName, triggerSignal, time, context)
        {
            Activity = activity;
        }        

        public IActivityData Activity { get; private set; }

        public override void Invoke(IActivitySession session)
        {
            // Logs the call at debug level after handing the activity to the machine access.
            Context.MachineAccess.ExecuteActivityAsync(session, Activity);

            Context.ExecutionLogger.Debug(string.Format("Invoke({0})", this));
        }
    }
}
