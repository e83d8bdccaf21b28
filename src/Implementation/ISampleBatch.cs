namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    /// <summary>The batch of samples a sample belongs to.</summary>
    public interface ISampleBatch
    {
        bool CleaningUp { get; }
        bool IsEmptyBatch { get; }
    }
}
