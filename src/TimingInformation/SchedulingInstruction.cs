namespace Telbezo.Palplus.SampleLibrary.TimingInformation
{
  /// <summary>
  /// Represents a scheduling statement.
  /// </summary>
  internal abstract class SchedulingInstruction : ISchedulingInstruction, IConditionalInstruction
  {
    /// <summary>
    /// Clones the current instance.
    /// </summary>
    /// <returns>The clone of the current instance.</returns>
    public abstract ISchedulingInstruction Clone();

    /// <summary>
    /// Initializes a new instance of the <see cref="SchedulingInstruction"/> class.
    /// </summary>
    /// <param name="instruction">The instruction to be represented.</param>
    protected SchedulingInstruction(string instruction)
    {
      // Name can only be set here. TimingInfo stays null until assigned, yet block clones read it
      // from every child.
      Name = instruction;
    }

    /// <summary>
    /// Gets the name of the instruction.
    /// </summary>
    public string Name { get; private set; }

    /// <summary>
    /// Gets the timing information of this instruction.
    /// </summary>
    public TimingInfo TimingInfo { get; set; }
    
    /// <summary>
    /// Gets or sets a value indicating whether this instruction is dispensable (i.e. the instructions within a choice statement are labelled as dispensable).
    /// </summary>
    public bool IsDispensable { get; set; }
  }
}
