using System.Collections.Generic;
using System.Linq;

namespace Telbezo.Palplus.SampleLibrary.TimingInformation
{
  /// <summary>
  /// Timing Information of a block of scheduling statements.
  /// </summary>
  internal class SchedulingBlockInstruction : SchedulingInstruction
  {
    /// <summary>
    /// Holds the child instructions.
    /// </summary>
    private readonly List<ISchedulingInstruction> children = new List<ISchedulingInstruction>();

    /// <summary>
    /// Initializes a new instance of the <see cref="SchedulingBlockInstruction"/> class with the specified identifier.
    /// </summary>
    /// <param name="instruction">The identifier of the block.</param>
    protected SchedulingBlockInstruction(string instruction)
      : base(instruction)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SchedulingBlockInstruction"/> class with the specified collection of instructions and the specified identifier.
    /// </summary>
    /// <param name="instructions">The collection of instructions to be within this block.</param>
    /// <param name="identifier">The identifier of the block.</param>
    public SchedulingBlockInstruction(IEnumerable<ISchedulingInstruction> instructions, string identifier)
      : this(identifier)
    {
      // A null collection throws from List.AddRange, unlike the directive constructor, which
      // accepts null.
      children.AddRange(instructions);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SchedulingBlockInstruction"/> class with the specified collection of instructions.
    /// </summary>
    /// <param name="instructions">The collection of instructions to be within this block.</param>
    public SchedulingBlockInstruction(IEnumerable<ISchedulingInstruction> instructions)
      : this(instructions, "ExecutionBlock")
    {
    }

    /// <summary>
    /// Adds a scheduling statement to this scheduling statement (which behaves like a list of scheduler instructions itself in that case).
    /// </summary>
    /// <param name="instruction">The instruction to be added to this execution block.</param>
    public void Add(ISchedulingInstruction instruction)
    {
      children.Add(instruction);
    }

    /// <summary>
    /// Gets the collection of scheduling statements represented between '(' and ')'.
    /// </summary>
    public IList<ISchedulingInstruction> Children
    {
      get
      {
        // Returns the live list, so changes made by callers alter this block.
        return children;
      }
    }

    /// <summary>
    /// Gets a value indicating whether this instance contains substatements.
    /// </summary>
    public bool HasSubstatements
    {
      get { return children.Count > 0; }
    }

    /// <summary>
    /// Clones the current instance.
    /// </summary>
    /// <returns>The clone of the current instance.</returns>
    public override ISchedulingInstruction Clone()
    {
      var timingInformation = new TimingInfo();

      var clonedChildren = new List<ISchedulingInstruction>();

      // First() throws on an empty block. Every child needs a TimingInfo.
      timingInformation.StartTime = Children.First().TimingInfo.StartTime;

      foreach (var scheduledInstruction in Children)
      {
        clonedChildren.Add(scheduledInstruction.Clone());
        // Summing child durations ignores gaps between children. Example: children of 10s and 5s
        // give a 15s block.
        timingInformation.Duration += scheduledInstruction.TimingInfo.Duration;
      }

      return new SchedulingBlockInstruction(clonedChildren, Name)  { TimingInfo = timingInformation };
    }
  }
}
