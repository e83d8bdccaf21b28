namespace Telbezo.Palplus.SampleLibrary.TimingInformation
{
  /// <summary>
  /// This class is used to save PAL script size and all dependent properties, methods and events.
  /// </summary>
  internal sealed class ParsingTimeInfo : SchedulingInstruction
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="ParsingTimeInfo"/> class.
    /// </summary>
    internal ParsingTimeInfo()
      : base("Parsing")
    {
    }

    /// <summary>
    /// Gets or sets the number of charachters in the PAL script.
    /// </summary>
    internal int ScriptSize { get; set; }

    /// <summary>
    /// Clones the current instance.
    /// </summary>
    /// <returns>The clone of the current instance.</returns>
    public override ISchedulingInstruction Clone()
    {
      // Shallow copy: ScriptSize and Name are copied, and the TimingInfo object is shared with the
      // original.
      return (ParsingTimeInfo)MemberwiseClone();
    }
  }
}
