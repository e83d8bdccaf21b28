using System;

namespace Telbezo.Palplus.SampleLibrary.Resources
{
    /// <summary>
    /// A machine object with numbered positions that overlapping samples allocate and release.
    /// </summary>
    public interface IOverlappingResource
    {
        Guid ObjectId { get; }
        bool TryAllocate(string scope, out int position);
        void Release(int position);
        void ReleaseAll(string scope);
    }
}
