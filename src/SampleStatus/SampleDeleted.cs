/*
 * Status object for a deleted sample; every trigger except Abort throws PalIllegalStateException,
 * so no transition leaves this state.
 */
using System.Globalization;

namespace Telbezo.Palplus.SampleLibrary.SampleStatus
{
    public class SampleDeleted : SampleStatusBase
    {
        public SampleDeleted(ISample sample)
            : base(sample, SampleState.Deleted)
        {
        }

        public override void Enqueue()
        {
            // Each rejection message puts the SampleId in {1} and the current State in {0},
            // formatted with the invariant culture.
            ThrowIllegalStateException(string.Format(CultureInfo.InvariantCulture, "Cannot enqueue sample '{1}' in state '{0}'.", Sample.State, Sample.SampleId));
        }

        /// <summary>
        /// An Abort on a deleted sample does nothing: it neither throws nor changes the status, so
        /// callers can abort without first checking the state.
        /// </summary>
        public override void Abort()
        {
        }

        public override void Validated()
        {
            ThrowIllegalStateException(
                string.Format(CultureInfo.InvariantCulture, "Cannot validate sample '{1}' in state '{0}'.", Sample.State, Sample.SampleId));
        }

        public override void ValidationTimeError()
        {
            // Validation and execution triggers that arrive after deletion are all rejected in the
            // same way, whichever state the sample passed through before.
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
            ThrowIllegalStateException(string.Format(CultureInfo.InvariantCulture, "Illegal execution time error in sample '{1}' in state '{0}'.", Sample.State, Sample.SampleId));
        }
    }
}
