namespace Telbezo.Palplus.SampleLibrary.TimingInformation
{
    /// <summary>The kind of resource an action block is scheduled on.</summary>
    public enum ResourceType
    {
        Other,
        Robot,
        Analyzer,
        OverlappingResource
    }
}
