using Telbezo.Palplus.Base.ParameterFramework;
using Telbezo.Palplus.Base.Units;

namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    /// <summary>The type-independent settings of a script parameter description being built.</summary>
    internal interface IScriptParameterFactory
    {
        string Name { set; }
        bool HasBounds { set; }
        bool HasDefault { set; }
        string UnitFamily { set; }
        string BaseType { set; }
        ParameterAttributes Attributes { get; set; }
        IUnit Unit { set; }
    }
}
