using System;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;
using System.Text;
using NLog;
using System.ComponentModel;
using System.Xml.Schema;
using System.Xml.Serialization;
using Telbezo.Palplus.Base.Exceptions;
using Telbezo.Palplus.SampleLibrary.Resources;
using Telbezo.Palplus.Base;


namespace Telbezo.Palplus.SampleLibrary.TimingInformation
{
    /// <summary>
    /// Base for one scheduled step. StartTime is an offset from the job start, so the absolute
    /// start is AssociatedJob.StartTime + StartTime.
    /// </summary>
    public abstract class ActionBlock : IActionBlockTimingInformationEx, IActionBlockTimingInformation, INotifyPropertyChanged
    {
        protected static readonly Logger logger = LogManager.GetLogger(typeof(ActionBlock).FullName);

        /// <summary>
        /// No handler can be attached during construction, so no event is delivered for this
        /// change.
        /// </summary>
        protected ActionBlock()
        {
            // set initial state and call NotifyPropertChanged
            this.State = ActionBlockState.Pending;
        }

        #region Implementation of IActionBlockTimingInformation

        /// <summary>
        /// ActionBlock id that is assigned in calling plugin.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets the type of the action block.
        /// </summary>
        /// <value>The type of the action block.</value>
        public ActionBlockType Type { get; set; }

        /// <summary>
        /// Resource type that is required for execution
        /// </summary>
        public ResourceType AssignedResourceType
        {
            // Other when no resource is assigned.
            get
            {
                ResourceType type = ResourceType.Other;

                if (AssignedResource != null)
                {
                    type = AssignedResource.ResourceType;
                }

                return type;
            }
        }

        /// <summary>
        /// Id of assigned resource. (serial number in case of physical resources)
        /// </summary>
        public string AssignedResourceId
        {
            get
            {
                string id = String.Empty;

                if (AssignedResource != null)
                {
                    id = AssignedResource.Identifier;
                }
                return id;
            }
            // Assignments have no effect; the id always comes from AssignedResource.
            set
            {

            }
        }

        /// <summary>
        /// TypeId of action equal to plugin and script specific action type id
        /// </summary>
        public int TypeId { get; set; }

        private string name;
        public string Name
        {
            // Once cached, a later change of Type does not update the name. Setting null or empty
            // brings the fallback back on the next read.
            get
            {
                if (string.IsNullOrEmpty(name))
                {
                    name = Type.ToString();
                }

                return name;
            }
            set
            {
                name = value;
            }
        }

        #endregion

        public Resource AssignedResource { get; set; }

        /// <summary>
        /// ts field to hold assigned resource list index during optimizations
        /// </summary>
        public int AssignedResourceIndex { get; set; }

        #region Implementation of IActionBlockTimingInformationEx

        /// <summary>
        /// volatile makes each read and write visible across threads.
        /// </summary>
        protected volatile int startTime;

        /// <summary>
        /// Start time relative to global sample start time
        /// </summary>
        public virtual int StartTime
        {
            get
            {
                return startTime;
            }

            set
            {
                // Events fire only on a real change, StartTimePropertyChanged before
                // PropertyChanged.
                if (startTime != value)
                {
                    int oldValue = this.startTime;
                    this.startTime = value;
                    NotifyStartTimeChanged(oldValue, value);
                }
            }
        }

        protected void NotifyStartTimeChanged(int oldValue, int newValue)
        {
            if (StartTimePropertyChanged != null)
            {
                StartTimePropertyChanged(this, new IntegerPropertyChangedEventArgs
                 {
                     PropertyName = "StartTime",
                     OldValue = oldValue,
                     NewValue = newValue
                 });
            }

            // Notify RaisePropertyChanged Subscriber
            NotifyPropertyChanged("StartTime");
        }

        /// <summary>
        /// End time relative to global sample start time
        /// </summary>
        public int EndTime
        {
            get
            {
                return StartTime + Duration;
            }
        }

        protected volatile int duration;

        public virtual int Duration
        {
            get { return duration; }
            set
            {
                if (duration != value)
                {
                    int oldValue = this.duration;
                    this.duration = value;
                    NotifyDurationChanged(oldValue, value);
                }
            }
        }

