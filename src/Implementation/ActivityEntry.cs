/*
 * Pairs either an activity or a status message with a delay in seconds and an optional machine
 * signal, and decides when the entry may run. Without a signal, the entry counts as triggered from
 * construction, and Register starts the delay at call time. With a signal, Register subscribes to
 * the publisher and marks the entry triggered when an event for the same object arrives. IsDue
 * combines that flag with DueTime, which callers may also set directly.
 */
using Telbezo.Palplus.Base;
using Telbezo.Palplus.Base.Units;
using Telbezo.Palplus.PalPlusApi;
using System;

namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    public class ActivityEntry
    {
        public ActivityEntry(IInvokeActivityContext activityContext, IActivityData activity, MachineObjectReference triggerSignal, Quantity time)
        {
            ActivityContext = activityContext;            
            Activity = activity;
            TriggerSignal = triggerSignal;
            Time = time;
        }

        public ActivityEntry(IInvokeActivityContext activityContext, StatusMessage statusMessage, MachineObjectReference triggerSignal, Quantity time)
        {
            ActivityContext = activityContext;            
            StatusMessage = statusMessage;
            TriggerSignal = triggerSignal;
            Time = time;
        }
                
        public IInvokeActivityContext ActivityContext { get; private set; }
        public IActivityData Activity { get; private set; }
        public StatusMessage StatusMessage { get; private set; }        
        public IActivityResultData ActivityResult { get; set; }
        public Quantity Time { get; private set; }

        private bool signalTriggered;

        private MachineObjectReference triggerSignal;
        public MachineObjectReference TriggerSignal
        {
            get
            {
                return triggerSignal;
            }
            private set
            {
                // A null signal means there is nothing to wait for, so the entry is triggered
                // immediately.
                if (value == null)
                {
                    SignalTriggered = true;
                }
                triggerSignal = value;
            }
        }

        public bool SignalTriggered { get; private set; }

        public DateTime DueTime { get; set; }

        /// <summary>
        /// Without a signal and with Time 5 s, DueTime becomes now plus 5 s.
        /// </summary>
        public void Register(ISignalEventPublisher signalEventPublisher)
        {
            if (TriggerSignal == null)
            {
                DueTime = DateTime.Now.AddSeconds(Time.ValueSI);
            }
            else
            {
                // The handler sets only the flag and not DueTime, so a signalled entry is due as
                // soon as the signal arrives, unless DueTime was set elsewhere.
                signalEventPublisher.SignalEventOccured += (sender, args) =>
                    {
                        if (args.SignalEvent.ObjectId == this.TriggerSignal.ObjectId)
                        {
                            SignalTriggered = true;
                        }
                    };
            }
        }

        /// <summary>
        /// Both conditions must hold; e.g. a triggered entry whose DueTime is 3 s ahead returns
        /// false until then.
        /// </summary>
        public bool IsDue()
        {
            return (SignalTriggered && (DateTime.Now >= DueTime));
        }

        public override string ToString()
        {
            // The name is the activity name, SetStatus for a status-message entry, or empty if
            // neither is set.
            string name = string.Empty;
            if (Activity != null)
            {                
                name = Activity.ActivityName;      
            }
            else if (StatusMessage != null)
            {
                name = "SetStatus";
            }
            return "activity=" + name + ", time=" + Time.ValueSI + "s." + (TriggerSignal != null ? ", signal=" + TriggerSignal.ObjectName : "");
        }
    }      
}
