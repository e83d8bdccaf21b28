using Telbezo.Palplus.PalPlusApi;

namespace Telbezo.Palplus.SampleLibrary.TimingInformation
{
  /// <summary>
  /// This class is used to save allocate id, return value and all dependent properties, methods and events.
  /// </summary>
  internal sealed class AllocateInstruction : SchedulingInstruction
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="AllocateInstruction"/> class.
    /// </summary>
    internal AllocateInstruction()
      : base("Allocate")
    {
    }

    /// <summary>
    /// Clones the current instance.
    /// </summary>
    /// <returns>The clone of the current instance.</returns>
    public override ISchedulingInstruction Clone()
    {
      // Shallow copy: ReturnValue is copied, while Resource and TimingInfo are shared with the
      // original.
      return (AllocateInstruction)MemberwiseClone();
    }

    /// <summary>
    /// Gets or sets the resource being allocated.
    /// </summary>
    internal IMachineObjectData Resource { get; set; }

    /// <summary>
    /// Gets or sets the value returned by this method.
    /// </summary>
    internal int ReturnValue { get; set; }
  }
}
