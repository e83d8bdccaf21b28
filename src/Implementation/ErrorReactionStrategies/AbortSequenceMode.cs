using Telbezo.Palplus.Base.Exceptions;
using Telbezo.Palplus.PalPlusApi;

namespace Telbezo.Palplus.SampleLibrary.Implementation.ErrorReactionStrategies
{
    /// <summary>A failed or refused sample aborts its sequence: the error goes on, and the sequence is reported as aborted.</summary>
    public class AbortSequenceMode : ErrorReactionMode
    {
        public override void HandleRefusedSample(ISample sample)
        {
            ((SampleContext)SampleContext).SequenceAborted = true;
        }

        public override IActivityResultData HandlePalExceptionAtEndOfActivity(IActivityData activity, PalException exception)
        {
            ((SampleContext)SampleContext).SequenceAborted = true;
            return base.HandlePalExceptionAtEndOfActivity(activity, exception);
        }
    }
}
