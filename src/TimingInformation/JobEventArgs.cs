/*
 * Event data carrying the Job it was raised for, fixed at construction.
 */
using System;

namespace Telbezo.Palplus.SampleLibrary.TimingInformation
{
    public class JobEventArgs : EventArgs
    {
        public JobEventArgs(Job job)
        {
            this.Job = job;
        }

        public Job Job { get; private set; }
    }

}
