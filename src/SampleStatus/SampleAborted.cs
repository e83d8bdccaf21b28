/*
 * Status object for a sample in the Aborted state; it answers all seven lifecycle triggers by
 * throwing PalIllegalStateException, so an aborted sample has no further transitions. Unlike
 * Deleted, Done and Refused, even a repeated Abort throws here.
 */
using System.Globalization;

namespace Telbezo.Palplus.SampleLibrary.SampleStatus
{
    public class SampleAborted : SampleStatusBase
    {
        public SampleAborted(ISample sample)
            : base(sample, SampleState.Aborted)
        {
        }

        public override void Enqueue()
        {
            // The format arguments are reversed: {1} takes the SampleId and {0} the sample's
            // current State, and the invariant culture keeps the text independent of the thread's
            // culture.
            ThrowIllegalStateException(string.Format(CultureInfo.InvariantCulture, "Cannot enqueue sample '{1}' in state '{0}'.", Sample.State, Sample.SampleId));
        }

        public override void Abort()
        {
            // A second abort is rejected rather than ignored.
            ThrowIllegalStateException(string.Format(CultureInfo.InvariantCulture, "Cannot abort sample '{1}'  in state '{0}'.", Sample.State, Sample.SampleId));
        }

        public override void Validated()
        {
            ThrowIllegalStateException(string.Format(CultureInfo.InvariantCulture, "Cannot validate sample '{1}'  in state '{0}'.", Sample.State, Sample.SampleId));
        }

        public override void ValidationTimeError()
        {
            // The validation and execution error triggers are rejected as well, since no trigger
            // leads out of this state.
            ThrowIllegalStateException(string.Format(CultureInfo.InvariantCulture, "Illegal validation time error transition in sample '{1}'  in state '{0}'.", Sample.State, Sample.SampleId));
        }

        public override void Execute()
        {
            ThrowIllegalStateException(string.Format(CultureInfo.InvariantCulture, "Cannot execute sample '{1}'  in state '{0}'.", Sample.State, Sample.SampleId));
        }

        public override void EndExecution()
        {
            ThrowIllegalStateException(string.Format(CultureInfo.InvariantCulture, "Cannot end execution in sample '{1}'  in state '{0}'.", Sample.State, Sample.SampleId));
        }

        public override void ExecutionTimeError()
        {
            ThrowIllegalStateException(string.Format(CultureInfo.InvariantCulture, "Illegal execution time error in sample '{1}' in state '{0}'.", Sample.State, Sample.SampleId));
        }
    }
}
