namespace Telbezo.Palplus.SampleLibrary.TimingInformation
{
    /// <summary>Where a sample's timing information comes from.</summary>
    public enum TimingInfoSource
    {
        Calculated,
        Measured
    }
}
