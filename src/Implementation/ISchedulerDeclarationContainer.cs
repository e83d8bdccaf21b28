using System.Collections.Generic;

namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    /// <summary>A script's scheduler declarations, at most one for each name.</summary>
    public interface ISchedulerDeclarationContainer : IEnumerable<ISchedulerDeclaration>
    {
    }
}
