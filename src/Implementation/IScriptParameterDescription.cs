using Telbezo.Palplus.Base.ParameterFramework;

namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    /// <summary>Description of a script parameter or variable.</summary>
    public interface IScriptParameterDescription : IParameterDescription
    {
        /// <summary>The name the script environment knows the value by.</summary>
        string QualifiedName { get; }

        /// <summary>The script type name (e.g. Integer, Float, a machine object type).</summary>
        string BaseType { get; }

        /// <summary>A parameter with the default value, or the type's default when there is none; unchecked.</summary>
        IParameter CreateParameter();
    }
}
