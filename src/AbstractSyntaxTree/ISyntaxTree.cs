using System;

namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// A parsed script.
    /// </summary>
    public interface ISyntaxTree : IDisposable
    {
        Node Root { get; }
    }
}
