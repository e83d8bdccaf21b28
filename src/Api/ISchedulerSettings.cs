namespace Telbezo.Palplus.SampleLibrary.Api
{
    /// <summary>The scheduler's settings a sample reads.</summary>
    public interface ISchedulerSettings
    {
        /// <summary>The error reaction mode, as ErrorReactionModeFactory takes it.</summary>
        object ErrorReactionMode { get; }
    }
}
