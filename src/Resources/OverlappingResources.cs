/*
 * Routes allocation and release requests to the overlapping resource whose ObjectId matches a
 * target id. It also clears reservations by scope across every resource it holds. Lookups that
 * find no resource are logged and reported as false, not thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telbezo.Palplus.Base;
using NLog;

namespace Telbezo.Palplus.SampleLibrary.Resources
{
    public class OverlappingResources
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(OverlappingResources).FullName);

        private IList<IOverlappingResource> resources;

        /// <summary>
        /// The given resources are copied into a new SafeList, so later changes to the source
        /// sequence are not seen here.
        /// </summary>
        public OverlappingResources(IEnumerable<IOverlappingResource> resources)
        {
            var list = new SafeList<IOverlappingResource>();
            list.AddRange(resources);
            this.resources = list;
        }

        public bool TryAllocate(Guid targetId, string scopeName, out int position)
        {
            position = -1;
            var resource = this.FindResource(targetId);
            if (resource == null)
            {
                return false;
            }

            return resource.TryAllocate(scopeName, out position);
        }

        /// <summary>
        /// Returns false only when the resource is not found. It returns true even if no
        /// reservation existed at that position.
        /// </summary>
        public bool Release(Guid targetId, int position)
        {
            var resource = this.FindResource(targetId);
            if (resource == null)
            {
                return false;
            }

            resource.Release(position);

            return true;
        }

        public void ReleaseAll(string scopeName)
        {
            foreach (var resource in this.resources)
            {
                resource.ReleaseAll(scopeName);
            }
        }

        /// <summary>
        /// SingleOrDefault throws InvalidOperationException if two resources share the same
        /// ObjectId. When none match, it logs an error and returns null.
        /// </summary>
        private IOverlappingResource FindResource(Guid resourceId)
        {
            var resource = this.resources.SingleOrDefault(res => res.ObjectId == resourceId);
            if (resource == null)
            {
                logger.Error(string.Format("Resource with ObjectId '{0}' not found.", resourceId));
            }
            return resource;
        }
    }
}
