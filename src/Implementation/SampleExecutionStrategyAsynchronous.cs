using System;
using System.Threading;

namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    /// <summary>
    /// Runs a sample on its own thread. At each WaitOverlap or SetBusy the run calls the
    /// action-block-finished callback and waits; the next RunAsync (the next robot block) lets it
    /// go on. When the script ends, the callback is called once more and the sample terminates.
    /// </summary>
    internal class SampleExecutionStrategyAsynchronous : SampleExecutionStrategySynchronous
    {
        private readonly AutoResetEvent waitInWaitOverlap = new AutoResetEvent(false);
        private readonly AutoResetEvent waitUntilWaitOverlap = new AutoResetEvent(false);
        private Thread thread;

        /// <summary>Runs to the end on the calling thread, going on at once at each overlap point.</summary>
        public override void Run(ISample sample)
        {
            Bind(sample, callback => waitInWaitOverlap.Set());
            base.Run(sample);
        }

        public override void RunAsync(ISample sample, AsyncCallback onActionBlockFinishedCallback)
        {
            if (thread != null)
            {
                sample.Context.Environment.ActionBlockFinishedCallback = onActionBlockFinishedCallback;
                waitInWaitOverlap.Set();
                return;
            }

            Bind(sample, onActionBlockFinishedCallback);
            thread = new Thread(() =>
                {
                    base.Run(sample);
                    var callback = sample.Context.Environment.ActionBlockFinishedCallback;
                    if (callback != null)
                    {
                        callback(null);
                    }

                    ((Sample)sample).EndExecution();
                }) { IsBackground = true, Name = "Sample." + sample.SampleId };
            thread.Start();
        }

        public override void Abort()
        {
            // A run waiting at an overlap point goes on and meets the abort request.
            waitInWaitOverlap.Set();
        }

        public override void Dispose()
        {
            waitInWaitOverlap.Dispose();
            waitUntilWaitOverlap.Dispose();
        }

        private void Bind(ISample sample, AsyncCallback onActionBlockFinishedCallback)
        {
            var environment = sample.Context.Environment;
            environment.ActionBlockFinishedCallback = onActionBlockFinishedCallback;
            environment.WaitInWaitOverlap = waitInWaitOverlap;
            environment.WaitUntilWaitOverlap = waitUntilWaitOverlap;
        }
    }
}
