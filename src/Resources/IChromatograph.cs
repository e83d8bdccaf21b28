using Telbezo.Palplus.Base;

namespace Telbezo.Palplus.SampleLibrary.Resources
{
    /// <summary>
    /// A chromatograph as the sample sees it: ready or not, and the signal that tells it.
    /// </summary>
    public interface IChromatograph
    {
        bool IsReady { get; }
        MachineObjectReference Ready { get; }
    }
}
