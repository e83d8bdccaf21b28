namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// A statement.
    /// </summary>
    public abstract class Statement : Node
    {
    }
}
