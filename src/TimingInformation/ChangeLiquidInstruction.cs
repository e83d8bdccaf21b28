namespace Telbezo.Palplus.SampleLibrary.TimingInformation
{
    /// <summary>A change of liquid: it takes no time of its own and only keeps its place.</summary>
    internal sealed class ChangeLiquidInstruction : SchedulingInstruction
    {
        internal ChangeLiquidInstruction()
            : base("ChangeLiquid")
        {
        }

        public override ISchedulingInstruction Clone()
        {
            return (ChangeLiquidInstruction)MemberwiseClone();
        }
    }
}
