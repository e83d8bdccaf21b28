namespace Telbezo.Palplus.SampleLibrary
{
    /// <summary>
    /// The states of a sample, in the order a run passes them. Done, Error, Aborted, Refused and
    /// Deleted are final.
    /// </summary>
    public enum SampleState
    {
        Created,
        Queued,
        Parsed,
        Running,
        Done,
        Error,
        Aborted,
        Refused,
        Deleted
    }
}
