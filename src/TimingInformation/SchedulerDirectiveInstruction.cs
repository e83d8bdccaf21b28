using System.Collections.Generic;
using System.Linq;
using Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree;

namespace Telbezo.Palplus.SampleLibrary.TimingInformation
{
  /// <summary>
  /// Represents a scheduler directive.
  /// </summary>
  internal class SchedulerDirectiveInstruction : SchedulingBlockInstruction
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="SchedulerDirectiveInstruction"/> class with the specified directive and identifier.
    /// </summary>
    /// <param name="expression">The directive being represented.</param>
    /// <param name="identifier">The identifier of the directive.</param>
    public SchedulerDirectiveInstruction(SchedulerDirectiveLiteralExpression expression, string identifier)
      : this(expression, identifier, null)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SchedulerDirectiveInstruction"/> class with the specified directive, identifier and collection of childs.
    /// </summary>
    /// <param name="expression">The directive being represented.</param>
    /// <param name="identifier">The identifier of the directive.</param>
    /// <param name="children">The collection of child instructions that are within the block.</param>
    public SchedulerDirectiveInstruction(SchedulerDirectiveLiteralExpression expression, string identifier, IEnumerable<ISchedulingInstruction> children)
      : base(identifier)
    {
      Expression = expression;

      // A null children collection leaves the block empty.
      if (children != null)
      {
        foreach (var child in children)
          Add(child);
      }
    }

    /// <summary>
    /// Gets the <see cref="SchedulerDirectiveLiteralExpression"/> that identifies this block of instruction.
    /// </summary>
    public SchedulerDirectiveLiteralExpression Expression { get; private set; }

    /// <summary>
    /// Clones the current instance.
    /// </summary>
    /// <returns>The clone of the current instance.</returns>
    public override ISchedulingInstruction Clone()
    {
      var timingInformation = new TimingInfo();

      var clonedChildren = new List<ISchedulingInstruction>();

      // First() throws on a directive with no children. Every child needs a TimingInfo.
      timingInformation.StartTime = Children.First().TimingInfo.StartTime;

      foreach (var scheduledInstruction in Children)
      {
        clonedChildren.Add(scheduledInstruction.Clone());
        // Duration is the sum of the child durations, so gaps between children are not counted.
        // Example: children of 10s and 5s give 15s from the first child's start. Times are read
        // from the originals, not from the clones.
        timingInformation.Duration += scheduledInstruction.TimingInfo.Duration;
      }

      // The expression is shared with the clone, not copied.
      return new SchedulerDirectiveInstruction(Expression, Name, clonedChildren) { TimingInfo = timingInformation };
    }
  }
}
