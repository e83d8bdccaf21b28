using Telbezo.Palplus.Base.Exceptions;
using Telbezo.Palplus.PalPlusApi;

namespace Telbezo.Palplus.SampleLibrary.Implementation.ErrorReactionStrategies
{
    /// <summary>
    /// A sample that waits for its chromatograph and fails gets a fake injection instead, so the
    /// chromatograph's sequence goes on. The failed activity counts as done; the script's next
    /// call does the fake injection and throws the error on (ScriptRunner.VisitCall), and a run
    /// that makes no further call does it at its end. A command sample is handled as ErrorState.
    /// </summary>
    public class FakeInjectionMode : ErrorReactionMode
    {
        public override void HandleRefusedSample(ISample sample)
        {
            if (!IsCommandSample)
            {
                FakeInjectionController.DoFakeInjectionAtAppropriateTime(SampleContext);
            }
        }

        public override IActivityResultData HandlePalExceptionAtEndOfActivity(IActivityData activity, PalException exception)
        {
            if (IsCommandSample)
            {
                return base.HandlePalExceptionAtEndOfActivity(activity, exception);
            }

            SampleContext.Environment.OccurredException = exception;
            ((SampleContext)SampleContext).MarkForFakeInjection();
            return null;
        }
    }
}
