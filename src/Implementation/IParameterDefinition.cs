using System.Collections.Generic;
using Telbezo.Palplus.Base.ParameterFramework;

namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    /// <summary>Parameter descriptions with their values.</summary>
    public interface IParameterDefinition : IParameterContainer
    {
        IEnumerable<IScriptParameterDescription> ParameterDescriptions { get; }

        /// <summary>Adds the description and a parameter holding its default value.</summary>
        void PropagateParameterDefinition(IScriptParameterDescription parameterDescription);
    }
}