        /// <summary>
        /// The base has no wait data: it returns null and ignores assignments; derived blocks
        /// override this.
        /// </summary>
        public virtual int? NominalWaitTime
        {
            get { return null; }
            set { }
        }

        public virtual int? TolerableProlongation
        {
            get { return null; }
            set { }
        }

        public virtual int? WaitStartTime
        {
            get { return null; }
            set { }
        }

        protected void NotifyDurationChanged(int oldValue, int newValue)
        {
            if (DurationPropertyChanged != null)
            {
                // Broadcast event to some handlers
                DurationPropertyChanged(this, new IntegerPropertyChangedEventArgs
                {
                    PropertyName = "Duration",
                    OldValue = oldValue,
                    NewValue = newValue
                });
            }

            // Notify RaisePropertyChanged Subscriber
            NotifyPropertyChanged("Duration");
        }

        #endregion

        #region Implementation of ActionBlock specific
        public Job AssociatedJob { get; set; }

        private ActionBlockState state;

        /// <summary>
        /// Current state of the ActionBlock
        /// </summary>
        public ActionBlockState State
        {
            get
            {
                return state;
            }
            set
            {
                // PropertyChanged is raised only when the state actually changes.
                if (this.state != value)
                {
                    this.state = value;
                    NotifyPropertyChanged("State");
                }
            }
        }

        private int jitterTime = 0;
        public int JitterTime
        {
            get { return jitterTime; }
            set
            {
                if (jitterTime != value)
                {
                    jitterTime = value;
                    NotifyPropertyChanged("JitterTime");
                }
            }
        }

        /// <summary>
        /// Determines whether ActionBlock state is Finished or Done.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is finished; otherwise, <c>false</c>.
        /// </value>
        public bool IsFinished
        {
            get
            {
                return (this.State == ActionBlockState.Finished || this.State == ActionBlockState.Done);
            }
        }

