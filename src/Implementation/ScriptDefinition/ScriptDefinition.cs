/*
 * Keeps the settable job-level facts about a script: display name, description, version, return
 * value description, processing flags and where its text comes from.
 */
namespace Telbezo.Palplus.SampleLibrary.Implementation.ScriptDefinition
{
    /// <summary>The script of a job with all its parameter descriptions.</summary>
    internal class ScriptDefinition : DefinitionBase, IScriptDefinition
    {
        public ScriptDefinition(IJobBuilder builder)
            : base(builder)
        {
        }

        /// <summary>
        /// The definition's name is the class name as typeof gives it, "ScriptDefinition".
        /// </summary>
        protected override string DefinitionName
        {
            get { return typeof(ScriptDefinition).Name; }
        }

        public string DisplayName { get; set; }

        public string Description { get; set; }

        public string ScriptVersion { get; set; }

        public IScriptParameterDescription ReturnValue { get; set; }

        /// <summary>
        /// Flags combine, e.g. 1 | 4 = 5 means wait for the chromatograph before start, and
        /// overlappable.
        /// </summary>
        public JobProcessingInstruction ProcessingInstruction { get; set; }

        public IScriptSource ScriptSource { get; set; }
    }
}
