using System.Collections.Generic;

namespace Telbezo.Palplus.SampleLibrary.TimingInformation
{
    /// <summary>Timing of one sample: its action blocks.</summary>
    public interface ISampleTimingInformation
    {
        IList<IActionBlockTimingInformation> ActionBlocks { get; }
    }
}
