/*
 * Extension helpers used during scheduling and execution. They block until a chromatograph or data
 * system reports ready, clear time-slot allocations across resources, and re-run resource
 * allocation for a set of jobs.
 */
using System.Collections.Generic;
using System.Threading;
using Telbezo.Palplus.Base.Exceptions;
using Telbezo.Palplus.PalPlusApi;
using Telbezo.Palplus.PalPlusObjects.Activities;
using Telbezo.Palplus.SampleLibrary.TimingInformation;
using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary.Resources
{
    public static class ResourceExtensionMethods
    {
        /// <summary>
        /// Does nothing for a null chromatograph. If it is not ready, it runs a WaitForSyncSignal
        /// activity on its Ready signal, which blocks this call until the activity completes.
        /// </summary>
        public static void WaitUntilIsReady(this IChromatograph chromatograph, IActivitySession activitySession,
            IMachineLayerAccess machineLayerAccess)
        {
            if (chromatograph == null)
            {
                return;
            }

            if (!chromatograph.IsReady)
            {
                var waitForSyncSignal = machineLayerAccess.CreateActivity<WaitForSyncSignal>();
                waitForSyncSignal.Signal.Value = chromatograph.Ready;
                machineLayerAccess.ExecuteActivity(activitySession, waitForSyncSignal);
            }
        }

        public static void WaitUntilIsReady(this DataSystem dataSystem, VisitorEnvironment environment)
        {
            if (dataSystem == null)
            {
                return;
            }

            // Polls every 500 ms. An abort is honoured only outside a critical section.
            // AbortRequest is reset to None before throwing, so the request is consumed once. An
            // intrinsic abort throws PalIntrinsicAbortActivityException; any other request throws
            // PalUserAbortActivityException.
            while (!dataSystem.IsReady)
            {
                Thread.Sleep(500);
                if (environment.AbortRequested && !environment.CriticalSection)
                {
                    var intrinsicAbort = environment.AbortRequest == AbortRequest.Intrinsic;
                    environment.AbortRequest = AbortRequest.None;

                    if (intrinsicAbort)
                    {
                        throw new PalIntrinsicAbortActivityException();
                    }

                    throw new PalUserAbortActivityException();
                }
            }
        }

        public static void ClearAllocations(this IEnumerable<Resource> resources)
        {
            foreach (var resource in resources)
            {
                resource.ClearAllocations();
            }
        }

        /// <summary>
        /// Allocates the jobs one after another in enumeration order, so earlier jobs claim time
        /// slots first.
        /// </summary>
        public static void ReallocateResources(this IEnumerable<Job> jobs)
        {
            foreach (var job in jobs)
            {
                OverlappingMethods.AllocateResources(job);
            }
        }
    }
}
