namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// The calls that steer overlapped execution.
    /// </summary>
    public enum OverlapToken
    {
        Allocate,
        Release,
        WaitOverlap,
        SetBusy
    }
}
