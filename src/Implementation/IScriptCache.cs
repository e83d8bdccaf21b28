namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    /// <summary>The parsed scripts shared between samples, by hash value.</summary>
    public interface IScriptCache
    {
        bool Contains(string hashValue);
    }
}
