/*
 * Extension methods on Job that plan it against its resources' free time. CheckOverlapping keeps
 * asking CalculateShift how much later the job must start so that every action block fits into a
 * free interval of its assigned resource, and adds that amount to job.StartTime until no shift is
 * needed. CalculateShift works on clones of each resource's free-slot lanes and carves each placed
 * block out of them, so later blocks of the same job on that resource see the time as taken.
 * AllocateResources and DeallocateResources then book or release each block on its real resource.
 */
using System;
using System.Collections.Generic;
using NLog;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.Base.Exceptions;
using Telbezo.Palplus.SampleLibrary.Resources;

namespace Telbezo.Palplus.SampleLibrary.TimingInformation
{
    public static class OverlappingMethods
    {
        private static readonly Logger logger =
            LogManager.GetLogger(typeof(OverlappingMethods).FullName);

        #region public methods
        /// <summary>
        /// after resource timing prediction analysis check whether job overlaps
        /// </summary>
        /// <param name="job">the job</param>
        public static void CheckOverlapping(this Job job)
        {
            // Counts passes, including the last one, so the 101st pass throws even if it would
            // need no shift; at most 100 passes can finish.
            int loopCounter = 0;
            int calculated;

            do
            {
                calculated = CalculateShift(job);

                // new start time shift required
                if (calculated > 0)
                {
                    // Example: a job at 100 with a block at offset 10 lasting 5 needs [110,115);
                    // if the resource is free only from 120, the shift is 10, the job moves to
                    // 110, and the next pass finds [120,125) free and returns 0.
                    job.StartTime += calculated;
                }

                loopCounter++;
                if (loopCounter > 100)
                {
                    string message = string.Format("Loop count exceeds maximum of 100.");
                    logger.Error(message);

                    foreach (var actionBlock in job.ActionBlocks)
                    {
                        actionBlock.Dump();
                        actionBlock.AssignedResource.Dump();
                    }
                    throw new PalIllegalStateException(message);
                }
            } while (calculated > 0);
        }

        /// <summary>
        /// allocate resource for particular action block in job
        /// </summary>
        /// <param name="job"></param>
        public static void AllocateResources(this Job job)
        {
            foreach (var actionBlock in job.ActionBlocks)
            {
                actionBlock.AllocateResource();
            }
        }

        /// <summary>
        /// deallocate resources for action blocks in job
        /// </summary>
        /// <param name="job"></param>
        public static void DeallocateResources(this Job job)
        {
            foreach (var actionBlock in job.ActionBlocks)
            {
                actionBlock.DeallocateResource();
            }
        }

        /// <summary>
        /// get a list of all used resources
        /// </summary>
        /// <param name="job"></param>
        /// <returns></returns>
        public static List<Resource> GetResources(this Job job)
        {
            // Distinct resources in block order; blocks without a resource are left out.
            List<Resource> resourceList = new List<Resource>();
            foreach (var actionBlock in job.ActionBlocks)
            {
                if (actionBlock.AssignedResource != null && !resourceList.Contains(actionBlock.AssignedResource))
                {
                    resourceList.Add(actionBlock.AssignedResource);
                }
            }
            return resourceList;
        }
        #endregion public methods

