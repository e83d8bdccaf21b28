/*
 * Derives timing figures for a sample run and writes them to the NLog log. LogIncubationTime
 * combines two sources: the positions of WaitOverlapped, PutIncubator and InjectSample blocks in
 * the job, and the order and timestamps of recorded activity events. From them it computes
 * incubation and vial exposure spans. The injected-to-ready methods sort the run's signal events
 * by time and resolve the "Injected" and "Ready" signal references from the machine object named
 * by the sample's client role name. They measure from the injected event inside the injection
 * block's window to the next ready event. All log messages format spans through FormatTimeSpan.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using System.Globalization;
using Telbezo.Palplus.PalPlusApi;
using Telbezo.Palplus.Base.ParameterFramework;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.SampleLibrary.TimingInformation;

namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    /// <summary>
    /// Holds no per-sample state, so one instance can analyze successive samples; every method
    /// takes the sample explicitly.
    /// </summary>
    public class SampleExecutionAnalyzer
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(SampleExecutionAnalyzer).FullName);

        #region Members

        /// <summary>
        /// Resolves machine objects by name or by reference, both for the client-role lookup and
        /// for naming signal events in the log.
        /// </summary>
        IMachineLayerAccess machineLayerAccess;
        /// <summary>
        /// Supplies signal events for a time range; both injected-to-ready methods query it with
        /// the sample's execution start and end times.
        /// </summary>
        ISignalEventCollection signalEventCollector;
        #endregion

        #region Constructor

        /// <summary>
        /// Stores both dependencies as given, without null checks; a null value only fails when a
        /// method first uses it.
        /// </summary>
        public SampleExecutionAnalyzer(IMachineLayerAccess machineLayerAccess, ISignalEventCollection signalEventCollector)
        {
            this.machineLayerAccess = machineLayerAccess;
            this.signalEventCollector = signalEventCollector;
        }
        #endregion

        #region Methods

        /// <summary>
        /// analyze and log the incubation time from the activity events
        /// </summary>
        /// <param name="sample">The currently executing sample</param>
        /// <param name="activityEvents">The recorded activity events</param>
        /// <returns>Enumeration of the logged time spans</returns>
        public IEnumerable<TimeSpan> LogIncubationTime(ISample sample, IList<ActivityEventData> activityEvents)
        {
            // Spans are appended in the order found: per WaitOverlap event, first the incubation
            // time, then an optional second-vial exposure, then the last vial's exposure.
            var incubationTimes = new List<TimeSpan>();

            // A null event list is treated like an empty run: the empty list is returned rather
            // than an exception thrown.
            if (activityEvents == null)
            {
                logger.Trace(String.Format("Sample.{0} does not contain activity events", sample.SampleId));
                return incubationTimes;
            }

            // The dump enumerates every event, so it only runs when Debug output would actually be
            // written.
            if (logger.IsDebugEnabled)
            {
                LogAllActivityEvents(activityEvents);
            }

            // Lazy filter; the next line materializes it once so the Any check and the loop do not
            // each rerun the filter.
            var waitOverlappedEvents = activityEvents.Where(evnt => evnt.EventName == "WaitOverlap");

            IList<ActivityEventData> listOfwaitOverlappedEvents = waitOverlappedEvents as IList<ActivityEventData> ?? waitOverlappedEvents.ToList();
            if (!listOfwaitOverlappedEvents.Any())
            {
                logger.Trace(String.Format("Sample.{0} does not contain WaitOverlap events", sample.SampleId));
                return incubationTimes;
            }

            foreach (var waitOverlappedEvent in listOfwaitOverlappedEvents)
            {
                string vialObjectId;
                // Positions in activityEvents define "before" and "after" throughout this loop, so
                // ordering follows list order rather than timestamps.
                var indexOfWaitOverlapEvent = activityEvents.IndexOf(waitOverlappedEvent);

                // This lookup does not use the current WaitOverlap event, so every iteration
                // resolves the same first WaitOverlapped block and the same surrounding blocks.
                var waitOverlapBeginActionBlock = sample.Context.Environment.Job.ActionBlocks.FirstOrDefault(
                        actionblock => actionblock.Type == ActionBlockType.WaitOverlapped);

                // The nearest PutIncubator block before the wait marks when the vial went into the
                // incubator; its stop time starts the incubation span.
                var previousPutIncubatorActionBlock = FindPreviousActionBlock(sample.Context.Environment.Job,
                            ActionBlockType.PutIncubator, waitOverlapBeginActionBlock);


                // The next PutIncubator and the next InjectSample after the wait are candidates
                // for the end of incubation; whichever comes first in the job wins.
                ActionBlock nextPutIncubatorActionBlock = FindNextActionBlock(sample.Context.Environment.Job,
                            ActionBlockType.PutIncubator, waitOverlapBeginActionBlock);
                ActionBlock nextInjectionActionBlock = FindNextActionBlock(sample.Context.Environment.Job,
                            ActionBlockType.InjectSample, waitOverlapBeginActionBlock);

                // Both the wait block and a preceding PutIncubator are required; without them no
                // incubation span is logged, but the exposure analysis below still runs.
                if (waitOverlapBeginActionBlock != null && previousPutIncubatorActionBlock != null)
                {
                    var incubationTime = new TimeSpan(0);

                    // When neither end block exists, or only a next PutIncubator exists,
                    // incubationTime stays zero and a zero span is still logged and returned.
                    if (nextPutIncubatorActionBlock != null && nextInjectionActionBlock != null)
                    {
                        int indexOfPutIncubatorAb = sample.Context.Environment.Job.ActionBlocks.IndexOf(nextPutIncubatorActionBlock);
                        int indexOfInjectAb = sample.Context.Environment.Job.ActionBlocks.IndexOf(nextInjectionActionBlock);
                        // Example: previous PutIncubator stops at 10:00:00, next PutIncubator
                        // starts at 10:12:30 and sits before the inject block, giving 12:30,
                        // logged as "12 min. 30 s.".
                        if (indexOfPutIncubatorAb < indexOfInjectAb)
                        {
                            incubationTime = nextPutIncubatorActionBlock.ExecutionStartTime -
                                            previousPutIncubatorActionBlock.ExecutionStopTime;
                        }
                        else
                        {
                            incubationTime = nextInjectionActionBlock.ExecutionStartTime -
                                            previousPutIncubatorActionBlock.ExecutionStopTime;
                        }
                    }
                    else if (nextInjectionActionBlock != null)
                    {
                        // Only an injection follows the wait, so incubation runs until the
                        // injection starts.
                        incubationTime = nextInjectionActionBlock.ExecutionStartTime -
                                        previousPutIncubatorActionBlock.ExecutionStopTime;
                    }

                    // InvariantCulture keeps the message format independent of the machine's
                    // locale.
                    var incubationMessage = string.Format(CultureInfo.InvariantCulture,
                                                          "Sample incubation time: {0}",
                                                          FormatTimeSpan(incubationTime));

                    logger.Info(incubationMessage);
                    incubationTimes.Add(incubationTime);
                }

                // Collects every put-to-target event that lies before the current WaitOverlap
                // event, in list order; the last one is the vial analyzed as the primary exposure.
                var vialPutToTargetEvents = activityEvents.Where(evnt => evnt.EventName == "TransportVialPutTargetBegin").Where(evnt => activityEvents.IndexOf(evnt) < indexOfWaitOverlapEvent).ToList();
                var lastVialPutToTargetEvent = vialPutToTargetEvents.LastOrDefault(evnt => evnt.EventName == "TransportVialPutTargetBegin"); // last TransportVialPutTargetBegin

                // Without a put-to-target event, or without ObjectId or TargetName arguments, no
                // exposure is computed for this WaitOverlap event.
                if (lastVialPutToTargetEvent != null)
                {
                    var vialIdArgument =
                        lastVialPutToTargetEvent.EventArguments.FirstOrDefault(
                                arg => arg.Name == "ObjectId");

                    if (vialIdArgument != null)
                    {
                        vialObjectId = vialIdArgument.Value;

                        var targetNameArgument =
                            lastVialPutToTargetEvent.EventArguments.FirstOrDefault(
                                arg => arg.Name == "TargetName");

                        if (targetNameArgument != null)
                        {
                            var targetName = targetNameArgument.Value;

                            // calculate 2nd vial exposure time 

                            var vialExposureToIncubatorEnd = lastVialPutToTargetEvent.TimeStamp;

                            // The exposure end starts as the put timestamp itself, so if no end
                            // event replaces it the span is zero and is not added.
                            var adsorbBeginEvents = activityEvents.Where(evnt => evnt.EventName == "SpmeAdsorbBegin");

                            // The presence of any SpmeAdsorbBegin event in the whole list selects
                            // the SPME path for the end event; otherwise the penetrate/aspirate
                            // path is used.
                            if (adsorbBeginEvents.Count() > 0) // end event is SpmeAdsorbBegin
                            {
                                // The end is the first SpmeAdsorbBegin after the wait that carries
                                // the vial's ObjectId in any argument value, regardless of
                                // argument name.
                                var activityEventRemoveSpme =
                                        adsorbBeginEvents.Where(evnt => activityEvents.IndexOf(evnt) > indexOfWaitOverlapEvent).FirstOrDefault(
                                                  evnt => evnt.EventArguments.Any(arg => arg.Value == vialObjectId));

                                // The continue skips to the next WaitOverlap event, so neither
                                // exposure is recorded for this one; the incubation time above was
                                // already added.
                                if (activityEventRemoveSpme != null)
                                    vialExposureToIncubatorEnd = activityEventRemoveSpme.TimeStamp;
                                else
                                    continue; // entered the stir plate, but did not go into the sample (e.g. other sample targeted the stir plate)
                            }
                            else
                            { // end event is Penetrate-A/B-Bottle
                                // Only PenetrateObject events after the wait count; a penetrate of
                                // the same vial before the wait is ignored.
                                var penetrateEventsAfterWaitoverlapp = activityEvents.Where(evnt => evnt.EventName == "PenetrateObject")
                                    .Where(evnt => activityEvents.IndexOf(evnt) > indexOfWaitOverlapEvent);

                                // Matching is on any argument value equal to the ObjectId, so the
                                // argument's name does not matter.
                                var activityEventPenetrateAB = penetrateEventsAfterWaitoverlapp.FirstOrDefault(
                                  evnt => evnt.EventName == "PenetrateObject" && evnt.EventArguments.Any(arg => arg.Value == vialObjectId));

                                if (activityEventPenetrateAB == null)
                                    continue;

                                var indexOfPenetrate = activityEvents.IndexOf(activityEventPenetrateAB);

                                // The aspirate search starts after the penetrate's position, so an
                                // AspirateBegin before the penetrate is never taken as the end.
                                var aspirateEvents = activityEvents.Where(evnt => evnt.EventName == "AspirateBegin");

                                var activityEventPenetrateAspirate = aspirateEvents.Where(evnt => activityEvents.IndexOf(evnt) > indexOfPenetrate).FirstOrDefault(
                                  evnt => evnt.EventName == "AspirateBegin");

                                // If the vial was penetrated but nothing was aspirated afterwards,
                                // the whole exposure analysis for this WaitOverlap event is
                                // dropped.
                                if (activityEventPenetrateAspirate == null)
                                    continue;
                                else
                                    vialExposureToIncubatorEnd = activityEventPenetrateAspirate.TimeStamp;

                                // An earlier put-to-target means a second vial is also measured,
                                // from its put time to the first AspirateBegin after its own
                                // penetrate. This runs once; each break below ends only the
                                // second vial's part, so the last vial's exposure still follows.
                                while (vialPutToTargetEvents.Count() > 1)
                                {
                                    //find second to last vialPutToTargetEvent
                                    var idx = vialPutToTargetEvents.IndexOf(lastVialPutToTargetEvent);
                                    // lastVialPutToTargetEvent was taken with LastOrDefault from
                                    // this same list, so idx is the final index and idx - 1
                                    // selects the put event just before it.
                                    var eventSecondToLastPutToTarget = vialPutToTargetEvents.ElementAtOrDefault(idx - 1);

                                    if (eventSecondToLastPutToTarget == null)
                                        break;

                                    var argObjectId = eventSecondToLastPutToTarget.EventArguments.FirstOrDefault(
                                              arg => arg.Name == "ObjectId");

                                    if (argObjectId == null)
                                        break;

                                    var vialObjectIdSecond = argObjectId.Value;

                                    var argTargetName = eventSecondToLastPutToTarget.EventArguments.FirstOrDefault(
                                             arg => arg.Name == "TargetName");

                                    if (argTargetName == null)
                                        break;

                                    var targetNameSecond = argTargetName.Value;

                                    var putToTargetSecondTimestamp = eventSecondToLastPutToTarget.TimeStamp;

                                    // The search reuses the after-the-wait penetrate events, so
                                    // the second vial is only measured if it is penetrated after
                                    // the wait.
                                    var activityEventPenetrateForSecond = penetrateEventsAfterWaitoverlapp.FirstOrDefault(
                                              evnt => evnt.EventName == "PenetrateObject" && evnt.EventArguments.Any(arg => arg.Value == vialObjectIdSecond));

                                    if (activityEventPenetrateForSecond == null) // skip targets that are not penetrated like e.g. stir plate, shaker or other
                                        break;

                                    // The second vial's end is the first AspirateBegin after its
                                    // own penetrate, which may differ from the one used for the
                                    // last vial.
                                    int activityEventPenetrateIndex = activityEvents.IndexOf(activityEventPenetrateForSecond);

                                    var activityEventPenetrateAspirateBefore =
                                        aspirateEvents.Where(evnt => activityEvents.IndexOf(evnt) > activityEventPenetrateIndex).FirstOrDefault(
                                                evnt => evnt.EventName == "AspirateBegin");

                                    if (activityEventPenetrateAspirateBefore == null)
                                        break;

                                    // Example: second vial put at 10:00:05, aspirate at 10:03:20,
                                    // giving 3:15, logged as "03 min. 15 s.".
                                    var secondExposureTime = activityEventPenetrateAspirateBefore.TimeStamp - putToTargetSecondTimestamp;

                                    // Zero or negative spans, for example from out-of-order
                                    // timestamps, are neither returned nor logged.
                                    if (secondExposureTime.TotalSeconds > 0)
                                    {
                                        incubationTimes.Add(secondExposureTime);

                                        // The format places the time ({1}) before the target name
                                        // ({0}), matching the primary exposure message below.
                                        var message = string.Format(CultureInfo.InvariantCulture,
                                                            "Sample exposure time of 2nd vial: {1} in {0}", targetNameSecond,
                                                            FormatTimeSpan(secondExposureTime));

                                        logger.Info(message);
                                    }

                                    break;
                                }
                            }

                            // On the SPME path this measures from put to adsorb begin; on the
                            // penetrate path, from put to the first aspirate after the vial's
                            // penetrate.
                            var vialExposureTime = vialExposureToIncubatorEnd - lastVialPutToTargetEvent.TimeStamp;

                            // Spans of zero or less are dropped, which includes the case where no
                            // end event replaced the initial put timestamp.
                            if (vialExposureTime.TotalSeconds > 0)
                            {
                                incubationTimes.Add(vialExposureTime);

                                var message = string.Format(CultureInfo.InvariantCulture,
                                                            "Sample exposure time: {1} in {0}", targetName,
                                                            FormatTimeSpan(vialExposureTime));

                                logger.Info(message);
                            }
                        }
                    }
                }

            }

            // An empty list means nothing could be measured; callers cannot tell which
            // precondition failed except through the Trace messages.
            return incubationTimes;
        }

        /// <summary>
        /// Writes each event's ToString output at Debug level, one line per event, in list order.
        /// </summary>
        private static void LogAllActivityEvents(IEnumerable<ActivityEventData> activityEvents)
        {
            // Returns without enumerating the events when Debug output is off.
            if (!logger.IsDebugEnabled)
                return;

            foreach (var activityEvent in activityEvents)
            {
                logger.Debug(string.Format("ActivityEvent {0}", activityEvent));
            }
        }

        #region Analyze GC Axi "InjectedToRead" time
        /// <summary>
        /// Logs every signal event of the run at Info level, then logs the injected-to-ready span
        /// when all lookups succeed; on any missing piece it returns silently.
        /// </summary>
        public void LogInjectedToReadyTime(ISample sample)
        {
            // 1) Query events between injection start and injection stop.
            var context = sample.Context;
            // The signal query covers the whole run, not only the injection window; the window is
            // applied later when choosing the injected event.
            DateTime startOfRun = context.ExecutionStartTime;
            DateTime endOfRun = context.ExecutionEndTime;

            var injectAB = sample.Context.Environment.Job.ActionBlocks.FirstOrDefault(
                    actionblock => actionblock.Type == ActionBlockType.InjectSample);

            if (injectAB == null)
                return;

            DateTime injectStart = injectAB.ExecutionStartTime;
            DateTime injectEnd = injectAB.ExecutionStopTime;

            // Sorting by timestamp lets the ready search below scan forward in time from the
            // injected event.
            List<SignalEvent> events = signalEventCollector.GetEvents(startOfRun, endOfRun).ToList();
            // List.Sort is not stable, so events with equal timestamps may end up in any relative
            // order.
            events.Sort(CompareSignalEventByTimeStamp);

            foreach (var evnt in events)
            {
                // The reference carries only the event's ObjectId; the two "unknown" values are
                // passed as given for the other reference fields.
                IMachineObjectData obj = machineLayerAccess.GetMachineObject(MachineObjectReference.FromObject("unknown", "unknown", evnt.ObjectId));
                var msg = string.Format("Signal event {0} | {1} | {2}", evnt.ObjectId, evnt.Timestamp, obj.Name);
                logger.Info(msg);
            }

            // 2) detect the signal associated to injection
            MachineObjectReference associatedInjectedSignal = GetAssociatedInjectedSignal(sample);
            // The injected and ready references come from parameters of the machine object named
            // by the sample's client role.
            if (associatedInjectedSignal == null)
                return;

            // 3) detect the signal associated to ready
            MachineObjectReference associatedReadySignal = GetAssociatedReadySignal(sample);
            if (associatedReadySignal == null)
                return;

            // 4) find the injected signal event associated to the injection
            // its time stamp denotes the beginning of the injection
            IEnumerable<SignalEvent> injectAssociatedEvents = events.Where(signal => signal.ObjectId == associatedInjectedSignal.ObjectId);
            // With no injected events at all the method returns; if some exist but none fall in
            // the injection window, nothing is logged either.
            if (injectAssociatedEvents.Count() == 0)
                return;
            // The window is inclusive at both ends, and the earliest matching event in time order
            // is taken.
            SignalEvent injectAssociatedEvent = injectAssociatedEvents.FirstOrDefault(signalEvent => injectStart <= signalEvent.Timestamp && signalEvent.Timestamp <= injectEnd);

            if (injectAssociatedEvent != null)
            {
                // 5) find the ready signal event associated to the ready
                // its time stamp denotes the end of the injection
                int injectSignalEventIndex = events.IndexOf(injectAssociatedEvent);
                // The search starts at the injected event's own index, so if both signals share an
                // ObjectId the injected event itself matches and the span is zero.
                int readyIndex = events.FindIndex(injectSignalEventIndex, signalEvent => signalEvent.ObjectId == associatedReadySignal.ObjectId);
                // FindIndex returns -1 when no ready event follows, which this range check
                // rejects.
                if (0 <= readyIndex && readyIndex < events.Count)
                {
                    // Example: injected at 10:00:02 and ready at 10:04:32 gives 4:30, logged as
                    // "04 min. 30 s.".
                    TimeSpan injectedToReady = events[readyIndex].Timestamp - injectAssociatedEvent.Timestamp;

                    string injectedToReadyMessage = string.Format(CultureInfo.InvariantCulture,
                                                            "GC Injected-to-Ready time: {0}",
                                                            FormatTimeSpan(injectedToReady));

                    logger.Info(injectedToReadyMessage);
                }
            }
        }

        /// <summary>
        /// Same search as LogInjectedToReadyTime without logging, returning TimeSpan.Zero whenever
        /// a step fails, so zero covers both "not found" and a real zero span.
        /// </summary>
        public TimeSpan GetInjectedToReadyTime(ISample sample)
        {
            TimeSpan injectedToReady = TimeSpan.Zero;

            // 1) Query events between injection start and injection stop.
            var context = sample.Context;
            DateTime startOfRun = context.ExecutionStartTime;
            DateTime endOfRun = context.ExecutionEndTime;

            var injectAB = sample.Context.Environment.Job.ActionBlocks.FirstOrDefault(
                    actionblock => actionblock.Type == ActionBlockType.InjectSample);

            // Jobs without an InjectSample block fall back to the first PrepAhead block for the
            // injection window.
            if (injectAB == null)
                injectAB = sample.Context.Environment.Job.ActionBlocks.FirstOrDefault(
                    actionblock => actionblock.Type == ActionBlockType.PrepAhead);

            if (injectAB == null)
                return injectedToReady;

            DateTime injectStart = injectAB.ExecutionStartTime;
            DateTime injectEnd = injectAB.ExecutionStopTime;

            List<SignalEvent> events = signalEventCollector.GetEvents(startOfRun, endOfRun).ToList();
            events.Sort(CompareSignalEventByTimeStamp);

            // 2) detect the signal associated to injection
            MachineObjectReference associatedInjectedSignal = GetAssociatedInjectedSignal(sample);
            if (associatedInjectedSignal == null)
                return injectedToReady;

            // 3) detect the signal associated to ready
            MachineObjectReference associatedReadySignal = GetAssociatedReadySignal(sample);
            if (associatedReadySignal == null)
                return injectedToReady;

            // 4) find the injected signal event associated to the injection
            // its time stamp denotes the beginning of the injection
            IEnumerable<SignalEvent> injectAssociatedEvents = events.Where(signal => signal.ObjectId == associatedInjectedSignal.ObjectId);
            // Any and the FirstOrDefault below enumerate the same lazy filter separately; both
            // read the same sorted list.
            if (!injectAssociatedEvents.Any())
                return injectedToReady;

            SignalEvent injectAssociatedEvent = injectAssociatedEvents.FirstOrDefault(signalEvent => injectStart <= signalEvent.Timestamp && signalEvent.Timestamp <= injectEnd);

            if (injectAssociatedEvent != null)
            {
                // 5) find the ready signal event associated to the ready
                // its time stamp denotes the end of the injection
                int injectSignalEventIndex = events.IndexOf(injectAssociatedEvent);
                int readyIndex = events.FindIndex(injectSignalEventIndex, signalEvent => signalEvent.ObjectId == associatedReadySignal.ObjectId);

                // A ready event must follow the injected event in time order, otherwise the zero
                // default is returned.
                if (0 <= readyIndex && readyIndex < events.Count)
                    injectedToReady = events[readyIndex].Timestamp - injectAssociatedEvent.Timestamp;
            }

            return injectedToReady;
        }

        /// <summary>
        /// Reads the "Injected" parameter of the client-role machine object; returns null if that
        /// object, the parameter or a MachineObjectReference value is missing.
        /// </summary>
        internal MachineObjectReference GetAssociatedInjectedSignal(ISample sample)
        {
            MachineObjectReference injectedRef = null;
            IMachineObjectData csMachineObject = GetCsFromSample(sample);

            if (csMachineObject == null)
                return null;

            IParameter injectedParameter = MachineObjectHelper.GetParameter("Injected", csMachineObject);

            // The as cast yields null for a value of any other type, so a wrongly typed parameter
            // behaves like a missing one.
            if (injectedParameter != null)
                injectedRef = injectedParameter.Value as MachineObjectReference;

            return injectedRef;
        }

        /// <summary>
        /// Same lookup as GetAssociatedInjectedSignal for the "Ready" parameter, with the same null
        /// outcomes.
        /// </summary>
        internal MachineObjectReference GetAssociatedReadySignal(ISample sample)
        {
            MachineObjectReference readyRef = null;
            IMachineObjectData csMachineObject = GetCsFromSample(sample);

            if (csMachineObject == null)
                return null;

            IParameter readyParameter = MachineObjectHelper.GetParameter("Ready", csMachineObject);

            if (readyParameter != null)
                readyRef = readyParameter.Value as MachineObjectReference;

            return readyRef;
        }

        /// <summary>
        /// Resolves the machine object whose name equals the sample's client role name.
        /// </summary>
        private IMachineObjectData GetCsFromSample(ISample sample)
        {
            // A null or empty role name returns null without querying the machine layer.
            if (string.IsNullOrEmpty(sample.Context.ClientRoleName))
                return null;

            return machineLayerAccess.GetMachineObjectByName(sample.Context.ClientRoleName);
        }

        #endregion
        /// <summary>
        /// Dumps the session's activity events at Debug level, each followed by its arguments as
        /// indented name/value lines.
        /// </summary>
        internal void LogActivityEventTable(ISample sample)
        {
            if (!logger.IsDebugEnabled)
                return;

            // Reads events from the sample's activity session rather than from a passed list, so
            // it can run independently of LogIncubationTime.
            IEnumerable<ActivityEventData> events = sample.Context.Environment.ActivitySession.GetActivityEvents();

            logger.Debug("Activity Event Table for sample scope " + sample.Context.Environment.ActivitySession.ScopeId);

            foreach (ActivityEventData evnt in events)
            {
                // The format shows time of day to the millisecond and omits the date.
                logger.Debug(evnt.TimeStamp.ToString("HH:mm:ss.fff") + ": " + evnt.EventName);

                // Events without an argument collection print only their time and name.
                if (evnt.EventArguments != null)
                {
                    foreach (ActivityEventArgumentData arg in evnt.EventArguments)
                    {
                        logger.Debug(" - " + arg.Name + ": " + arg.Value);
                    }
                }
            }

        }

        /// <summary>
        /// finds the preceeding actionblock of a certain type in the job before the actionblock with the specified index.
        /// Returns the first actionblock of that type.
        /// Returns null if the action block of type is not found.
        /// </summary>
        private static ActionBlock FindPreviousActionBlock(Job job, ActionBlockType actionBlockType, ActionBlock actionBlock)
        {
            // Walks backwards from the block just before the given one, so the match is the
            // nearest preceding block of that type.
            int actionBlockIndex = job.ActionBlocks.IndexOf(actionBlock);

            // Index -1 (block not in the job, including null) or 0 (first block) leaves nothing
            // before it, so null is returned.
            if (actionBlockIndex <= 0)
                return null;

            ActionBlock returnActionBlock = null;
            // Example: for blocks [PutIncubator, Move, WaitOverlapped], the start index is 2; the
            // scan checks 1, then 0, and returns the block at 0.
            for (int i = actionBlockIndex - 1; i >= 0; i--)
            {
                if (job.ActionBlocks[i].Type == actionBlockType)
                {
                    returnActionBlock = job.ActionBlocks[i];
                    break;
                }
            }

            return returnActionBlock;
        }
        /// <summary>
        /// finds the ActionBlock of the specified type of the next ActionBlocks in the job.
        /// Returns null, if the specified action block type cannot be found after this action block index.
        /// </summary>
        public static ActionBlock FindNextActionBlock(Job job, ActionBlockType actionBlockType,
                ActionBlock actionBlock)
        {
            // IndexOf returns -1 for a block not in the job; the scan then starts at 0 and
            // searches the whole job.
            int actionBlockIndex = job.ActionBlocks.IndexOf(actionBlock);

            // A block in last position has no successors; for an empty job, -1 >= -1 also returns
            // null here.
            if (actionBlockIndex >= job.ActionBlocks.Count - 1)
                return null;

            ActionBlock returnActionBlock = null;
            // Example: for [WaitOverlapped, Move, InjectSample, PutIncubator], searching for
            // PutIncubator from index 0 scans 1 and 2 and returns index 3.
            for (int i = actionBlockIndex + 1; i < job.ActionBlocks.Count; i++)
            {
                if (job.ActionBlocks[i].Type == actionBlockType)
                {
                    returnActionBlock = job.ActionBlocks[i];
                    break;
                }
            }

            return returnActionBlock;
        }

        /// <summary>
        /// Orders signal events by ascending timestamp for List.Sort.
        /// </summary>
        private static int CompareSignalEventByTimeStamp(SignalEvent event1, SignalEvent event2)
        {
            return event1.Timestamp.CompareTo(event2.Timestamp);
        }
        /// <summary>
        /// Builds the most compact readable form: hours, minutes and seconds with two-digit fields;
        /// minutes and seconds; or bare seconds. Milliseconds are always dropped.
        /// </summary>
        private static string FormatTimeSpan(TimeSpan timespan)
        {
            // Days are folded into hours, so 1 day 2 h 5 min 7 s gives "26 hour(s) 05 min. 07 s.".
            if (timespan.Hours + timespan.Days * 24 > 0)
            {
                return string.Format("{0:D2} hour(s) {1:D2} min. {2:D2} s.", timespan.Hours + timespan.Days * 24, timespan.Minutes, timespan.Seconds);
            }
            // Example: 3 min 5 s gives "03 min. 05 s."; the components of a negative span are
            // negative, so such spans skip both this form and the hours form.
            if (timespan.Minutes > 0)
            {
                return string.Format("{0:D2} min. {1:D2} s.", timespan.Minutes, timespan.Seconds);
            }
            // Seconds are not padded here, so 7 seconds gives "7s." and a zero span gives "0s.".
            return string.Format("{0}s.", timespan.Seconds);
        }
        #endregion
    }
}
