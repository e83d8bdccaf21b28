using System;
using System.Collections.Generic;
using System.Linq;

namespace Telbezo.Palplus.SampleLibrary.TimingInformation
{
    /// <summary>A resource's time slices, kept in order of their start.</summary>
    public class TimeSlices : List<TimeSlice>, ICloneable
    {
        public TimeSlices()
        {
        }

        public TimeSlices(IEnumerable<TimeSlice> timeSlices) : base(timeSlices)
        {
        }

        /// <summary>A list of copies of the slices.</summary>
        public object Clone()
        {
            return new TimeSlices(this.Select(slice => (TimeSlice)slice.Clone()));
        }
    }
}
