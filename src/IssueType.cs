namespace Telbezo.Palplus.SampleLibrary
{
    /// <summary>
    /// The kind of an <see cref="IssueLoggerEntry"/>.
    /// </summary>
    public enum IssueType
    {
        Error,
        Warning
    }
}
