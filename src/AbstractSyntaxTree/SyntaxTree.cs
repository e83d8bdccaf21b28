namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// Holds the root of a parsed script; disposing lets the tree go.
    /// </summary>
    public class SyntaxTree : ISyntaxTree
    {
        public Node Root { get; set; }

        public void Dispose()
        {
            this.Root = null;
        }
    }
}
