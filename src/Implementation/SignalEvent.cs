using System;

namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    /// <summary>
    /// A signal of the machine that came on, and when.
    /// </summary>
    public class SignalEvent
    {
        public SignalEvent(Guid objectId, DateTime timestamp)
        {
            ObjectId = objectId;
            Timestamp = timestamp;
        }

        public Guid ObjectId { get; private set; }
        public DateTime Timestamp { get; private set; }
    }
}
