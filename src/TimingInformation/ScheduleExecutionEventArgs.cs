/*
 * Event data for scheduling: a tick number with its timestamp, an action block with the time of
 * its status change, and the old and new integer values that ActionBlock raises when StartTime or
 * Duration changes.
 */
using System;

namespace Telbezo.Palplus.SampleLibrary.TimingInformation
{
    /// <summary>
    /// Event argument class for Schedule Execution
    /// </summary>
    public class ScheduleExecutionEventArgs : EventArgs
    {
        public ScheduleExecutionEventArgs(int tick, DateTime timestamp)
        {
            this.Tick = tick;
            this.TimeStamp = timestamp;
        }

        public int Tick { get; private set; }
        public DateTime TimeStamp { get; private set; }
    }

    /// <summary>
    /// Unlike the tick arguments, both properties can still be set after construction.
    /// </summary>
    public class ActionBlockStatusEventArgs : EventArgs
    {
        public ActionBlockStatusEventArgs(ActionBlock actionBlock, DateTime timeStamp)
        {
            this.ActionBlock = actionBlock;
            this.TimeStamp = timeStamp;
        }

        public ActionBlock ActionBlock { get; set; }
        public DateTime TimeStamp { get; set; }
    }

    public class IntegerPropertyChangedEventArgs : EventArgs
    {
        public string PropertyName { get; set; }
        public int OldValue { get; set; }
        public int NewValue { get; set; }
    }
}
