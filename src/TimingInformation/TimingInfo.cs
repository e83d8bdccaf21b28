/*
 * Start time and duration of one scheduled item on an integer clock, with the end time computed
 * from them rather than stored.
 */
namespace Telbezo.Palplus.SampleLibrary.TimingInformation
{
    public class TimingInfo
    {
        public int StartTime { get; set; }
        public int Duration { get; set; }
        public int EndTime { get { return StartTime + Duration; } }

        public string ToLogString()
        {
            return string.Format("[{0} - {1} = {2}s]", StartTime, EndTime, Duration);
        }
    }
}
