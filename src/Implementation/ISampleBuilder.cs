namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    /// <summary>A job builder that builds samples.</summary>
    public interface ISampleBuilder : IJobBuilder
    {
    }
}
