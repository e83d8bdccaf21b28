/*
 * Robot resource with a single position that carries a RobotResources identification alongside the
 * base locking and time-slot behaviour.
 */
using Telbezo.Palplus.Base;
using Telbezo.Palplus.SampleLibrary.TimingInformation;
using NLog;

namespace Telbezo.Palplus.SampleLibrary.Resources
{
    public class RobotArm : Resource
    {
        public RobotArm(string name, RobotResources identification) : base(name, ResourceType.Robot)
        {
            this.Identification = identification;
        }

        public RobotResources Identification { get; private set; }
    }
}
