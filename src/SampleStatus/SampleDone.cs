/*
 * Status object for a sample whose execution ended normally; it is entered from Running through
 * EndExecution. Every trigger except Abort throws PalIllegalStateException, so Done has no
 * outgoing transition.
 */
using System.Globalization;

namespace Telbezo.Palplus.SampleLibrary.SampleStatus
{
    public class SampleDone : SampleStatusBase
    {
        public SampleDone(ISample sample)
            : base(sample, SampleState.Done)
        {
        }

        public override void Enqueue()
        {
            // The message puts the SampleId in {1} and the State in {0} and uses the invariant
            // culture.
            ThrowIllegalStateException(string.Format(CultureInfo.InvariantCulture, "Cannot enqueue sample '{1}' in state '{0}'.", Sample.State, Sample.SampleId));
        }

        /// <summary>
        /// Aborting a finished sample is a no-op rather than an error; the sample stays Done and
        /// nothing is thrown.
        /// </summary>
        public override void Abort()
        {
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
            // Execute is rejected, so a done sample cannot be run again through this status
            // object.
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
