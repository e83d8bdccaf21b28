using Telbezo.Palplus.SampleLibrary.TimingInformation;

namespace Telbezo.Palplus.SampleLibrary
{
    /// <summary>One step of a sample's timing, as the timing calculators read it.</summary>
    public interface ISchedulingInstruction
    {
        string Name { get; }
        TimingInfo TimingInfo { get; set; }
        ISchedulingInstruction Clone();
    }
}
