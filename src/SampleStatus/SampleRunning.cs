/*
 * Status object for a sample under execution; it is entered from Parsed through Execute. It has
 * three exits: EndExecution to Done, ExecutionTimeError to Error and Abort to Aborted. Enqueue,
 * Validated, ValidationTimeError and Execute throw PalIllegalStateException.
 */
using System.Globalization;

namespace Telbezo.Palplus.SampleLibrary.SampleStatus
{
    public class SampleRunning : SampleStatusBase
    {
        public SampleRunning(ISample sample)
            : base(sample, SampleState.Running)
        {
        }

        public override void Enqueue()
        {
            ThrowIllegalStateException(string.Format(CultureInfo.InvariantCulture, "Cannot enqueue sample '{1}' in state '{0}'.", Sample.State, Sample.SampleId));
        }

        public override void Abort()
        {
            // Aborted is reached only from here, so only a sample that started running ends up
            // Aborted rather than Deleted.
            Sample.ChangeStatus(new SampleAborted(Sample));
        }

        public override void Validated()
        {
            ThrowIllegalStateException(string.Format(CultureInfo.InvariantCulture, "Cannot validate sample '{1}' in state '{0}'.", Sample.State, Sample.SampleId));
        }

        public override void ValidationTimeError()
        {
            ThrowIllegalStateException(string.Format(CultureInfo.InvariantCulture, "Illegal validation time error transition in sample '{1}' in state '{0}'.", Sample.State, Sample.SampleId));
        }

        public override void Execute()
        {
            // A second Execute on a running sample is rejected instead of restarting it.
            ThrowIllegalStateException(string.Format(CultureInfo.InvariantCulture, "Cannot execute sample '{1}' in state '{0}'.", Sample.State, Sample.SampleId));
        }

        public override void EndExecution()
        {
            Sample.ChangeStatus(new SampleDone(Sample));
        }

        public override void ExecutionTimeError()
        {
            Sample.ChangeStatus(new SampleError(Sample));
        }
    }
}
