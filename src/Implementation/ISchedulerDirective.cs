using System;

namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    /// <summary>A directive the scheduler supports: its value type and default value.</summary>
    public interface ISchedulerDirective
    {
        Type ValueType { get; }
        object DefaultValue { get; }
    }
}
