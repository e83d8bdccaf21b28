using System.Collections.Generic;

namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    /// <summary>What the scheduler keeps of a sample: its declarations and scheduling instructions.</summary>
    public interface ISampleMetaData
    {
        IEnumerable<ISchedulerDeclaration> SchedulerDeclarations { get; }
        IEnumerable<ISchedulingInstruction> Instructions { get; }
        void AddOrUpdate(ISchedulerDeclaration declaration);
        void Add(int index, IEnumerable<ISchedulingInstruction> instructions);
    }
}
