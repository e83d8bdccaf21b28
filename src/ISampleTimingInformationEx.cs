using System.Collections.Generic;
using Telbezo.Palplus.SampleLibrary.TimingInformation;

namespace Telbezo.Palplus.SampleLibrary
{
    /// <summary>Timing of one sample as the timing calculation hands it out.</summary>
    public interface ISampleTimingInformationEx
    {
        IList<IActionBlockTimingInformationEx> ActionBlocks { get; }
    }
}
