/*
 * Lets any sequence of resources be emptied with one call, which asks each resource in turn to
 * clear its own allocations.
 */
using System.Collections.Generic;
using Telbezo.Palplus.SampleLibrary.Resources;

namespace Telbezo.Palplus.SampleLibrary.TimingInformation
{
    internal static class ResourceListExtensions
    {
        /// <summary>Frees all time slots of each resource.</summary>
        internal static void ClearAllocations(this IEnumerable<Resource> resources)
        {
            // An empty sequence clears nothing and returns at once.
            foreach (var resource in resources)
            {
                resource.ClearAllocations();
            }
        }
    }
}
