namespace Telbezo.Palplus.SampleLibrary.TimingInformation
{
    /// <summary>An instruction that a choice in the script may leave out.</summary>
    internal interface IConditionalInstruction
    {
        bool IsDispensable { get; set; }
    }
}
