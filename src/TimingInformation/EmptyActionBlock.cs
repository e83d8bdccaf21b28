namespace Telbezo.Palplus.SampleLibrary.TimingInformation
{
    /// <summary>Stands in for a missing block: starts at 0 and lasts 0.</summary>
    public class EmptyActionBlock : ActionBlock
    {
        public override ActionBlock Clone()
        {
            return (EmptyActionBlock)MemberwiseClone();
        }
    }
}
