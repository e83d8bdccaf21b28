/*
 * Base class for schedulable resources. It combines per-position time-slot bookkeeping, held in a
 * ResourceTimeSlots sized by PositionCount, with a simple lock that a single action block holds.
 * Subclasses override Lock and UnLock for multi-holder locking through the shared isLocked flag.
 * Clone copies the object and gives the copy its own time-slot instance.
 */
using System;
using Telbezo.Palplus.SampleLibrary.TimingInformation;
using NLog;

namespace Telbezo.Palplus.SampleLibrary.Resources
{
    public class Resource : ICloneable
    {
        public const string DefaultRobotArmName = "RobotArmLeft";
        public const string DefaultIncubatorName = "Agitator1";
        public const string DefaultAnalyzerName = "GC1";

        protected static readonly Logger logger = LogManager.GetLogger(typeof(Resource).FullName);

        private ResourceTimeSlots availableTimeSlots;

        /// <summary>
        ///     Initializes a new instance of the Resource class with a single position/index.
        /// </summary>
        /// <param name="identifier"></param>
        /// <param name="resourceType"></param>
        public Resource(string identifier, ResourceType resourceType)
            : this(identifier, resourceType, 1)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the Resource class.
        /// </summary>
        /// <param name="identifier"></param>
        /// <param name="resourceType"></param>
        /// <param name="positionCount"></param>
        public Resource(string identifier, ResourceType resourceType, int positionCount)
        {
            this.Identifier = identifier;
            this.ResourceType = resourceType;
            this.PositionCount = positionCount;
            this.availableTimeSlots = new ResourceTimeSlots(this.PositionCount);
        }

        /// <summary>
        /// Subclasses that override Lock keep their own holders and update isLocked directly. In
        /// those subclasses, lockingActionBlock is left unused.
        /// </summary>
        protected ActionBlock lockingActionBlock;
        protected bool isLocked;

        #region ICloneable Members

        /// <summary>
        ///     Creates a copy of this Resource object.
        /// </summary>
        /// <returns>Resource object that is an exact copy of this Resource.</returns>
        object ICloneable.Clone()
        {
            var clone = (Resource)MemberwiseClone();
            // MemberwiseClone alone would leave both objects pointing at the same
            // ResourceTimeSlots. The field is replaced with the result of that object's Clone.
            clone.availableTimeSlots = (ResourceTimeSlots)this.availableTimeSlots.Clone();
            return clone;
        }

        #endregion

        /// <summary>
        ///     Gets the identifier of the resource.
        /// </summary>
        public string Identifier
        {
            get;
            private set;
        }

        public ResourceType ResourceType { get; private set; }
        /// <summary>
        /// Setting this does not resize availableTimeSlots. OverlappingResource.Update replaces the
        /// slots explicitly after changing it.
        /// </summary>
        public int PositionCount { get; set; }

        /// <summary>
        /// Tries the requested slice first. On -1, FindNextFreeTimeSlot may move the slice through
        /// the ref parameter, and allocation is retried, so the caller sees the shifted slice. The
        /// result can still be -1 if the retry also fails.
        /// </summary>
        public int AllocateResource(ref TimeSlice timeslice)
        {
            int allocatedIndex = this.availableTimeSlots.AllocateTimeSlot(timeslice);

            if (allocatedIndex == -1)
            {
                this.availableTimeSlots.FindNextFreeTimeSlot(ref timeslice);
                allocatedIndex = this.availableTimeSlots.AllocateTimeSlot(timeslice);
            }

            return allocatedIndex;
        }

        public void DeallocateResource(TimeSlice timeSlice, int resourceIndex)
        {
            this.availableTimeSlots.DeallocateTimeSlot(timeSlice, resourceIndex);
        }

        /// <summary>
        /// Single-holder lock: a second Lock returns false until UnLock is called.
        /// </summary>
        public virtual bool Lock(ActionBlock actionblock)
        {
            if (!this.IsLocked)
            {
                this.isLocked = true;
                this.lockingActionBlock = actionblock;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Clears the lock unconditionally, whichever action block took it.
        /// </summary>
        public virtual void UnLock()
        {
            this.isLocked = false;
            this.lockingActionBlock = null;
        }

        public bool IsLocked
        {
            get { return this.isLocked; }
        }


        /// <summary>
        /// Resets only the time-slot allocations. Lock state is left as is.
        /// </summary>
        public void ClearAllocations()
        {
            this.availableTimeSlots.Reset();
        }

        internal ResourceTimeSlots AvailableTimeSlots
        {
            get { return this.availableTimeSlots; }
            set { this.availableTimeSlots = value; }
        }

        /// <summary>
        ///     this prints all timeslices that are available for this resource
        /// </summary>
        public void Dump()
        {
            // Exceptions are caught and logged as warnings, so Dump never throws. The header line
            // is logged once per inner collection of slices.
            try
            {
                foreach (var time in this.availableTimeSlots.TimeSlices)
                {
                    logger.Info(string.Format("Free time slices of resource '{0}':", this.Identifier));

                    foreach (var slice in time)
                    {
                        logger.Info(string.Format("[{0} - {1} = {2}]", slice.StartTime, slice.EndTime, slice.Duration));
                    }
                }
            }
            catch (Exception ex)
            {
                logger.WarnException("Unhandled exception occured.", ex);
            }
        }
    }
}
