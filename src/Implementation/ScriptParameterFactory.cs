/*
 * Gathers the settings of a typed script parameter description one property at a time, then builds
 * the description from them in one step with Create. The type-independent settings can also be set
 * through IScriptParameterFactory; default, bounds and enumeration need the typed class. Each
 * Create call yields a new description.
 */
using System;
using Telbezo.Palplus.Base.ParameterFramework;
using Telbezo.Palplus.Base.Units;

namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    /// <summary>Collects the settings of a script parameter description of type T and creates it.</summary>
    internal class ScriptParameterFactory<T> : IScriptParameterFactory where T : IComparable<T>, IEquatable<T>
    {
        public string Name { get; set; }
        public bool HasBounds { get; set; }
        public bool HasDefault { get; set; }
        public string UnitFamily { get; set; }
        public string BaseType { get; set; }
        public ParameterAttributes Attributes { get; set; }
        public IUnit Unit { get; set; }
        public T DefaultValue { get; set; }
        public T MinValue { get; set; }
        public T MaxValue { get; set; }
        public Enumeration<T> Enumeration { get; set; }

        public IScriptParameterDescription Create()
        {
            // Only the Mandatory bit of Attributes is carried over, as IsMandatory. Default,
            // bounds and enumeration are copied as they stand, even when HasDefault or HasBounds
            // is false.
            return new ScriptParameterDescription<T>(Name)
            {
                BaseType = BaseType,
                UnitFamily = UnitFamily,
                IsMandatory = (Attributes & ParameterAttributes.Mandatory) == ParameterAttributes.Mandatory,
                HasDefault = HasDefault,
                Default = DefaultValue,
                HasBounds = HasBounds,
                MinValue = MinValue,
                MaxValue = MaxValue,
                Unit = Unit,
                Enumeration = Enumeration
            };
        }
    }
}
