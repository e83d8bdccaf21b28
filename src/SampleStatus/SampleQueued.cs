/*
 * Status object for a sample waiting for validation; it is entered from Created through Enqueue.
 * Validated moves it to Parsed, ValidationTimeError to Refused and Abort to Deleted. Enqueue,
 * Execute, EndExecution and ExecutionTimeError throw PalIllegalStateException.
 */
using System.Globalization;

namespace Telbezo.Palplus.SampleLibrary.SampleStatus
{
    public class SampleQueued : SampleStatusBase
    {
        public SampleQueued(ISample sample)
            : base(sample, SampleState.Queued)
        {
        }

        public override void Enqueue()
        {
            // A second enqueue is rejected, so a sample passes through the queue at most once.
            ThrowIllegalStateException(string.Format(CultureInfo.InvariantCulture, "Cannot enqueue sample '{1}' in state '{0}'.", Sample.State, Sample.SampleId));
        }

        public override void Abort()
        {
            Sample.ChangeStatus(new SampleDeleted(Sample));
        }

        public override void Validated()
        {
            // Only Queued accepts Validated; the sample then becomes Parsed and can be executed.
            Sample.ChangeStatus(new SampleParsed(Sample));
        }

        public override void ValidationTimeError()
        {
            Sample.ChangeStatus(new SampleRefused(Sample));
        }

        public override void Execute()
        {
            // Execution needs prior validation, so Execute throws here.
            ThrowIllegalStateException(
                string.Format(CultureInfo.InvariantCulture, "Cannot execute sample '{1}' in state '{0}'.", Sample.State, Sample.SampleId));
        }

        public override void EndExecution()
        {
            ThrowIllegalStateException(string.Format(CultureInfo.InvariantCulture, "Cannot end execution in sample '{1}' in state '{0}'.", Sample.State, Sample.SampleId));
        }

        public override void ExecutionTimeError()
        {
            ThrowIllegalStateException(string.Format(CultureInfo.InvariantCulture, "Illegal execution time error in sample '{1}' state '{0}'.", Sample.State, Sample.SampleId));
        }
    }
}
