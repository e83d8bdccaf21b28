using System.Collections.Generic;

namespace Telbezo.Palplus.SampleLibrary.TimingInformation
{
    /// <summary>A sample's scheduling instructions in the order the script gives them.</summary>
    internal class Fifo : List<ISchedulingInstruction>
    {
    }
}
