using System;

namespace Telbezo.Palplus.SampleLibrary.TimingInformation
{
  /// <summary>
  /// This class is used to save wait overlapping duration, maximum duration and all dependent properties, methods and events.
  /// </summary>
  internal sealed class WaitOverlapInstruction : SchedulingInstruction
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="WaitOverlapInstruction"/> class.
    /// </summary>
    internal WaitOverlapInstruction()
      : base("WaitOverlap")
    {
    }

    /// <summary>
    /// Gets a value indicating whether the duration for the action block associated with this instruction
    /// is determined dynamically at execution time.
    /// </summary>
    internal bool DurationGivenAsParam
    {
      // Null and empty both mean a fixed duration. Any other name marks the duration as coming
      // from a sample list parameter at execution time.
      get { return !String.IsNullOrEmpty(SampleListDurationParamName); }
    }

    /// <summary>
    /// Gets a value indicating whether the maximum duration for the action block associated with this instruction
    /// is determined dynamically at execution time.
    /// </summary>
    internal bool MaxDurationGivenAsParam
    {
      // Same rule as DurationGivenAsParam, applied to the maximum duration parameter name.
      get { return !String.IsNullOrEmpty(SampleListMaxDurationParamName); }
    }

    /// <summary>
    /// Gets or sets the duration argument to the wait overlap instruction.
    /// </summary>
    internal int Duration { get; set; }

    /// <summary>
    /// Gets or sets the maximum duration argument to the wait overlap instruction.
    /// </summary>
    internal int MaxDuration { get; set; }

    /// <summary>
    /// Gets or sets the name of the parameter associated with the duration argument.
    /// </summary>
    internal string SampleListDurationParamName { get; set; }

    /// <summary>
    /// Gets or sets the name of the parameter associated with the maximum duration argument.
    /// </summary>
    internal string SampleListMaxDurationParamName { get; set; }

    /// <summary>
    /// Clones the current instance.
    /// </summary>
    /// <returns>The clone of the current instance.</returns>
    public override ISchedulingInstruction Clone()
    {
      // Shallow copy: the ints and parameter names are copied by value or reference, and
      // TimingInfo is shared with the original.
      return (WaitOverlapInstruction)MemberwiseClone();
    }
  }
}
