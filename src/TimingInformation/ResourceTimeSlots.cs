/*
 * Keeps, for one resource, a fixed number of parallel lanes, each a TimeSlices list of free
 * intervals that starts as one item from 0 with length int.MaxValue. AllocateTimeSlot carves a
 * slice out of the first lane that holds it and returns that lane's index. DeallocateTimeSlot
 * gives a slice back to a named lane and merges touching intervals, while FindNextFreeTimeSlot
 * only looks, moving the slice later when nothing holds it. Every public member that reads or
 * changes the lanes takes syncObject, and Clone builds a new lane list from each lane's Clone.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Telbezo.Palplus.Base;
using NLog;

namespace Telbezo.Palplus.SampleLibrary.TimingInformation
{
    public sealed class ResourceTimeSlots : ICloneable
    {
        #region member fields

        /// <summary>
        /// One list of free intervals per lane; a list's position here is the lane index handed out
        /// by the allocation and search methods.
        /// </summary>
        List<TimeSlices> timeSlices;

        readonly object syncObject = new object();

        /// <summary>
        /// Lane count, fixed at construction; Reset rebuilds this many lanes, and
        /// DeallocateTimeSlot and the searches use it as the index bound.
        /// </summary>
        int count;
        #endregion member fields

        public ResourceTimeSlots(int count)
        {
            this.count = count;
            this.Initialize(count);
        }

        /// <summary>
        /// Gives an instance with no lanes, on which AllocateTimeSlot returns -1.
        /// </summary>
        ResourceTimeSlots()
            : this(0)
        {
        }

        void Initialize(int count)
        {
            this.timeSlices = new List<TimeSlices>();
        
            for (int i = 0; i < count; i++)
            {
                // Each lane starts fully free, as one interval from 0 with length int.MaxValue.
                timeSlices.Add(
                    new TimeSlices(
                        new List<TimeSlice>
                            {
                                new TimeSlice(0, int.MaxValue)
                            }));
            }
        }

        /// <summary>
        /// Tries lanes in index order and stops at the first one FitTimeSlice can carve the slice
        /// from. Returns that index, or -1 if no lane holds the slice as it stands, since this
        /// method never moves it.
        /// </summary>
        public int AllocateTimeSlot(TimeSlice timeslice)
        {
            int selected = -1;

            lock (syncObject)
            {
                foreach (TimeSlices list in timeSlices)
                {
                    selected = FitTimeSlice(list, timeslice);
                    if (selected >= 0)
                    {
                        break;
                    }
                }
            }
            return selected;
        }

        public void DeallocateTimeSlot(TimeSlice timeSlice, int resourceIndex)
        {
            // lock list and get index
            lock (syncObject)
            {
                // An index outside 0 to Count-1, such as -1 from a failed allocation, is ignored
                // without any error.
                if (0 <= resourceIndex && resourceIndex < Count)
                {
                    TimeSlices list = timeSlices[resourceIndex];

                    // start processing 
                    foreach (TimeSlice item in list)
                    {
                        // At the first free item starting after the slice's end, the slice is
                        // joined on its left: the previous item grows when it ends exactly at the
                        // slice's start, the slice itself is inserted when there is a gap on both
                        // sides, and it goes to the front when this is the first item.
                        if (item.StartTime > timeSlice.EndTime)
                        {
                            int index = list.IndexOf(item);
                            if (index > 0)
                            {
                                TimeSlice prevItem = list[index - 1];
                                if (prevItem.EndTime == timeSlice.StartTime)
                                {
                                    prevItem.Duration += timeSlice.Duration;
                                }
                                else if (prevItem.EndTime < timeSlice.StartTime && item.StartTime > timeSlice.EndTime)
                                {
                                    // The passed instance itself goes into the lane, so it belongs
                                    // to this list afterwards and later allocations may change it.
                                    list.Insert(index, timeSlice);
                                }
                            }
                            else
                            {
                                list.Insert(0, timeSlice);
                            }
                        }
                        else
                        {
                            // An item starting at or inside the slice is stretched back to the
                            // slice's start. Example: lane [0,30),[40,100) given back [30,40):
                            // [0,30) is passed over, [40,100) becomes [30,100), and the merge
                            // joins it with [0,30) into [0,100).
                            if (item.StartTime == timeSlice.EndTime)
                            {
                                item.StartTime = timeSlice.StartTime;
                                item.Duration += timeSlice.Duration;
                            }
                            else if (item.StartTime < timeSlice.EndTime && item.StartTime >= timeSlice.StartTime)
                            {
                                item.Duration += item.StartTime - timeSlice.StartTime;
                                item.StartTime = timeSlice.StartTime;

                            }
                            else
                            {
                                // Items lying wholly before the slice are passed over without a
                                // merge.
                                continue;
                            }
                        }
                        // Runs after any change that can leave two items touching; break ends the
                        // loop so the changed list is not enumerated further.
                        MergeTimeSlices(list);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first lane with a free item that holds the slice, leaving the lanes as they
        /// are; otherwise ShiftToNextFreeTimeSlot moves timeSlice.StartTime later and its lane is
        /// returned.
        /// </summary>
        public int FindNextFreeTimeSlot(ref TimeSlice timeSlice)
        {
            int selected = -1;

            lock (syncObject)
            {
                for (int i = 0; i < Count; i++)
                {
                    foreach (var item in timeSlices[i])
                    {
                        if (item.Contains(timeSlice))
                        {
                            return i;
                        }
                    }
                }

                // No free slot found
                if (selected == -1)
                {
                    selected = ShiftToNextFreeTimeSlot(ref timeSlice);
                }
            }
            return selected;
        }

        #region private methods

        /// <summary>
        /// Carves the slice out of the first item of this lane that holds it. A slice at the item's
        /// start shrinks it from the front, one at its end shrinks it from the back, and otherwise
        /// the item is cut at the slice and a new item for the rest is inserted after it. Returns
        /// the lane's position in timeSlices, or -1.
        /// </summary>
        int FitTimeSlice(TimeSlices list, TimeSlice timeslice)
        {
            int selected = -1;
            TimeSlice emptiedItem = null;

            foreach (TimeSlice item in list)
            {
                if (item.Contains(timeslice))
                {
                    int saveStart = item.StartTime;
                    int saveDuration = item.Duration;

                    if (item.StartTime == timeslice.StartTime)
                    {
                        item.StartTime = timeslice.EndTime;
                        item.Duration = item.Duration - timeslice.Duration;
                    }
                    else if (item.EndTime == timeslice.EndTime)
                    {
                        item.Duration = item.Duration - timeslice.Duration;
                    }
                    else
                    {
                        item.Duration = timeslice.StartTime - item.StartTime;

                        list.Insert(list.IndexOf(item) + 1,
                            new TimeSlice(timeslice.EndTime, saveStart + saveDuration - timeslice.EndTime));
                    }
                    // An item used up exactly, e.g. [10,20) allocated whole, is removed after the
                    // loop, not inside it.
                    if (item.Duration == 0)
                    {
                        emptiedItem = item;
                    }

                    selected = this.timeSlices.IndexOf(list);

                    break;
                }
            }
            if (emptiedItem != null)
            {
                list.Remove(emptiedItem);
            }
            return selected;
        }

        /// <summary>
        /// Takes, across lanes, the free item at or after the slice start with enough length and
        /// the smallest delay, with ties going to the higher lane, then moves timeSlice.StartTime
        /// by that delay; returns -1 when nothing qualifies.
        /// </summary>
        int ShiftToNextFreeTimeSlot(ref TimeSlice timeSlice)
        {
            int selected = -1;
            int shift = int.MaxValue;

            for (int i = 0; i < Count; i++)
            {
                foreach (TimeSlice item in timeSlices[i])
                {
                    if (item.StartTime >= timeSlice.StartTime && item.Duration >= timeSlice.Duration)
                    {
                        int delay = item.StartTime - timeSlice.StartTime;
                        if (delay <= shift)
                        {
                            shift = delay;
                            selected = i;

                            break;
                        }
                    }
                }

            }
            timeSlice.StartTime = timeSlice.StartTime + shift;

            return selected;
        }

        /// <summary>
        /// Sorts the lane, then folds each item into the next when it reaches that item's start and
        /// the next ends later; folded items are removed after the loop. Lanes of zero or one item
        /// are left as they are.
        /// </summary>
        static void MergeTimeSlices(TimeSlices timeSlices)
        {
            if (timeSlices.Count <= 1)
            {
                return;
            }
            timeSlices.Sort();

            List<TimeSlice> removeTimeSlices = new List<TimeSlice>();
            TimeSlice item = timeSlices[0];

            for (int i = 1; i < timeSlices.Count; i++)
            {
                TimeSlice nextItem = timeSlices[i];

                if (item.EndTime >= nextItem.StartTime &&
                    item.EndTime < nextItem.EndTime)
                {
                    // For touching items, e.g. [0,30) and [30,100), the next becomes [0,100).
                    nextItem.StartTime = item.StartTime;
                    nextItem.Duration += item.Duration;
                    removeTimeSlices.Add(item);
                }
                item = nextItem;
            }

            foreach (TimeSlice timeslice in removeTimeSlices)
            {
                timeSlices.Remove(timeslice);
            }
        }

        #endregion private methods

        #region properties
        /// <summary>
        /// A read-only wrapper over the live lane list; the lock covers only creating it, and the
        /// lanes inside stay mutable.
        /// </summary>
        public ReadOnlyCollection<TimeSlices> TimeSlices
        {
            get
            {
                lock (syncObject)
                {
                    return this.timeSlices.AsReadOnly();
                }
            }
        }

        public int Count
        {
            get { return count; }
        }

        /// <summary>
        /// Drops all bookings and rebuilds Count fully free lanes.
        /// </summary>
        public void Reset()
        {
            lock (syncObject)
            {
                this.timeSlices.Clear();
                Initialize(Count);
            }
        }

        #endregion properties
        #region ICloneable

        public object Clone()
        {
            ResourceTimeSlots clone = null;

            lock (syncObject)
            {
                // MemberwiseClone copies count and also the syncObject reference, so the clone
                // locks on the same object as this instance; only the lane list is replaced, by
                // one filled from each lane's Clone.
                clone = (ResourceTimeSlots)this.MemberwiseClone();
                clone.timeSlices = new List<TimeSlices>();

                foreach (TimeSlices timeSlice in this.timeSlices)
                {
                    clone.Add((TimeSlices)timeSlice.Clone());
                }
            }

            return clone;
        }

        /// <summary>
        /// Called only from Clone; there it re-enters the shared lock on the same thread, which
        /// Monitor allows.
        /// </summary>
        void Add(TimeSlices timeslices)
        {
            lock (syncObject)
            {
                this.timeSlices.Add(timeslices);
            }
        }

        #endregion ICloneable
    }
}
