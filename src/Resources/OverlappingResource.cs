/*
 * Represents a configurable overlapping resource backed by a machine object, whose PositionCount
 * parameter gives its capacity. It tracks two things separately: numbered position reservations
 * per scope, used by TryAllocate and Release, and a queue of locking action blocks that drives
 * IsLocked. As an observer, it reloads the capacity when its machine object is modified and
 * rebuilds its time slots to match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.Base.ParameterFramework;
using Telbezo.Palplus.PalPlusApi;
using Telbezo.Palplus.SampleLibrary.TimingInformation;
using NLog;

namespace Telbezo.Palplus.SampleLibrary.Resources
{
    public class OverlappingResource : Resource, IOverlappingResource, IMachineObjectObserver
    {
        private const string CAPACITY_PARAM_NAME = "PositionCount";

        private readonly IMachineObjectData machineObject;

        /// <summary>
        /// This queue is independent of ReservedPositions. Locking and position reservation do not
        /// affect each other.
        /// </summary>
        private readonly Queue<ActionBlock> lockingActionBlocks = new Queue<ActionBlock>();

        public OverlappingResource(IMachineObjectData machineObject)
            : base(machineObject.Name, ResourceType.OverlappingResource, (int) machineObject.GetValue(CAPACITY_PARAM_NAME))
        {
            this.machineObject = machineObject;
            this.ReservedPositions = new SafeList<Position>();
        }

        public string Name
        {
            get { return this.machineObject.Name; }
        }

        public Guid ObjectId
        {
            get { return this.machineObject.ObjectId; }
        }

        internal IList<Position> ReservedPositions
        {
            get; 
            private set;
        }

        /// <summary>
        /// Reserves the lowest free position, with positions numbered from 1, and tags it with the
        /// scope. For example, with PositionCount 3 and positions 1 and 3 reserved, the result is
        /// position 2. When no room is left, it logs a warning and returns false with position -1.
        /// </summary>
        public bool TryAllocate(string scope, out int position)
        {
            position = -1;

            if (this.PositionCount - this.ReservedPositions.Count <= 0)
            {
                logger.Warn(string.Format("No free overlapping positions available in '{0}'", this.Name));
                return false;
            }

            for (var i = 0; i < this.PositionCount; i++)
            {
                var candidate = i + 1;
                if (this.ReservedPositions.Count(pos => pos.Index == candidate) == 0)
                {
                    position = candidate;
                    this.ReservedPositions.Add(new Position(scope, position));
                    break;
                }
            }

            return true;
        }

        /// <summary>
        /// Removes every reservation at this index, whatever its scope. The matches are copied with
        /// ToArray first so the list is not modified while the query is still enumerating it.
        /// </summary>
        public void Release(int position)
        {
            foreach (var pos in this.ReservedPositions.Where(pos => pos.Index == position).ToArray())
            {
                this.ReservedPositions.Remove(pos);
            }
        }

        /// <summary>
        /// Removes only the reservations made under this scope. Positions held by other scopes stay
        /// reserved.
        /// </summary>
        public void ReleaseAll(string scope)
        {
            foreach (var pos in this.ReservedPositions.Where(pos => pos.Scope == scope).ToArray())
            {
                this.ReservedPositions.Remove(pos);
            }
        }

        /// <summary>
        /// Same queue-based locking as the incubator. The resource becomes locked once
        /// PositionCount action blocks are queued.
        /// </summary>
        public override bool Lock(ActionBlock actionblock)
        {
            if (!this.isLocked && (this.lockingActionBlocks.Count < this.PositionCount))
            {
                this.lockingActionBlocks.Enqueue(actionblock);
                this.isLocked = this.lockingActionBlocks.Count >= this.PositionCount;
                return true;
            }

            return false;
        }

        public override void UnLock()
        {
            try
            {
                if (this.lockingActionBlocks.Count > 0)
                {
                    this.lockingActionBlocks.Dequeue();
                }
            }
            catch (InvalidOperationException)
            {
                // Don't care
            }
            finally
            {
                this.isLocked = this.lockingActionBlocks.Count >= this.PositionCount;
            }
        }

        /// <summary>
        /// Throws ArgumentNullException for null data. It ignores other objects and any change type
        /// except Modified.
        /// </summary>
        public void Update(IMachineObjectData machineObject, MachineObjectChangedType changedType)
        {
            if (machineObject == null)
            {
                throw new ArgumentNullException();
            }

            if (machineObject.ObjectId.Equals(this.machineObject.ObjectId))
            {
                if (changedType == MachineObjectChangedType.Modified)
                {
                    this.PositionCount = (int) machineObject.GetValue(CAPACITY_PARAM_NAME);
                    // The time slots are rebuilt rather than resized, so existing time-slot
                    // allocations are discarded. The lock flag is then recomputed against the new
                    // capacity. For example, with two blocks queued and capacity dropping from 3
                    // to 2, the resource becomes locked.
                    this.AvailableTimeSlots = new ResourceTimeSlots(this.PositionCount);
                    this.isLocked = this.lockingActionBlocks.Count >= this.PositionCount;
                }
            }
        }
    }
}
