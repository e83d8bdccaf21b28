using Telbezo.Palplus.PalPlusApi;

namespace Telbezo.Palplus.SampleLibrary.TimingInformation
{
  /// <summary>
  /// This class is used to store Activity.
  /// </summary>
  internal class ActivityInstruction : SchedulingInstruction, IActivityInstruction
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="ActivityInstruction"/> class.
    /// </summary>
    internal ActivityInstruction()
      : base("Activity")
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ActivityInstruction"/> class.
    /// </summary>
    /// <param name="activityName">The name of the activity being scheduled.</param>
    internal ActivityInstruction(string activityName)
      : base(activityName)
    {
    }

    /// <summary>
    /// Gets or sets the associated activity data.
    /// </summary>
    public IActivityData ActivityData { get; set; }

    /// <summary>
    /// Clones the current instance.
    /// </summary>
    /// <returns>The clone of the current instance.</returns>
    public override ISchedulingInstruction Clone()
    {
      // Shallow copy: ActivityData and TimingInfo are the same objects in the clone and the
      // original.
      return (ActivityInstruction)MemberwiseClone();
    }
  }
}
