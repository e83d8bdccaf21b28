namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    /// <summary>Something that may wait for a trigger (a ready chromatograph or data system).</summary>
    public interface ITriggerable
    {
        bool HasTrigger();
        bool IsTriggered();
    }
}
