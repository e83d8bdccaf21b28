using System;
using Telbezo.Palplus.PalPlusApi;

namespace Telbezo.Palplus.SampleLibrary.TimingInformation
{
  /// <summary>
  /// This class is used to save Duration for resource unavailability and all dependent properties, methods and events.
  /// </summary>
  internal sealed class SetBusyInstruction : SchedulingInstruction
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="SetBusyInstruction"/> class.
    /// </summary>
    internal SetBusyInstruction()
      : base("SetBusy")
    {
    }

    /// <summary>
    /// Gets a value indicating whether the duration for the action block associated with this instruction
    /// is determined dynamically at execution time.
    /// </summary>
    internal bool DurationGivenAsParam
    {
      // Null and empty mean a fixed Duration. Any other name means the duration is supplied at
      // execution time.
      get { return !String.IsNullOrEmpty(SampleListDurationParamName); }
    }

    /// <summary>
    /// Gets or sets the duration argument to the set busy instruction.
    /// </summary>
    internal int Duration { get; set; }

    /// <summary>
    /// Gets or sets the injector to be set busy.
    /// </summary>
    internal IMachineObjectData Injector { get; set; }

    /// <summary>
    /// Gets or sets the name of the parameter associated with the duration argument.
    /// </summary>
    internal string SampleListDurationParamName { get; set; }

    /// <summary>
    /// Clones the current instance.
    /// </summary>
    /// <returns>The clone of the current instance.</returns>
    public override ISchedulingInstruction Clone()
    {
      // Shallow copy: Injector and TimingInfo are shared with the original.
      return (SetBusyInstruction)MemberwiseClone();
    }
  }
}
