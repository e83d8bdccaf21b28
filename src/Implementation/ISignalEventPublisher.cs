using System;

namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    /// <summary>
    /// Tells of each machine signal as it comes on.
    /// </summary>
    public interface ISignalEventPublisher
    {
        event EventHandler<SignalEventArgs> SignalEventOccured;
    }
}
