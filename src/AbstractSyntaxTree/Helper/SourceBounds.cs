namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree.Helper
{
    /// <summary>
    /// A span of script text.
    /// </summary>
    public class SourceBounds : ISourceBounds
    {
        /// <summary>
        /// The bounds of what has no place in the script: line 0, columns 0 to 1.
        /// </summary>
        public static readonly ISourceBounds ZeroBounds = new SourceBounds(0, 0, 0, 1);

        public SourceBounds(int startLine, int startColumn, int endLine, int endColumn)
        {
            this.StartLine = startLine;
            this.StartColumn = startColumn;
            this.EndLine = endLine;
            this.EndColumn = endColumn;
        }

        public int StartLine { get; private set; }
        public int StartColumn { get; private set; }
        public int EndLine { get; private set; }
        public int EndColumn { get; private set; }
    }
}
