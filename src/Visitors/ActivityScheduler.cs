using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Telbezo.Palplus.Base.Exceptions;
using Telbezo.Palplus.PalPlusApi;
using Telbezo.Palplus.SampleLibrary.Implementation;

namespace Telbezo.Palplus.SampleLibrary.Visitors
{
    /// <summary>
    /// Runs the deferred calls of one run (Invoke in scripts): each is registered with the
    /// machine's signal events, and a timer invokes it in the run's activity session once it is
    /// due.
    /// </summary>
    internal sealed class ActivityScheduler : IActivityScheduler, IDisposable
    {
        private readonly List<IAsyncCall> pending = new List<IAsyncCall>();
        private readonly ISignalEventPublisher signalEventPublisher;
        private readonly IActivitySession session;
        private readonly ILogger executionLogger;
        private readonly Timer timer;

        public ActivityScheduler(ISignalEventPublisher signalEventPublisher, IActivitySession session, ILogger executionLogger)
        {
            this.signalEventPublisher = signalEventPublisher;
            this.session = session;
            this.executionLogger = executionLogger;
            timer = new Timer(state => InvokeDueCalls(), null, 0, 20);
        }

        public void Add(IAsyncCall asyncCall)
        {
            asyncCall.Register(signalEventPublisher);
            lock (pending)
            {
                pending.Add(asyncCall);
            }
        }

        /// <summary>
        /// Blocks until every call has been invoked. A run asked to stop meanwhile ends with the
        /// abort it was asked for, its calls left uninvoked.
        /// </summary>
        public void WaitForPendingCalls(VisitorEnvironment environment)
        {
            while (!environment.AbortRequested)
            {
                lock (pending)
                {
                    if (pending.Count == 0)
                    {
                        return;
                    }
                }

                Thread.Sleep(20);
            }

            throw environment.AbortRequest != AbortRequest.Intrinsic
                      ? (Exception)new PalUserAbortActivityException()
                      : new PalIntrinsicAbortActivityException();
        }

        public void Dispose()
        {
            timer.Dispose();
        }

        private void InvokeDueCalls()
        {
            lock (pending)
            {
                foreach (var asyncCall in pending.Where(call => call.IsDue()).ToList())
                {
                    try
                    {
                        asyncCall.Invoke(session);
                    }
                    catch (Exception exception)
                    {
                        executionLogger.Error("Invoke(" + asyncCall + ") failed", exception);
                    }

                    pending.Remove(asyncCall);
                }
            }
        }
    }
}
