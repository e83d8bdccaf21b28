using Telbezo.Palplus.SampleLibrary.Implementation;

namespace Telbezo.Palplus.SampleLibrary.Visitors
{
    /// <summary>Runs deferred calls (Invoke in scripts) when their signal or time comes.</summary>
    public interface IActivityScheduler
    {
        void Add(IAsyncCall asyncCall);
    }
}
