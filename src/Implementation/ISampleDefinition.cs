namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    /// <summary>The sample (sample list) parameters of a job.</summary>
    public interface ISampleDefinition : IParameterDefinition
    {
    }
}
