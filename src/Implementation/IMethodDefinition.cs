namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    /// <summary>The method parameters of a job and the method's name.</summary>
    public interface IMethodDefinition : IParameterDefinition
    {
        string MethodName { get; set; }
    }
}
