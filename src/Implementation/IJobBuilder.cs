namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    /// <summary>Holds the script, method and sample definitions a job is built from.</summary>
    public interface IJobBuilder
    {
        IScriptDefinition ScriptDefinition { get; }
        IMethodDefinition MethodDefinition { get; }
        ISampleDefinition SampleDefinition { get; }
    }
}
