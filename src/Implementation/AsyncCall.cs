/*
 * Base for delayed machine calls; each call has a name, a delay, an optional trigger signal and a
 * context that supplies machine access and a logger. Register arms the call, IsDue tells when it
 * may run, and subclasses supply Invoke. A call without a signal is triggered from construction
 * and times from Register. A signalled call starts its delay when the matching event arrives.
 */
using Telbezo.Palplus.Base;
using Telbezo.Palplus.Base.Units;
using Telbezo.Palplus.PalPlusApi;
using System;

namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    public abstract class AsyncCall : IAsyncCall
    {        
        protected AsyncCall(string name, MachineObjectReference triggerSignal, Quantity time, IAsyncCallContext callContext)
        {
            Name = name;
            TriggerSignal = triggerSignal;
            Time = time;
            Context = callContext;
        }

        public string Name { get; private set; }        
        public Quantity Time { get; private set; }        

        #region Signal stuff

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
                // A null signal means the call is triggered immediately and its delay counts from
                // Register.
                if (value == null)
                {
                    SignalTriggered = true;
                }
                triggerSignal = value;
            }
        }

        public bool SignalTriggered { get; private set; }

        public DateTime DueTime { get; set; }

        public IAsyncCallContext Context { get; private set; }

        #endregion

        /// <summary>
        /// Without a signal, DueTime becomes now plus Time in seconds, e.g. 10 gives now + 10 s.
        /// With a signal, DueTime becomes the signal's time plus Time.
        /// </summary>
        public void Register(ISignalEventPublisher signalEventPublisher)
        {
            if (TriggerSignal == null)
            {
                DueTime = DateTime.Now.AddSeconds(Time.ValueSI);
            }
            else
            {
                // The handler keeps listening after the first match, so a repeated event for the
                // same object restarts the delay from that moment.
                signalEventPublisher.SignalEventOccured += (sender, args) =>
                    {
                        if (args.SignalEvent.ObjectId == this.TriggerSignal.ObjectId)
                        {
                            DueTime = DateTime.Now.AddSeconds(Time.ValueSI);
                            SignalTriggered = true;
                        }
                    };
            }
        }

        /// <summary>
        /// False until triggered, then compares now with DueTime; e.g. a signal at time t with Time
        /// 2 s makes the call due from t + 2 s.
        /// </summary>
        public bool IsDue()
        {
            return (SignalTriggered && (DateTime.Now >= DueTime));
        }

        /// <summary>
        /// Subclasses perform the actual machine action here.
        /// </summary>
        public abstract void Invoke(IActivitySession session);
        
        public override string ToString()
        {
            // Gives, e.g., activity=X, time=2s., signal=Y, and leaves out the signal part when
            // there is none.
            return "activity=" + Name + ", time=" + Time.ValueSI + "s." + (TriggerSignal != null ? ", signal=" + TriggerSignal.ObjectName : "");
        }
    }    
}
