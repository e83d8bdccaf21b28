/*
 * Abstract base of the per-state sample status objects. Each subclass binds one sample, fixes its
 * State in the constructor and implements the seven lifecycle triggers, either moving the sample
 * to another status or calling ThrowIllegalStateException.
 */
using Telbezo.Palplus.Base.Exceptions;

namespace Telbezo.Palplus.SampleLibrary.SampleStatus
{
    public abstract class SampleStatusBase
    {
        private readonly ISample sample;

        protected SampleStatusBase(ISample sample, SampleState sampleState)
        {
            this.sample = sample;
            // Each subclass fixes its own state here, and State does not change afterwards within
            // this library.
            State = sampleState;
        }

        protected ISample Sample
        {
            get { return sample; }
        }

        public SampleState State { get; protected set; }

        public abstract void Enqueue();

        public abstract void Abort();

        public abstract void Validated();

        public abstract void ValidationTimeError();

        public abstract void Execute();

        public abstract void EndExecution();

        public abstract void ExecutionTimeError();

        /// <summary>
        /// Raises PalIllegalStateException with the given message; the subclasses use it for every
        /// rejected trigger.
        /// </summary>
        protected void ThrowIllegalStateException(string message)
        {
            throw new PalIllegalStateException(message);
        }
    }
}
