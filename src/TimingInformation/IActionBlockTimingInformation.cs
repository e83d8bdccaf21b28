namespace Telbezo.Palplus.SampleLibrary.TimingInformation
{
    /// <summary>Timing of one action block; times in seconds relative to the sample's start.</summary>
    public interface IActionBlockTimingInformation
    {
        ActionBlockType Type { get; }

        int StartTime { get; }

        int Duration { get; }
    }
}
