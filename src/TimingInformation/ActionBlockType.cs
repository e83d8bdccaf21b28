namespace Telbezo.Palplus.SampleLibrary.TimingInformation
{
    /// <summary>What an action block stands for in a sample's timing.</summary>
    public enum ActionBlockType
    {
        PrepareSample,
        PrepareSampleAhead,
        PrepAhead,
        PutIncubator,
        PutTray,
        InjectSample,
        WaitOverlapped,
        SetBusy
    }
}
