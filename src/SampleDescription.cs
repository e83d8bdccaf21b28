/*
 * Collects script, method and sample definitions and turns them into a Sample. Each definition is
 * created with a back reference to this builder, and Create reads them, computes a method hash and
 * copies the processing flags.
 */
using System;
using System.Linq;
using Telbezo.Palplus.SampleLibrary.Implementation;
using Telbezo.Palplus.SampleLibrary.Implementation.ScriptDefinition;

namespace Telbezo.Palplus.SampleLibrary
{
    public sealed class SampleDescription : ISampleBuilder, IJobBuilder
    {
        #region Constructors

        public SampleDescription()
        {
            ScriptDefinition = new ScriptDefinition(this);
            MethodDefinition = new MethodDefinition(this);
            SampleDefinition = new SampleDefinition(this);
        }

        #endregion

        #region Implementation/Overrides of IMethodSampleBuilder
        public ISample Create(string sampleId, string displayName)
        {
            if (String.IsNullOrEmpty(sampleId))
            {
                throw new ArgumentNullException("sampleId");
            }

            // Parameters follow the order of the method's parameter descriptions, and that order
            // feeds the hash; a duplicate name would make the hash throw.
            var scriptParameters = MethodDefinition.ParameterDescriptions
                .Select(parameterDescription => MethodDefinition.GetParameter(parameterDescription.Name))
                .Select(parameter => parameter.ToScriptParameter())
                .ToList();
            // The hash covers the method parameters and the script source data but not the sample
            // parameters, so samples differing only in sample parameters share it.
            var methodHash = HashValueCalculation
                .ComputeHash(scriptParameters, ScriptDefinition.ScriptSource.GetHashableData());
            
            var sampleParameters = SampleDefinition.ParameterDescriptions
                .Select(parameterDescription => SampleDefinition.GetParameter(parameterDescription.Name))
                .Select(parameter => parameter.ToScriptParameter())
                .ToList();

            // A missing return value maps to ScriptReturnValueType.None; each wait flag is true
            // only when its bit is set in ProcessingInstruction, so a value with just
            // HasToWaitForCdsBeforeStart gives false for the chromatograph and true for the CDS.
            return new Sample(sampleId, displayName, ScriptDefinition.ScriptSource,
                MethodDefinition.MethodName, methodHash,
                scriptParameters, sampleParameters,
                Equals(ScriptDefinition.ReturnValue, null) ? ScriptReturnValueType.None :
                    ScriptReturnValueType.Create(ScriptDefinition.ReturnValue.BaseType),
                    (ScriptDefinition.ProcessingInstruction & JobProcessingInstruction.HasToWaitForChromatographBeforeStart) == JobProcessingInstruction.HasToWaitForChromatographBeforeStart,
                    (ScriptDefinition.ProcessingInstruction & JobProcessingInstruction.HasToWaitForCdsBeforeStart) == JobProcessingInstruction.HasToWaitForCdsBeforeStart
                );
        }
        #endregion

        #region IJobBuilder Members
        public IScriptDefinition ScriptDefinition { get; private set; }
        public IMethodDefinition MethodDefinition { get; private set; }
        public ISampleDefinition SampleDefinition { get; private set; }
        #endregion
    }
}
