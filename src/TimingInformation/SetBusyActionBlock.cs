using Telbezo.Palplus.SampleLibrary.Implementation;
using System;

namespace Telbezo.Palplus.SampleLibrary.TimingInformation
{
  /// <summary>
  /// Represents a SetBusyActionBlock with nominal wait time and a timer for self-finishing.
  /// </summary>
  public class SetBusyActionBlock : ActionBlock
  {
    /// <summary>
    /// Single shot timer for self-finishing action block.
    /// </summary>
    private SingleShotTimer singleShotTimer;

    /// <summary>
    /// Gets or sets a value indicating whether the action block should self-finish after its duration exceeds or wait for an external trigger.
    /// </summary>
    public bool WaitForReady { get; set; }

    /// <summary>
    /// nominal wait time value.
    /// </summary>
    private int nominalWaitTime = Int32.MinValue;

    /// <summary>
    /// Gets or sets the waiting time when no robot is effectively required for execution.
    /// </summary>
    public override int? NominalWaitTime
    {
      get
      {
        // Int32.MinValue stands for "no value", so setting it explicitly reads back as null.
        if (nominalWaitTime == Int32.MinValue)
          return null;

        return nominalWaitTime;
      }
      set
      {
        if (value.HasValue)
          nominalWaitTime = value.Value;
        else
          nominalWaitTime = Int32.MinValue;
      }
    }

    /// <summary>
    /// Executes this instruction.
    /// </summary>
    public override void Execute(int tick)
    {
      // The base execution runs before the self-finishing timer is set up.
      base.Execute(tick);

      // Self Finishing after duration exceeds.
      if (WaitForReady == false)
      {
        // Add a timer final duration (subtracted 1 sec) from EndTime is the time after which this ActionBlock will finish.
        int duration = Math.Max(0, AssociatedJob.StartTime + EndTime - tick - 1);

        // The callback calls Finish, which runs on the timer's side, not on the thread that called
        // Execute.
        singleShotTimer = new SingleShotTimer(asyncResult =>
        {
          Finish();
        },
        duration);

        logger.Debug(String.Format("Self-finishing timer started (duration={0}s.) {1}", duration, ToLogString()));
      }
    }

    /// <summary>
    /// Clones this ActionBlock.
    /// </summary>
    public override ActionBlock Clone()
    {
      // The clone copies the timer reference as well, so a clone of a running block shares its
      // timer.
      return (SetBusyActionBlock)MemberwiseClone();
    }

    /// <summary>
    /// Disables singleShotTimer if still active while finishing ActionBlock
    /// </summary>
    public override void Finish()
    {
      if (singleShotTimer != null)
      {
        // Disabling and clearing the timer makes a repeated Finish skip this step.
        singleShotTimer.DisableTimer();
        singleShotTimer = null;
      }

      base.Finish();
    }
  }
}
