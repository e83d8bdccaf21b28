namespace Telbezo.Palplus.SampleLibrary.TimingInformation
{
    /// <summary>
    /// Life of an action block: Pending until executed, Running while its resource is locked,
    /// Finished when it released the resource, Done when the scheduler has closed it.
    /// </summary>
    public enum ActionBlockState
    {
        Pending,
        Running,
        Finished,
        Done
    }
}
