using System.Collections.Generic;

namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    /// <summary>The script of a job: its source, all its parameter descriptions, return value and processing flags.</summary>
    public interface IScriptDefinition
    {
        string DisplayName { get; set; }
        string Description { get; set; }
        string ScriptVersion { get; set; }
        IEnumerable<IScriptParameterDescription> ParameterDescriptions { get; set; }
        IScriptParameterDescription ReturnValue { get; set; }
        JobProcessingInstruction ProcessingInstruction { get; set; }
        IScriptSource ScriptSource { get; set; }
    }
}
