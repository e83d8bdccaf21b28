using Telbezo.Palplus.Base.Exceptions;
using Telbezo.Palplus.PalPlusApi;

namespace Telbezo.Palplus.SampleLibrary.Implementation.ErrorReactionStrategies
{
    /// <summary>A failed or refused sample is skipped: the error goes on, and the sample is reported as skipped.</summary>
    public class SkipSampleMode : ErrorReactionMode
    {
        public override void HandleRefusedSample(ISample sample)
        {
            ((SampleContext)SampleContext).SkippedSample = true;
        }

        public override IActivityResultData HandlePalExceptionAtEndOfActivity(IActivityData activity, PalException exception)
        {
            ((SampleContext)SampleContext).SkippedSample = true;
            return base.HandlePalExceptionAtEndOfActivity(activity, exception);
        }
    }
}
