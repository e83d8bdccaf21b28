/*
 * Extension predicates that group SampleState values. Final covers the ending states Aborted,
 * Done, Deleted, Refused and Error; unfinished is the final states without Done and Deleted;
 * aborted means Aborted or Error.
 */
using Telbezo.Palplus.Api.Mlp;
using Telbezo.Palplus.Local.Api;
using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    /// <summary>
    /// A collection of helper methods for <see cref="ISample"/>.
    /// </summary>
    public static class SampleHelperMethods
    {
        #region Methods

        public static bool IsFinal(this SampleState sampleState)
        {
            return sampleState == SampleState.Aborted ||
                   sampleState == SampleState.Done ||
                   sampleState == SampleState.Deleted ||
                   sampleState == SampleState.Refused ||
                   sampleState == SampleState.Error;
        }

        /// <summary>
        /// Done is final but not unfinished, while Refused is unfinished but not aborted.
        /// </summary>
        public static bool IsUnfinished(this SampleState sampleState)
        {
            return sampleState == SampleState.Aborted ||
                   sampleState == SampleState.Refused ||
                   sampleState == SampleState.Error;
        }

        /// <summary>
        /// Error also counts as aborted, so IsAborted is true for both Aborted and Error, whereas
        /// IsError is true only for Error.
        /// </summary>
        public static bool IsAborted(this SampleState sampleState)
        {
            return sampleState == SampleState.Aborted ||
                   sampleState == SampleState.Error;
        }

        public static bool IsDeleted(this SampleState sampleState)
        {
            return sampleState == SampleState.Deleted;
        }

        public static bool IsError(this SampleState sampleState)
        {
            return sampleState == SampleState.Error;
        }

        public static bool IsRefused(this SampleState sampleState)
        {
            return sampleState == SampleState.Refused;
        }

        public static bool IsRunning(this SampleState sampleState)
        {
            return sampleState == SampleState.Running;
        }

        public static bool IsDone(this SampleState sampleState)
        {
            return sampleState == SampleState.Done;
        }

        /// <summary>
        /// Only Parsed gives true; every other state, Running and the final states included, gives
        /// false.
        /// </summary>
        public static bool OmitNotification(this SampleState sampleState)
        {
            return sampleState == SampleState.Parsed;
        }

        #endregion Methods
    }
}
