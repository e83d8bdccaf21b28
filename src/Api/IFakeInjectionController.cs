namespace Telbezo.Palplus.SampleLibrary.Api
{
    /// <summary>Does a fake injection for a sample whose injection failed.</summary>
    public interface IFakeInjectionController
    {
        bool DoFakeInjectionAtAppropriateTime(ISampleContext sampleContext);
    }
}
