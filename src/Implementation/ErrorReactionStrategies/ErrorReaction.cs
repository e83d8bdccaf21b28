namespace Telbezo.Palplus.SampleLibrary.Implementation.ErrorReactionStrategies
{
    /// <summary>The error reaction modes the scheduler settings can name.</summary>
    public enum ErrorReaction
    {
        /// <summary>The error goes to the script's handlers, or the sample ends in Error.</summary>
        ErrorState,

        /// <summary>As ErrorState, and the sample is reported as skipped.</summary>
        SkipSample,

        /// <summary>As ErrorState, and the sample sequence is reported as aborted.</summary>
        AbortSequence,

        /// <summary>The chromatograph gets a fake injection, so its sequence goes on.</summary>
        FakeInjection
    }
}
