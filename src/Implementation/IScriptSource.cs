namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    /// <summary>Where a script's text comes from.</summary>
    public interface IScriptSource
    {
        string EntryPoint { get; }
        byte[] GetHashableData();
    }
}
