namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    /// <summary>The context a procedure module is parsed and validated in.</summary>
    public interface IProcedureContext
    {
    }
}
