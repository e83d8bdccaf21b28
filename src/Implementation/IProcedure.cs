namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    /// <summary>A procedure module: its script.</summary>
    public interface IProcedure
    {
        IPalScript Script { get; }
    }
}
