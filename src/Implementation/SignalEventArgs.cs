/*
 * Carries one machine signal event to handlers of a publisher's SignalEventOccured event.
 */
using System;

namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    public class SignalEventArgs : EventArgs
    {
        public SignalEventArgs(SignalEvent signalEvent)
        {
            SignalEvent = signalEvent;
        }

        public SignalEvent SignalEvent { get; private set; }
    }
}
