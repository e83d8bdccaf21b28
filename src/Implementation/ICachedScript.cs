namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    /// <summary>A parsed script kept in the script cache under its hash value.</summary>
    public interface ICachedScript
    {
        string HashValue { get; }
    }
}
