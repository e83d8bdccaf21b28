/*
 * Concrete chromatograph resource over a GC machine object, whose Injected, Ready, Prepare and
 * FakeInjectionDelay values are re-read on every property access. DoFakeInjection may first run a
 * Wait activity, then runs a SetSignal activity on the Injected signal and records the fake
 * injection on the sample context. CheckConfiguration validates the Ready input signal and the
 * Injected output signal. When the Ready signal's source is a simulated input event, it also
 * checks that the event's trigger is the Injected signal's destination.
 */
using Telbezo.Palplus.Base;
using Telbezo.Palplus.Base.Exceptions;
using Telbezo.Palplus.PalPlusObjects;
using Telbezo.Palplus.PalPlusObjects.Activities;
using Telbezo.Palplus.PalPlusObjects.MachineObjects;
using Telbezo.Palplus.Resources;
using Telbezo.Palplus.PalPlusApi;

namespace Telbezo.Palplus.SampleLibrary.Resources
{
    public class GasChromatograph : Chromatograph<GC>
    {
        public GasChromatograph(string name, GC gc, IMachineLayerAccess machineLayerAccess)
            : base(name, gc, machineLayerAccess)
        {
        }

        public MachineObjectReference Injected { get { return MachineObject.Injected.Value; } }
        public override MachineObjectReference Ready { get { return MachineObject.Ready.Value; } }
        public MachineObjectReference Prepare { get { return MachineObject.Prepare.Value; } }
        public double FakeInjectionDelay { get { return MachineObject.FakeInjectionDelay.Value; } }

        /// <summary>
        /// Returns Injected only when its ObjectId equals the given id; an unconfigured Injected or
        /// a different id yields null.
        /// </summary>
        public override MachineObjectReference GetInjectedSignal(System.Guid objectId)
        {
            if (Injected != null)
            {
                if (Injected.ObjectId.Equals(objectId))
                {
                    return Injected;
                }

            }
            return null;
        }

        public override bool DoFakeInjection(ISampleContext sampleContext)
        {
            // The wait step does not depend on Injected: with a delay of 2 and no Injected signal,
            // the method still waits and then returns false.
            var delay = FakeInjectionDelay;
            // As in FakeInjectionCoordinator, delays below 0.1 are skipped: 0.05 means no wait,
            // while 0.1 waits.
            if (delay >= 0.1)
            {
                sampleContext.MachineLayerAccess.EmitStatusMessage(MessagesKeys.Scheduler_FakeInjection_WaitFakeInjectionDelay, sampleContext.ClientId, sampleContext.ExecutionLogger, delay);
                var wait = sampleContext.MachineLayerAccess.CreateActivity<Wait>();
                wait.Time.Value = delay;
                // The Wait runs in the same activity session as the SetSignal that follows, and
                // ahead of it.
                sampleContext.MachineLayerAccess.ExecuteActivity(sampleContext.Environment.ActivitySession, wait);
            }

            if (Injected != null)
            {
                sampleContext.MachineLayerAccess.EmitStatusMessage(MessagesKeys.Scheduler_DoFakeInjection, sampleContext.ClientId, sampleContext.ExecutionLogger, Injected.ObjectName);
                var setInjected = sampleContext.MachineLayerAccess.CreateActivity<SetSignal>();
                setInjected.Signal.Value = Injected;
                sampleContext.MachineLayerAccess.ExecuteActivity(sampleContext.Environment.ActivitySession, setInjected);

                logger.Info(string.Format("Fake injection performed on '{0}'", Injected.ObjectName));
                // Success marks the context and reports to its execution logger; a false return
                // means no Injected signal was configured and nothing was set.
                sampleContext.FakeInjectionPerformed = true;
                sampleContext.ExecutionLogger.ReportFakeInjection();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns false with a message naming the first missing or mismatched piece; checking
        /// stops at the first failure, so each call reports only one problem.
        /// </summary>
        public override bool CheckConfiguration(out string configurationError)
        {
            configurationError = string.Empty;

            try
            {
                if (Ready == null)
                {
                    configurationError = string.Format("{0}.Ready is not configured.", Name);
                    return false;
                }

                IMachineObjectData readyData = MachineAccess.GetMachineObject(Ready);
                if (readyData == null)
                {
                    configurationError = string.Format("Could not retrieve the configured {0}.Ready signal.", Name);
                    return false;
                }

                InputSignal readySignal = MachineObjectFactory.Create<InputSignal>(readyData);
                if (readySignal == null)
                {
                    configurationError = string.Format("Could not create the configured {0}.Ready InputSignal machineobject", Name);
                    return false;
                }
                // A Ready signal without a Source fails here, before any Injected check runs.
                if (readySignal.Source == null || readySignal.Source.Value == null)
                {
                    configurationError = string.Format("{0}.Source is not configured.", readySignal.Name);
                    return false;
                }



                if (Injected == null)
                {
                    configurationError = string.Format("{0}.Injected is not configured.", Name);
                    return false;
                }
                IMachineObjectData injectedData = MachineAccess.GetMachineObject(Injected);
                if (injectedData == null)
                {
                    configurationError = string.Format("Could not retrieve the configured {0}.Injected signal.", Name);
                    return false;
                }

                OutputSignal injectSignal = MachineObjectFactory.Create<OutputSignal>(injectedData);
                if (injectSignal == null)
                {
                    configurationError = string.Format("Could not create the configured {0}.Injected OutputSignal machineobject", Name);
                    return false;
                }
                if (injectSignal.Destination == null || injectSignal.Destination.Value == null)
                {
                    configurationError = string.Format("{0}.Destination is not configured.", injectSignal.Name);
                    return false;
                }


                // Resolves the Ready signal's source object; if the factory yields no
                // SimulatedInputEvent for it, the trigger check is skipped and the configuration
                // passes.
                SimulatedInputEvent simulatedInputEvent = MachineObjectFactory.Create<SimulatedInputEvent>(MachineAccess.GetMachineObject(readySignal.Source.Value));
                if (simulatedInputEvent != null)
                {
                    // A simulated event with no TriggerEvent, or one whose ObjectId differs from
                    // the Injected signal's Destination, fails the check.
                    if (simulatedInputEvent.TriggerEvent.Value == null || !simulatedInputEvent.TriggerEvent.Value.ObjectId.Equals(injectSignal.Destination.Value.ObjectId))
                    {
                        configurationError = string.Format("{0}.TriggerEvent does not match with {1}.Destination", simulatedInputEvent.Name, injectSignal.Name);
                        return false;
                    }
                }


            }
            catch (PalException e)
            {
                // Only PalException is caught. configurationError is still empty here, because
                // every message is set right before its return, so the cause reaches only the log;
                // other exceptions propagate to the caller.
                logger.ErrorException("An exception occured while checking the signal configuration.", e);
                return false;
            }
            return true;
        }
    }
}
