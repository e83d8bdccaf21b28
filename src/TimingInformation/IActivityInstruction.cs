namespace Telbezo.Palplus.SampleLibrary.TimingInformation
{
    /// <summary>Marks an instruction that schedules a machine activity.</summary>
    internal interface IActivityInstruction
    {
    }
}
