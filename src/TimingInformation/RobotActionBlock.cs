namespace Telbezo.Palplus.SampleLibrary.TimingInformation
{
    using NLog;
    using Telbezo.Palplus.Base;
    using Telbezo.Palplus.Base.Exceptions;

    public class RobotActionBlock : ActionBlock
    {
        /// <summary>
        /// base.Execute sets Running and locks the resource first. A refused or aborted sample
        /// finishes at once, which unlocks the resource without any transfer.
        /// </summary>
        public override void Execute(int tick)
        {
            base.Execute(tick);

            ISample sample = this.AssociatedJob.AssociatedSample;

            // Prevent the sample to be physically transfered at all if the sample has been already aborted or refused before.
            if (sample.State != SampleState.Refused && sample.State != SampleState.Aborted)
            {
                // Let the sample actually begin the execution
                sample.BeginExecute(
                    (asyncResult) =>
                    {
                        // this is the callback after execution finished
                        this.OnActionBlockFinished();
                    }
                );
            }
            else
            {
                this.OnActionBlockFinished();
            }
        }

        /// <summary>
        /// Shallow copy: the clone shares AssignedResource, AssociatedJob and the event handlers
        /// already attached.
        /// </summary>
        public override ActionBlock Clone()
        {
            return (RobotActionBlock)this.MemberwiseClone();
        }
    }
}
