using System;

namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    /// <summary>Something that runs, blocking or in the background.</summary>
    public interface IExecutable
    {
        void Execute();
        void BeginExecute(AsyncCallback onActionBlockFinishedCallback);
    }
}
