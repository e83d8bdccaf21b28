namespace Telbezo.Palplus.SampleLibrary
{
    /// <summary>A named parameter value handed to a script.</summary>
    public interface IScriptParameter
    {
        string Name { get; }
        object Value { get; }
    }
}
