namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    /// <summary>What an activity entry is invoked in.</summary>
    public interface IInvokeActivityContext
    {
    }
}
