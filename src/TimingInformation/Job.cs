using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.SampleLibrary.Implementation;
using Telbezo.Palplus.SampleLibrary.Resources;
using NLog;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Telbezo.Palplus.SampleLibrary.TimingInformation
{
  /// <summary>
  /// Represents timing information relative to one sample.
  /// </summary>
  [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "Class holds no unmanaged resources.")]
  public class Job : ISampleTimingInformation, IDisposable, INotifyPropertyChanged
  {
    /// <summary>
    /// The logger instance.
    /// </summary>
    protected static readonly Logger logger = LogManager.GetLogger(typeof(Job).FullName);

    /// <summary>
    /// Holds the action blocks.
    /// </summary>
    private readonly IList<ActionBlock> actionBlocks = new SafeList<ActionBlock>();

    /// <summary>
    /// The start time in seconds.
    /// </summary>
    private volatile int startTime;

    /// <summary>
    /// Called whenever a property of this instance changed.
    /// </summary>
    public event IntegerPropertyChangedEventHandler StartTimePropertyChanged;

    /// <summary>
    /// Called whenever a property of this instance changed.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Releases all managed resources.
    /// </summary>
    public void Dispose()
    {
      actionBlocks.Clear();
    }

    /// <summary>
    /// Gets the sample that is associated with this job.
    /// </summary>
    public ISample AssociatedSample { get; set; }

    /// <summary>
    /// Gets the job id.
    /// </summary>
    public string Id { get; set; }

    /// <summary>
    /// Gets the time in seconds where this instance is scheduled.
    /// </summary>
    public int StartTime
    {
      // Reads the volatile field, so other threads see the latest start time without taking a
      // lock.
      get { return startTime; }
      set
      {
        // Setting the same value returns early, so neither event fires.
        if (startTime == value)
          return;

        var previousValue = startTime;
        startTime = value;
        // The typed event carries the old and new value and is raised before the generic
        // PropertyChanged.
        if (StartTimePropertyChanged != null)
          StartTimePropertyChanged(this, new IntegerPropertyChangedEventArgs { PropertyName = "StartTime", OldValue = previousValue, NewValue = value });
        NotifyPropertyChanged("StartTime");
      }
    }

    /// <summary>
    /// Gets the sample ID.
    /// </summary>
    public string SampleId
    {
      get { return Id; }
    }

    /// <summary>
    /// This is the pivot ActionBlock, all overlapping calculations will be done relative to this ActionBlock. Also JobListItems which are overlapped
    /// with other JobListItems will be aligned so that this ActionBlock is below its counterpart of the other JobListItem.
    /// </summary>
    public ActionBlock PivotActionBlock { get; set; }

    /// <summary>
    /// Gets the action blocks scheduled for this instance.
    /// </summary>
    IList<IActionBlockTimingInformation> ISampleTimingInformation.ActionBlocks
    {
      // Builds a new list on every call, so adding to or removing from the result does not change
      // this job's blocks.
      get { return ActionBlocks.ToArray().Cast<IActionBlockTimingInformation>().ToList(); }
    }

    /// <summary>
    /// Gets the duration of this instance in seconds.
    /// </summary>
    public int Duration
    {
      // Relative end of the last block. Example: StartTime 100 and a last block ending at 40 give
      // EndTime 140 and Duration 40.
      get { return EndTime - StartTime; }
    }

    /// <summary>
    /// Gets the timepoint in seconds where this instance ends.
    /// </summary>
    public int EndTime
    {
      // Block times are relative to the job, so the job's StartTime is added to get an absolute
      // end.
      get { return StartTime + GetLastActionBlock().EndTime; }
    }

    /// <summary>
    /// Gets the collection of scheduled statements for this job.
    /// </summary>
    public IList<ActionBlock> ActionBlocks
    {
      get
      {
        return actionBlocks;
      }
    }

    /// <summary>
    /// Gets the ActionBlock with the highest end time. If there are no ActionBlocks an empty ActionBlock is returned.
    /// </summary>
    public ActionBlock GetLastActionBlock()
    {
      // Starting at Int32.MinValue lets the first block always win. Because the test is "<", a tie
      // goes to the block later in the list.
      var endTime = Int32.MinValue;
      ActionBlock lastActionBlock = new EmptyActionBlock();

      foreach (var actionBlock in ActionBlocks.ToArray()) // Copy required because actionBlocks may grow meanwhile.
      {
        if (actionBlock.EndTime < endTime)
          continue;

        endTime = actionBlock.EndTime;
        lastActionBlock = actionBlock;
      }

      return lastActionBlock;
    }

    /// <summary>
    /// Gets the ActionBlock with the latest end time among ActionBlocks having assigned a robot resource. If there are no 
    /// ActionBlocks assigned with robot resource, an empty ActionBlock is returned
    /// </summary>
    public ActionBlock GetLastRoboticActionBlock()
    {
      var endTime = Int32.MinValue;
      ActionBlock lastActionBlock = new EmptyActionBlock();

      // Only blocks whose assigned resource is a Robot are considered. As above, a tie goes to the
      // later block.
      foreach (var actionBlock in ActionBlocks.ToArray().Where(ab => ab.AssignedResource.ResourceType == ResourceType.Robot)) // Copy required because actionBlocks may grow meanwhile.
      {
        if (actionBlock.EndTime < endTime)
          continue;

        endTime = actionBlock.EndTime;
        lastActionBlock = actionBlock;
      }

      return lastActionBlock;
    }

    /// <summary>
    /// Gets a value indicating whether the job execution is completed.
    /// </summary>
    public bool IsDone
    {
      get
      {
        // All() is true for an empty sequence, so a job with no blocks counts as done.
        return ActionBlocks.ToArray().All(actionBlock => actionBlock.State == ActionBlockState.Done);
      }
    }

    /// <summary>
    /// Gets a value indicating whether the job has been aborted.
    /// </summary>
    public bool WasAborted { get; private set; }

    /// <summary>
    /// Aborts this job instance.
    /// </summary>
    public void Abort()
    {
      // Only a Sample is told to abort. For any other ISample, just the blocks are finished.
      var sample = AssociatedSample as Sample;
      if (sample != null)
        sample.Abort();
      Finish(true);
    }

    /// <summary>
    /// Aborts this job instance and reports that this cassette has to be passed to important list.
    /// </summary>
    public void AbortOnError()
    {
      var sample = AssociatedSample as Sample;
      if (sample != null)
        sample.AbortOnError();
      Finish(true);
    }

    /// <summary>
    /// Delete this job without sending sample to important list.
    /// </summary>
    public void Delete()
    {
      AssociatedSample.Status.Abort();
      Finish(true);
    }

    /// <summary>
    /// Gets or sets a value indicating whether the side effects will be called during simulation or not.
    /// </summary>
    public bool DoTimingRun { get; set; }

    /// <summary>
    /// Finishes this job.
    /// </summary>
    public void Finish(bool abortedOrError)
    {
      FinishActionBlocks();
      // Set after the blocks are finished. A later Finish(false) resets it.
      WasAborted = abortedOrError;
    }

    /// <summary>
    /// Finishes all sample instructions of this job.
    /// </summary>
    private void FinishActionBlocks()
    {
      foreach (var actionBlock in ActionBlocks.ToArray()) // ToArray() required, because actionBlocks is written concurrently somewhere else.
      {
        // Blocks already Finished or Done are skipped, so Finish is not called on them twice.
        if (actionBlock.State != ActionBlockState.Finished && actionBlock.State != ActionBlockState.Done)
          actionBlock.Finish();
      }
    }

    /// <summary>
    /// Clones this instance.
    /// </summary>
    public Job Clone()
    {
      // The clone has no subscribers yet, so setting StartTime here raises nothing.
      var clone = new Job { Id = Id, StartTime = StartTime };
      foreach (var actionBlock in ActionBlocks.ToArray())
      {
        var actionBlockClone = actionBlock.Clone();
        // Each cloned block points at the clone, so its absolute times resolve against the clone's
        // StartTime.
        actionBlockClone.AssociatedJob = clone;
        clone.ActionBlocks.Add(actionBlockClone);
      }

      // The sample is shared by reference with the original job, not cloned.
      clone.AssociatedSample = AssociatedSample;
      return clone;
    }

    /// <summary>
    /// Gets a string with all relevant <see cref="Job"/> information.
    /// </summary>
    /// <param name="includeActionBlocks"><see langword="true"/> to include the listing of the scheduled ActionBlocks, <see langword="false"/> otherwise.</param>
    /// <returns>A formatted String.</returns>
    public string ToLogString(bool includeActionBlocks)
    {
      StringBuilder builder = new StringBuilder();

      if (includeActionBlocks)
      {
        foreach (var actionBlock in ActionBlocks.ToArray()) // Copy required because actionBlocks may grow meanwhile.
        {
          // Block start and end are logged as absolute times: job StartTime plus the block's
          // relative time.
          builder.AppendLine(String.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}.{3} [{4} - {5} = {6}s.]", Id, actionBlock.Type, actionBlock.Id, actionBlock.State, StartTime + actionBlock.StartTime, StartTime + actionBlock.EndTime, actionBlock.Duration));
        }
      }
      else
      {
        builder.AppendLine(String.Format("{0} [{1} - {2} = {3}]", Id, StartTime, EndTime, Duration));
      }
      return builder.ToString();
    }

    /// <summary>
    /// Notifies when a property has been changed.
    /// </summary>
    /// <param name="propertyName">The name of the changed property.</param>
    private void NotifyPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }
  }
}
