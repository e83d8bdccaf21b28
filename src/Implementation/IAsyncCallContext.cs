namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    /// <summary>Where a deferred call runs and logs.</summary>
    public interface IAsyncCallContext
    {
        ILogger ExecutionLogger { get; }
        IMachineLayerAccess MachineAccess { get; }
    }
}
