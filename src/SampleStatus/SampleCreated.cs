/*
 * Status object for a newly created sample. Enqueue moves it to Queued, Abort to Deleted and
 * ValidationTimeError to Refused, each by handing a new status object for the same sample to
 * Sample.ChangeStatus. Validated, Execute, EndExecution and ExecutionTimeError throw
 * PalIllegalStateException.
 */
using System.Globalization;

namespace Telbezo.Palplus.SampleLibrary.SampleStatus
{
    public class SampleCreated : SampleStatusBase
    {
        public SampleCreated(ISample sample)
            : base(sample, SampleState.Created)
        {
        }

        public override void Enqueue()
        {
            Sample.ChangeStatus(new SampleQueued(Sample));
        }

        /// <summary>
        /// Aborting before execution leads to Deleted, not Aborted, which only a running sample
        /// reaches.
        /// </summary>
        public override void Abort()
        {
            Sample.ChangeStatus(new SampleDeleted(Sample));
        }

        public override void Validated()
        {
            // A sample must be queued before it can be validated; Queued is the state that accepts
            // Validated.
            ThrowIllegalStateException(string.Format(CultureInfo.InvariantCulture, "Cannot validate sample '{1}' in state '{0}'.", Sample.State, Sample.SampleId));
        }

        public override void ValidationTimeError()
        {
            Sample.ChangeStatus(new SampleRefused(Sample));
        }

        public override void Execute()
        {
            ThrowIllegalStateException(
                string.Format(CultureInfo.InvariantCulture, "Cannot execute sample '{1}' in state '{0}'.", Sample.State, Sample.SampleId));
        }

        public override void EndExecution()
        {
            ThrowIllegalStateException(string.Format(CultureInfo.InvariantCulture, "Cannot end execution in sample '{1}' in state '{0}'.", Sample.State, Sample.SampleId));
        }

        public override void ExecutionTimeError()
        {
            ThrowIllegalStateException(string.Format(CultureInfo.InvariantCulture, "Illegal execution time error in sample '{1}' in state '{0}'.", Sample.State, Sample.SampleId));
        }
    }
}
