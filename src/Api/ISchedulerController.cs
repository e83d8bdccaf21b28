namespace Telbezo.Palplus.SampleLibrary.Api
{
    /// <summary>The scheduler that drives the samples, as a sample sees it.</summary>
    public interface ISchedulerController
    {
        IFakeInjectionController FakeInjection { get; }
        IResourceAccess ResourceAccess { get; }
    }
}
