using System;
using System.Collections.Generic;

namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    /// <summary>
    /// compares signalevents using object id and timestamp (down to second precision)
    /// </summary>
    public class SignalEventEqualityComparer : IEqualityComparer<SignalEvent>
    {
        /// <summary>
        /// Determines whether the two signal events are equal.
        /// </summary>
        /// <param name="x">The first event.</param>
        /// <param name="y">The second event.</param>
        /// <returns><c>true</c> if both events have the same object id and timestamp to the second; otherwise, <c>false</c>.</returns>
        public bool Equals(SignalEvent x, SignalEvent y)
        {
         // Events are equal when the ObjectIds match and the timestamps share date, hour, minute
         // and second; the sub-second part is ignored. For example, 10:15:30.100 equals
         // 10:15:30.900, but 10:15:30.900 and 10:15:31.000 differ.
         if( x.ObjectId.Equals(y.ObjectId))
         {
            if (x.Timestamp.Second == y.Timestamp.Second)
            {
               if (x.Timestamp.Minute == y.Timestamp.Minute)
               {
                  if (x.Timestamp.Hour == y.Timestamp.Hour)
                  {
                     if (x.Timestamp.Date==y.Timestamp.Date) return true;
                  }
               }
            }
         }
         return false;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.</returns>
        public int GetHashCode(SignalEvent obj)
        {
           // Dropping the sub-second ticks keeps the hash consistent with Equals. For example,
           // 12:00:05.750 hashes as 12:00:05.000.
           var timestampToSecond = obj.Timestamp.AddTicks(-(obj.Timestamp.Ticks % TimeSpan.TicksPerSecond));
           return obj.ObjectId.GetHashCode()^timestampToSecond.GetHashCode();
        }
    }
}
