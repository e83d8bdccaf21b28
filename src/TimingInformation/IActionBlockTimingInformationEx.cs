namespace Telbezo.Palplus.SampleLibrary.TimingInformation
{
    /// <summary>Timing of one action block as the timing calculation hands it out.</summary>
    public interface IActionBlockTimingInformationEx : IActionBlockTimingInformation
    {
    }
}
