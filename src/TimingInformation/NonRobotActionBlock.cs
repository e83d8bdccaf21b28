namespace Telbezo.Palplus.SampleLibrary.TimingInformation
{
    /// <summary>Base of the blocks that occupy a resource other than the robot.</summary>
    public abstract class NonRobotActionBlock : ActionBlock
    {
    }
}
