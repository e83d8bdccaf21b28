/*
 * Adds the script-side facts to a typed parameter description: a qualified name that starts equal
 * to the plain name but can be set apart, the script type name and a unit family.
 */
using System;
using Telbezo.Palplus.Base.ParameterFramework;

namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    /// <summary>Description of a script parameter of type T.</summary>
    public class ScriptParameterDescription<T> : ParameterDescription<T>, IScriptParameterDescription where T : IComparable<T>, IEquatable<T>
    {
        public ScriptParameterDescription(string name)
            : base(name)
        {
            QualifiedName = name;
        }

        public string QualifiedName { get; set; }

        public string BaseType { get; set; }

        public string UnitFamily { get; set; }

        public IParameter CreateParameter()
        {
            // Each call makes a new parameter bound to this description.
            return new Parameter<T>(this);
        }
    }
}
