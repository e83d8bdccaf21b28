using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    /// <summary>What parsing and validating a script works in.</summary>
    public interface IContext
    {
        VisitorEnvironment Environment { get; }
    }
}
