/*
 * Status object for a sample whose execution failed; it is entered from Running through
 * ExecutionTimeError. All seven triggers, Abort included, throw PalIllegalStateException, so
 * unlike a Done sample an errored one cannot even be aborted silently.
 */
using System.Globalization;

namespace Telbezo.Palplus.SampleLibrary.SampleStatus
{
    public class SampleError : SampleStatusBase
    {
        public SampleError(ISample sample)
            : base(sample, SampleState.Error)
        {
        }

        public override void Enqueue()
        {
            // Messages fill {1} with the SampleId and {0} with the current State, using the
            // invariant culture.
            ThrowIllegalStateException(string.Format(CultureInfo.InvariantCulture, "Cannot enqueue sample '{1}' in state '{0}'.", Sample.State, Sample.SampleId));
        }

        public override void Abort()
        {
            // Abort throws here, whereas Deleted, Done and Refused accept it as a no-op, so
            // callers must be ready for PalIllegalStateException from an errored sample.
            ThrowIllegalStateException(string.Format(CultureInfo.InvariantCulture, "Cannot abort sample '{1}' in state '{0}'.", Sample.State, Sample.SampleId));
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
            ThrowIllegalStateException(string.Format(CultureInfo.InvariantCulture, "Cannot execute sample '{1}' in state '{0}'.", Sample.State, Sample.SampleId));
        }

        public override void EndExecution()
        {
            ThrowIllegalStateException(string.Format(CultureInfo.InvariantCulture, "Cannot end execution in sample '{1}' in state '{0}'.", Sample.State, Sample.SampleId));
        }

        public override void ExecutionTimeError()
        {
            // A second execution error is not absorbed; it is rejected like any other trigger.
            ThrowIllegalStateException(string.Format(CultureInfo.InvariantCulture, "Illegal execution time error in sample '{1}' in state '{0}'.", Sample.State, Sample.SampleId));
        }
    }
}
