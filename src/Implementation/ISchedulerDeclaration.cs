namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    /// <summary>A scheduler declaration of a script: a supported directive's name and its value.</summary>
    public interface ISchedulerDeclaration
    {
        string Name { get; }
        object Value { get; set; }
    }
}
