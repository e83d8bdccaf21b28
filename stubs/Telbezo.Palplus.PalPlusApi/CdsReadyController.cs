// Stand-in for the machine layer's chromatography data system (CDS) readiness
// (Telbezo.Palplus.PalPlusApi): each data system reports per client id whether it is ready;
// waiters are woken on every change.
using System.Collections.Generic;
using System.Threading;

namespace Telbezo.Palplus.PalPlusApi
{
    public sealed class CdsReadyController
    {
        private static readonly CdsReadyController instance = new CdsReadyController();

        private readonly Dictionary<string, bool> readyByClient = new Dictionary<string, bool>();

        private CdsReadyController()
        {
        }

        public static CdsReadyController Instance()
        {
            return instance;
        }

        /// <summary>False for a client whose data system has not reported.</summary>
        public bool IsCdsReady(string clientId)
        {
            lock (readyByClient)
            {
                bool ready;
                return readyByClient.TryGetValue(clientId, out ready) && ready;
            }
        }

        /// <summary>What the data system of the client reports; wakes every waiter.</summary>
        public void SetCdsReady(string clientId, bool ready)
        {
            lock (readyByClient)
            {
                readyByClient[clientId] = ready;
                Monitor.PulseAll(readyByClient);
            }
        }

        /// <summary>Blocks until some data system reports.</summary>
        public void WaitForChangeOfCdsReady()
        {
            lock (readyByClient)
            {
                Monitor.Wait(readyByClient);
            }
        }
    }
}
