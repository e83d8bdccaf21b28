using System;

namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    /// <summary>How a job is to be processed, from the definition's metadata.</summary>
    [Flags]
    public enum JobProcessingInstruction
    {
        None = 0,
        HasToWaitForChromatographBeforeStart = 1,
        HasToWaitForCdsBeforeStart = 2,
        Overlappable = 4
    }
}
