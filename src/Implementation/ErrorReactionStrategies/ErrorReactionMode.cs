using Telbezo.Palplus.Base.Exceptions;
using Telbezo.Palplus.PalPlusApi;
using Telbezo.Palplus.SampleLibrary.Api;

namespace Telbezo.Palplus.SampleLibrary.Implementation.ErrorReactionStrategies
{
    /// <summary>
    /// What a sample does when an activity fails or the sample is refused. This mode passes the
    /// error on to the script's handlers, or to the Error state.
    /// </summary>
    public class ErrorReactionMode
    {
        public ISampleContext SampleContext { get; set; }

        public IFakeInjectionController FakeInjectionController { get; set; }

        public ILogger ExecutionLogger { get; set; }

        /// <summary>A command sample waits for neither chromatograph nor data system.</summary>
        public bool IsCommandSample { get; set; }

        public virtual void HandleRefusedSample(ISample sample)
        {
        }

        /// <summary>
        /// Keeps the error as the run's occurred exception and throws it on.
        /// </summary>
        public virtual IActivityResultData HandlePalExceptionAtEndOfActivity(IActivityData activity, PalException exception)
        {
            SampleContext.Environment.OccurredException = exception;
            throw exception;
        }
    }
}
