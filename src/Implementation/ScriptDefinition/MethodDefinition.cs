using Telbezo.Palplus.Base.ParameterFramework;

namespace Telbezo.Palplus.SampleLibrary.Implementation.ScriptDefinition
{
    /// <summary>The method parameters of a job with their values.</summary>
    internal class MethodDefinition : ParameterBase, IMethodDefinition
    {
        public MethodDefinition(IJobBuilder builder)
            : base(builder)
        {
        }

        protected override string DefinitionName
        {
            get { return typeof(MethodDefinition).Name; }
        }

        public string MethodName { get; set; }

        /// <summary>
        /// Adds the description and a parameter holding its default; a null description or a
        /// name already described is ignored.
        /// </summary>
        public void PropagateParameterDefinition(IScriptParameterDescription parameterDescription)
        {
            if (parameterDescription == null || HasParameter(parameterDescription.Name))
            {
                return;
            }

            AddParameterDescription(parameterDescription);
            ((IParameterContainer)this).SetParameter(parameterDescription.CreateParameter());
        }
    }
}
