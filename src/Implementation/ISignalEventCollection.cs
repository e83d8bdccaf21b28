using System;
using System.Collections.Generic;

namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    /// <summary>
    /// The machine signals that came on, kept for looking back at a run.
    /// </summary>
    public interface ISignalEventCollection
    {
        /// <summary>The events from start to end, both included.</summary>
        IEnumerable<SignalEvent> GetEvents(DateTime start, DateTime end);
    }
}
