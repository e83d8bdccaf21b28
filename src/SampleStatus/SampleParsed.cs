/*
 * Status object for a validated sample that is waiting to run; it is entered from Queued through
 * Validated. Execute moves it to Running, Abort to Deleted and ValidationTimeError to Refused.
 * Enqueue, Validated, EndExecution and ExecutionTimeError throw PalIllegalStateException.
 */
using System.Globalization;

namespace Telbezo.Palplus.SampleLibrary.SampleStatus
{
    public class SampleParsed : SampleStatusBase
    {
        public SampleParsed(ISample sample)
            : base(sample, SampleState.Parsed)
        {
        }

        public override void Enqueue()
        {
            ThrowIllegalStateException(string.Format(CultureInfo.InvariantCulture, "Cannot enqueue sample '{1}' in state '{0}'.", Sample.State, Sample.SampleId));
        }

        public override void Abort()
        {
            // Execution has not started yet, so an abort here deletes the sample instead of
            // marking it Aborted.
            Sample.ChangeStatus(new SampleDeleted(Sample));
        }

        public override void Validated()
        {
            ThrowIllegalStateException(string.Format(CultureInfo.InvariantCulture, "Cannot validate sample '{1}' in state '{0}'.", Sample.State, Sample.SampleId));
        }

        public override void ValidationTimeError()
        {
            // A validation time error can still arrive after parsing, and it refuses the sample.
            Sample.ChangeStatus(new SampleRefused(Sample));
        }

        public override void Execute()
        {
            // Parsed is the only state whose Execute leads to Running.
            Sample.ChangeStatus(new SampleRunning(Sample));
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
