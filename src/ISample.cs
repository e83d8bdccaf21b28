using System;
using Telbezo.Palplus.SampleLibrary.SampleStatus;

namespace Telbezo.Palplus.SampleLibrary
{
    /// <summary>A sample: a script run with its parameters, moving through its states.</summary>
    public interface ISample
    {
        string SampleId { get; }
        SampleState State { get; }
        SampleStatusBase Status { get; }
        ISampleContext Context { get; }
        void ChangeStatus(SampleStatusBase newStatus);
        void BeginExecute(AsyncCallback onActionBlockFinishedCallback);
    }
}
