/*
 * Wait action block that can absorb the other overlapping wait blocks of its job and later give
 * them back. Coalescing removes those waits from the job's ActionBlocks list, keeps them in a
 * private list and stretches this block's duration to the latest end among them. Expanding
 * restores the saved duration and reinserts the waits ordered by Id. The nullable timing
 * properties are stored as ints, with int.MinValue meaning no value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Telbezo.Palplus.Base.Exceptions;

namespace Telbezo.Palplus.SampleLibrary.TimingInformation
{
    public class WaitOverlapActionBlock : NonRobotActionBlock
    {
        /// <summary>
        /// int.MinValue is the no-value marker, so assigning int.MinValue through a property reads
        /// back as null.
        /// </summary>
        private int nominalWaitTime = int.MinValue;
        private int tolerableProlongation = int.MinValue;
        private int waitStartTime = int.MinValue;

        /// <summary>
        /// Set only in Clone. It is true when the source was coalesced, and then
        /// ExpandOverlappingWaits throws on this copy.
        /// </summary>
        private bool isCoalescedClone = false;
        /// <summary>
        /// Duration before coalescing; ExpandOverlappingWaits restores it and then clears it.
        /// </summary>
        private int? oldDuration = null;

        /// <summary>
        /// Null or empty means not coalesced; IsCoalesced tests exactly that.
        /// </summary>
        private IList<ActionBlock> coalescedOverlappingWaits;


        public override ActionBlock Clone()
        {
            // The copy is shallow, but the clone gets its own absorbed-waits list, so expanding this
            // instance, which clears its list, does not make the clone lose its absorbed waits.
            WaitOverlapActionBlock clone = (WaitOverlapActionBlock)this.MemberwiseClone();
            clone.coalescedOverlappingWaits = coalescedOverlappingWaits == null ? null : coalescedOverlappingWaits.ToList();
            clone.isCoalescedClone = IsCoalesced;
            return clone;
        }

        /// <summary>
        /// Returns the waits absorbed by this call, or an empty array when already coalesced, in
        /// which case the job is left untouched.
        /// </summary>
        public IEnumerable<ActionBlock> CoalesceOverlappingWaits()
        {
            if (!IsCoalesced)
            {
                // find all overlapped waits
                if (AssociatedJob == null)
                {
                    throw new PalInvalidOperationException("Can't coalesce overlapping waits!");
                }
                oldDuration = duration;
                coalescedOverlappingWaits = new List<ActionBlock>();
                // Any other WaitOverlapped block that starts before this wait's nominal end
                // qualifies, including ones that start earlier. If either nullable side is null,
                // the lifted comparison is false and that block is skipped.
                ActionBlock[] overlappingWaits =
                    AssociatedJob.ActionBlocks.Where(ab => 
                        ab.Type == ActionBlockType.WaitOverlapped && !ab.Equals(this) && 
                        ab.WaitStartTime < (WaitStartTime + NominalWaitTime)
                    ).ToArray(); // clone the enumerated collection to allow modification of original collection within foreach loop

                // For example, StartTime 10 and Duration 5 give an end of 15; absorbed waits
                // ending at 12 and 20 raise it to 20, so duration becomes 10.
                int newEndTime = StartTime + Duration;

                // foreach overlapped wait
                foreach (ActionBlock overlappingWait in overlappingWaits)
                {
                    int overlappingEndTime = overlappingWait.StartTime + overlappingWait.Duration;
                    if (overlappingEndTime > newEndTime)
                    {
                        newEndTime = overlappingEndTime;
                    }
                    coalescedOverlappingWaits.Add(overlappingWait);
                    AssociatedJob.ActionBlocks.Remove(overlappingWait);
                }
                duration = newEndTime - StartTime;
                // The field is assigned directly, so listeners are notified here, and only when
                // the value changed. If nothing overlapped, the list stays empty, IsCoalesced
                // stays false and a later call scans again.
                if (duration != oldDuration.Value)
                {
                    NotifyDurationChanged(oldDuration.Value, duration);
                }
                return coalescedOverlappingWaits;
            }
            else
            {
                return new ActionBlock[0];
            }
        }

        public void ExpandOverlappingWaits()
        {
            if (IsCoalesced)
            {
                if (AssociatedJob == null)
                {
                    throw new PalInvalidOperationException("Can't expand overlapping waits!");
                }
                // A clone holds the same absorbed block objects as its source, so only the source
                // may put them back into the job.
                if (isCoalescedClone)
                {
                    throw new PalIllegalStateException("This instance is a clone - can't expand overlapping waits!");
                }

                // Through the property, so listeners are told of the change as when coalescing.
                Duration = oldDuration.Value;
                oldDuration = null;
                foreach (ActionBlock overlappingWait in coalescedOverlappingWaits)
                {
                    // Each wait goes in front of the first block with a larger Id, or at the end
                    // when no block has one. With Ids 1, 2 and 5 in the list, a wait with Id 3
                    // lands at index 2.
                    ActionBlock insertBeforeElement = 
                        AssociatedJob.ActionBlocks.FirstOrDefault(ab => { return (ab.Id > overlappingWait.Id); });

                    if (insertBeforeElement != null)
                    {
                        int insertIndex = AssociatedJob.ActionBlocks.IndexOf(insertBeforeElement);
                        AssociatedJob.ActionBlocks.Insert(insertIndex, overlappingWait);
                    }
                    else
                    {
                        // it is the last element in list
                        AssociatedJob.ActionBlocks.Add(overlappingWait);
                    }
                }
                // Clearing and nulling the list makes IsCoalesced false, so a later
                // CoalesceOverlappingWaits starts over; clones keep their own list.
                coalescedOverlappingWaits.Clear();
                coalescedOverlappingWaits = null;
            }
        }


        public bool IsCoalesced
        {
            get
            {
                return coalescedOverlappingWaits != null && coalescedOverlappingWaits.Any();
            }
        }

        public override int? NominalWaitTime
        {
            get
            {
                return ((nominalWaitTime == int.MinValue) ? null : new int?(nominalWaitTime));
            }
            set
            {
                if (value.HasValue)
                {
                    this.nominalWaitTime = (int)value;
                }
                else
                {
                    nominalWaitTime = int.MinValue;
                }
            }
        }

        public override int? TolerableProlongation
        {
            get
            {
                return ((tolerableProlongation == int.MinValue) ? null : new int?(tolerableProlongation));
            }
            set
            {
                if (value.HasValue)
                {
                    this.tolerableProlongation = (int)value;
                }
                else
                {
                    tolerableProlongation = int.MinValue;
                }
            }
        }

        public override int? WaitStartTime
        {
            get
            {
                return ((waitStartTime == int.MinValue) ? null : new int?(waitStartTime));
            }
            set
            {
                if (value.HasValue)
                {
                    this.waitStartTime = (int)value;
                }
                else
                {
                    waitStartTime = int.MinValue;
                }
            }
        }

        /// <summary>
        /// Needs AssociatedJob to be set, because start and end are shown as the job's start plus
        /// this block's relative times. With a TolerableProlongation of 10 and a Duration of 30,
        /// the duration line shows the range from 30 to 40, as formatted by FormatSeconds.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(AssociatedJob.Id).Append(" - ").Append(this.Id);
            sb.Append(" ").Append(Type);
            sb.Append(": ").Append(State);
            sb.Append(" \nStart: ").Append(AssociatedJob.StartTime + StartTime);
            sb.Append(" \nEnd: ").Append(AssociatedJob.StartTime + StartTime + Duration);
            if (!TolerableProlongation.HasValue)
            {
                sb.Append(" \nDuration: ").Append(ActionBlock.FormatSeconds(Duration));
            }
            else
            {
                sb.Append(" \nDuration(min./max.): ").Append(ActionBlock.FormatSeconds(Duration))
                  .Append(" - ").Append(ActionBlock.FormatSeconds(Duration + TolerableProlongation.GetValueOrDefault()));
            }
            return sb.ToString();
        }
    }
}
