namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree.Helper
{
    /// <summary>
    /// A span of script text: lines and columns count from 1, the end column is the one after the
    /// last character.
    /// </summary>
    public interface ISourceBounds
    {
        int StartLine { get; }
        int StartColumn { get; }
        int EndLine { get; }
        int EndColumn { get; }
    }
}
