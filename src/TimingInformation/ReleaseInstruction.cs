using Telbezo.Palplus.PalPlusApi;

namespace Telbezo.Palplus.SampleLibrary.TimingInformation
{
  /// <summary>
  /// This class is used to save release id, duration and all dependent properties, methods and events.
  /// </summary>
  internal sealed class ReleaseInstruction : SchedulingInstruction
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="ReleaseInstruction"/> class.
    /// </summary>
    internal ReleaseInstruction()
      : base("Release")
    {
    }

    /// <summary>
    /// Clones the current instance.
    /// </summary>
    /// <returns>The clone of the current instance.</returns>
    public override ISchedulingInstruction Clone()
    {
      // Shallow copy: Position is copied, while Resource and TimingInfo are shared with the
      // original.
      return (ReleaseInstruction)MemberwiseClone();
    }

    /// <summary>
    /// Gets or sets the resource being released.
    /// </summary>
    internal IMachineObjectData Resource { get; set; }

    /// <summary>
    /// Gets or sets the position argument to the release instruction.
    /// </summary>
    internal int Position { get; set; }
  }
}
