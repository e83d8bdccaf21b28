namespace Telbezo.Palplus.SampleLibrary.TimingInformation
{
    /// <summary>A shared resource a standard method overlaps on, with the samples it can hold.</summary>
    internal class OverlappingTargetInfo
    {
        public string ResourceName;

        public int CarryingCapacity;
    }
}
