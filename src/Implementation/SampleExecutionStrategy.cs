using System;
using NLog;

namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    /// <summary>
    /// Provides an interface of methods a concrete sample execution strategy must implement.
    /// </summary>
    abstract class SampleExecutionStrategy : IDisposable
    {
        /// <summary>
        /// Shared by all derived strategies and named after the base type.
        /// </summary>
        protected static readonly Logger logger = LogManager.GetLogger(typeof(SampleExecutionStrategy).FullName);


        /// <summary>
        /// The main method of the class. It executes the sample.
        /// </summary>
        public abstract void Run(ISample sample);

        /// <summary>
        /// This method returns after starting the sample asynchronously.
        /// </summary>
        public abstract void RunAsync(ISample sample, AsyncCallback onActionBlockFinishedCallback);

        /// <summary>
        /// Called when the sample needs to be aborted.
        /// </summary>
        public abstract void Abort();

        /// <summary>
        /// Empty by default. Derived strategies override it only when they hold something to
        /// release.
        /// </summary>
        public virtual void Dispose()
        {
        }
    }
}
