using System.Collections.Generic;

namespace Telbezo.Palplus.SampleLibrary.TimingInformation
{
    /// <summary>The action blocks of all jobs of a job list.</summary>
    public class ActionBlockCollection : List<ActionBlock>
    {
    }
}
