namespace Telbezo.Palplus.SampleLibrary.Visitors
{
    /// <summary>Whether, and by whom, a run is asked to stop.</summary>
    public enum AbortRequest
    {
        None,
        User,
        Intrinsic
    }
}