        #region private methods
        /// <summary>
        /// Returns the largest delay any block of the job needs at the job's current start, or 0 if
        /// every block fits where it is; throws when a block's resource has no lane with room from
        /// that time on.
        /// </summary>
        private static int CalculateShift(Job job)
        {
            int maxShift = 0;

            List<Resource> resourceList = GetResources(job);
            Dictionary<Resource, TimeSlices[]> resourceTimeslots =
                new Dictionary<Resource, TimeSlices[]>();

            foreach (Resource resource in resourceList)
            {
                int index = 0;
                // The lanes are put through Clone, and the carving below works on those clones.
                TimeSlices[] copies = new TimeSlices[resource.AvailableTimeSlots.Count];
                foreach (TimeSlices item in resource.AvailableTimeSlots.TimeSlices)
                {
                    copies[index] = (TimeSlices)item.Clone();
                    index++;
                }
                resourceTimeslots.Add(resource, copies);
            }

            foreach (ActionBlock actionBlock in job.ActionBlocks)
            {
                // set starttime of actionblock
                TimeSlice timedActionBlock = new TimeSlice(job.StartTime + actionBlock.StartTime, actionBlock.Duration);
                // Every block needs an AssignedResource: GetResources leaves null ones out of the
                // dictionary, and this lookup throws for them.
                TimeSlices[] availableTimeSlices = resourceTimeslots[actionBlock.AssignedResource];

                // Also stores the lane index on the block; timedActionBlock comes back with a
                // later StartTime when no lane held it at the planned time.
                actionBlock.AssignedResourceIndex = FindNextFreeTimeSlot(ref availableTimeSlices, ref timedActionBlock);
                if (actionBlock.AssignedResourceIndex == -1)
                {
                    string message = string.Format("Illegal resource index -1 for resource '{0}'", actionBlock.AssignedResourceType);
                    logger.Error(message);
                    actionBlock.AssignedResource.Dump();
                    throw new PalIllegalStateException(message);
                }

                // Zero when the block fitted at its planned time, otherwise how far
                // ShiftToNextFreeTimeSlot moved it.
                int delay = timedActionBlock.StartTime - job.StartTime - actionBlock.StartTime;

                maxShift = (delay > maxShift) ? delay : maxShift;
            }

            return maxShift;
        }

        /// <summary>
        /// find start time
        /// </summary>
        /// <param name="availableTimeSlices"></param>
        /// <param name="timeSlice"></param>
        /// <returns></returns>
        static int FindNextFreeTimeSlot(ref TimeSlices[] availableTimeSlices, ref TimeSlice timeSlice)
        {
            // Lanes are searched in index order, and the first free item whose Contains holds the
            // slice is split around it, so the lowest lane with room wins.
            int selected = -1;

            for (int i = 0; i < availableTimeSlices.Length; i++)
            {
                foreach (var item in availableTimeSlices[i])
                {
                    if (item.Contains(timeSlice))
                    {
                        int saveStart = item.StartTime;
                        int saveDuration = item.Duration;

                        // The three carve cases for a free item [0,100): slice [0,10) leaves
                        // [10,100); slice [90,100) leaves [0,90); slice [30,40) leaves [0,30) plus
                        // a new item [40,100) inserted right after it.
                        if (item.StartTime == timeSlice.StartTime)
                        {
                            item.StartTime = timeSlice.EndTime;
                            item.Duration = item.Duration - timeSlice.Duration;
                        }
                        else if (item.EndTime == timeSlice.EndTime)
                        {
                            item.Duration = item.Duration - timeSlice.Duration;
                        }
                        else
                        {
                            item.Duration = timeSlice.StartTime - item.StartTime;

                            availableTimeSlices[i].Insert(
                                availableTimeSlices[i].IndexOf(item) + 1,
                                new TimeSlice(timeSlice.EndTime, saveStart + saveDuration - timeSlice.EndTime));
                        }

                        return i;
                    }
                }
            }

            // No free slot found
            if (selected == -1)
            {
                // Reached only when no lane holds the slice at its current time; the slice is then
                // moved later and the chosen lane is returned without carving.
                selected = ShiftToNextFreeTimeSlot(ref availableTimeSlices, ref timeSlice);
            }

            return selected;
        }

        /// <summary>
        /// Across all lanes, takes the free item starting at or after the slice with enough
        /// duration and the smallest delay; ties go to the later lane. Returns -1 when no item
        /// qualifies.
        /// </summary>
        static int ShiftToNextFreeTimeSlot(ref TimeSlices[] availableTimeSlices, ref TimeSlice timeSlice)
        {
            int selected = -1;
            int shift = int.MaxValue;

            for (int i = 0; i < availableTimeSlices.Length; i++)
            {
                foreach (var item in availableTimeSlices[i])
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

            // Moves the slice by the chosen delay, e.g. slice at 110 and a qualifying item at 120
            // gives StartTime 120.
            timeSlice.StartTime = timeSlice.StartTime + shift;

            return selected;
        }
        #endregion private methods
    }
}
