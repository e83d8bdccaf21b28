namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    /// <summary>A procedure module's script.</summary>
    public interface IPalProcedure : IPalScript
    {
    }
}