        /// <summary>
        /// Determines whether ActionBlock state is Running.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is running; otherwise, <c>false</c>.
        /// </value>
        public bool IsRunning
        {
            get
            {
                return State == ActionBlockState.Running;
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Returns whether the assigned resource is available, i.e. not locked.
        /// </summary>
        public virtual bool CanExecute()
        {
            // AssignedResource must be set.
            return (!this.AssignedResource.IsLocked);
        }

        /// <summary>
        /// This method prepares the ActionBlock for execution: set ActionBlock state to running and lock the resource.
        /// </summary>
        public virtual void Execute(int ticks)
        {
            // AssociatedJob must be set. The state becomes Running before the resource is locked,
            // so PropertyChanged handlers run before the lock is taken.
            if (this.AssociatedJob.AssociatedSample == null)
            {
                throw new PalOperationFailedException("No sample associated to this Job");
            }


            // set action block state to running => notify PropertyChanged
            this.State = ActionBlockState.Running;
            // lock resource
            this.AssignedResource.Lock(this);
            executionStartTime = DateTime.Now;
        }

        protected DateTime executionStartTime;
        /// <summary>
        /// Start time of execution
        /// </summary>
        public DateTime ExecutionStartTime
        {
            get { return this.executionStartTime; }
        }

        protected DateTime executionStopTime;
        /// <summary>
        /// Stop time of execution.
        /// </summary>
        public DateTime ExecutionStopTime
        {
            get { return this.executionStopTime; }
        }

        /// <summary>
        /// Does the wrapper method to mark the resource as 'Busy', etc.
        /// </summary>
        public void AllocateResource()
        {
            TimeSlice slice = new TimeSlice(this.AssociatedJob.StartTime + this.StartTime, this.Duration);
            // Books the absolute slice; the returned list index is kept for DeallocateResource.
            this.AssignedResourceIndex = this.AssignedResource.AllocateResource(ref slice);
        }

        /// <summary>
        /// Does the wrapper method to mark the resource as 'Free', etc.
        /// </summary>
        public void DeallocateResource()
        {
            // Rebuilds the slice from current values, so job start, StartTime and Duration must
            // match those used at allocation, or a different slice is freed.
            TimeSlice slice = new TimeSlice(this.AssociatedJob.StartTime + this.StartTime, this.Duration);
            this.AssignedResource.DeallocateResource(slice, this.AssignedResourceIndex);
        }

        protected virtual void OnActionBlockFinished()
        {
            // A Done block is neither unlocked again nor set back to Finished.
            if (this.State == ActionBlockState.Done)
            {
                return;
            }

            // release resource
            this.AssignedResource.UnLock();

            // set action block state to finished => notify PropertyChanged
            this.State = ActionBlockState.Finished;

            // Set after the state change, so PropertyChanged handlers for Finished still see the
            // previous stop time.
            executionStopTime = DateTime.Now;
            logger.Trace(string.Format("OnActionBlockFinished: {0}", this.ToLogString()));
        }

        public virtual void Finish()
        {
            OnActionBlockFinished();
        }

        public abstract ActionBlock Clone();

        #endregion

        #region Event handling

        public event PropertyChangedEventHandler PropertyChanged;

        public event IntegerPropertyChangedEventHandler DurationPropertyChanged;

        public event IntegerPropertyChangedEventHandler StartTimePropertyChanged;
        #endregion

        #region Instructions and property notification

        /// <summary>
        /// Gets the instructions that must be written to the scheduler.
        /// </summary>
        /// <value>The instructions.</value>
        public IEnumerable<ISchedulingInstruction> Instructions
        {
            get;
            set;
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
        #region ToString
        public override string ToString()
        {
            var builder = new StringBuilder();
            // AssociatedJob must be set here, unlike in ToLogString.
            builder.Append(this.AssociatedJob.Id).Append(" - ").Append(this.Id);
            builder.Append(" ").Append(this.Type);
            builder.Append(": ").Append(this.State);
            builder.Append(" \nStart: ").Append(this.AssociatedJob.StartTime + this.StartTime);
            builder.Append(" \nEnd: ").Append(this.AssociatedJob.StartTime + this.StartTime + this.Duration);
            builder.Append(" \nDuration: ").Append(FormatSeconds(this.Duration));

            return builder.ToString();
        }

        public string ToLogString()
        {
            // Without a job, times are printed as offsets rather than absolute values.
            string jobId = this.AssociatedJob == null ? "[?]" : this.AssociatedJob.Id;
            int startTime = this.AssociatedJob == null ? this.StartTime : this.AssociatedJob.StartTime + this.StartTime;
            int endTime = this.AssociatedJob == null ? this.EndTime : this.AssociatedJob.StartTime + this.EndTime;
            return string.Format(CultureInfo.InvariantCulture,
                "{0}.{1}.{2}.{3} [{4} - {5} = {6}s.]", jobId, this.Type, this.Id, this.State,
                        startTime, endTime, this.Duration);
        }

        /// <summary>
        /// Dumps this AB into existing or default log.
        /// </summary>
        public void Dump()
        {
            // Logging failures are only warned about, so dumping from an error path does not
            // replace the exception being thrown.
            try
            {
                logger.Info(this.ToLogString());
            }
            catch (Exception ex)
            {
                logger.WarnException("Unhandled exception occured.", ex);
            }
        }

        /// <summary>
        /// Days are folded into hours, e.g. 90061 s gives "25:01:01".
        /// </summary>
        private static string GetTimeFromSeconds(int seconds)
        {
            var t = TimeSpan.FromSeconds(seconds);

            return string.Format(
                CultureInfo.InvariantCulture,
                "{0:D2}:{1:D2}:{2:D2}",
                t.Hours + t.Days * 24,
                t.Minutes,
                t.Seconds);
        }

        /// <summary>
        /// E.g. 3725 gives "01 hour(s) 02 min. 05 s.", 125 gives "02 min. 05 s." and 45 gives
        /// "45s.".
        /// </summary>
        protected static string FormatSeconds(int seconds)
        {
            var t = TimeSpan.FromSeconds(seconds);

            if (t.Hours + t.Days * 24 > 0)
            {
                return string.Format(
                        CultureInfo.InvariantCulture, 
                        "{0:D2} hour(s) {1:D2} min. {2:D2} s.",
                        t.Hours + t.Days * 24,
                        t.Minutes,
                        t.Seconds);
            }
            if (t.Minutes > 0)
            {
                return string.Format(
                        CultureInfo.InvariantCulture, 
                        "{0:D2} min. {1:D2} s.",
                        t.Minutes,
                        t.Seconds);
            }
            return string.Format(CultureInfo.InvariantCulture, "{0}s.", t.Seconds);
        }

        #endregion

    }
}
