using Telbezo.Palplus.PalPlusApi;

namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    /// <summary>A deferred call: registered with its signal or time, invoked once it is due.</summary>
    public interface IAsyncCall
    {
        string Name { get; }
        void Register(ISignalEventPublisher signalEventPublisher);
        bool IsDue();
        void Invoke(IActivitySession session);
    }
}
