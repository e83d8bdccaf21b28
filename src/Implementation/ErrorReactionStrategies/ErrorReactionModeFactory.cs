using System;

namespace Telbezo.Palplus.SampleLibrary.Implementation.ErrorReactionStrategies
{
    /// <summary>Creates the error reaction mode the scheduler settings name.</summary>
    public static class ErrorReactionModeFactory
    {
        /// <summary>
        /// The mode of an <see cref="ErrorReaction"/> value or its name; null gives ErrorState.
        /// </summary>
        public static ErrorReactionMode GetErrorReactionMode(object mode)
        {
            var reaction = mode == null ? ErrorReaction.ErrorState : (ErrorReaction)Enum.Parse(typeof(ErrorReaction), mode.ToString());
            switch (reaction)
            {
                case ErrorReaction.SkipSample:
                    return new SkipSampleMode();
                case ErrorReaction.AbortSequence:
                    return new AbortSequenceMode();
                case ErrorReaction.FakeInjection:
                    return new FakeInjectionMode();
            }

            return new ErrorReactionMode();
        }
    }
}
