namespace Telbezo.Palplus.SampleLibrary.Implementation.ScriptDefinition
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Telbezo.Palplus.Base.ParameterFramework;
    using Telbezo.Palplus.Base.Units;

    /// <summary>
    /// This is the base class for <see cref="IParameterDescriptionContainer"/> to be shared
    /// within the <see cref="Telbezo.Palplus.SampleLibrary.Implementation.ScriptDefinition"/> namespace context.
    /// </summary>
    /// <remarks>As the <see cref="IParameterDescriptionContainer.DescriptionName"/> has to be set by the deriving
    /// class a <see cref="DefinitionName"/> getter is provided. When derived the value of the
    /// <see cref="DefinitionName"/> may be overridden and hold a final <see cref="DefinitionName"/> which
    /// returned instead.</remarks>
    internal abstract class DefinitionBase : IParameterDescriptionContainer
    {
        /// <summary>
        /// Never null; the constructor refuses a missing builder.
        /// </summary>
        private readonly IJobBuilder builder;

        /// <summary>
        /// The parameter descriptions of this container, accessed by their name.
        /// </summary>
        private readonly Dictionary<string, IScriptParameterDescription> parameterDescriptions = new Dictionary<string, IScriptParameterDescription>();

        protected DefinitionBase(IJobBuilder builder)
        {
            if (builder == null)
            {
                throw new ArgumentNullException("builder");
            }

            this.builder = builder;
        }

        /// <summary>
        /// The name of the <see cref="IParameterDescriptionContainer"/> that's taken
        /// in order to set the <see cref="DescriptionName"/> property with.
        /// </summary>
        /// <remarks>Deriving an <see cref="IParameterDescriptionContainer"/> the existing
        /// implementations use the auto-generated class name whereby it's sufficient to only
        /// maintain one place where the name is defined, as it's generated automatically.</remarks>
        protected abstract string DefinitionName { get; }

        protected IJobBuilder Builder
        {
            get
            {
                return this.builder;
            }
        }

        /// <summary>
        /// Adds a <see cref="IScriptParameterDescription"/> to the internal dictionary.
        /// </summary>
        /// <param name="parameterDescription">The <see cref="IScriptParameterDescription"/>.</param>
        /// <remarks>A <c>null</c> description or one whose name is already contained is ignored.</remarks>
        protected void AddParameterDescription(IScriptParameterDescription parameterDescription)
        {
            // Keyed by Name. The first description with a name wins, and a later one with the same
            // name is silently dropped.
            if (parameterDescription != null && !this.parameterDescriptions.ContainsKey(parameterDescription.Name))
            {
                this.parameterDescriptions.Add(parameterDescription.Name, parameterDescription);
            }
        }

        /// <summary>
        /// Gets the <see cref="IScriptParameterDescription"/> with matching name.
        /// </summary>
        public IScriptParameterDescription GetParameterDescription(string parameterName)
        {
            // Returns null if the description found is not an IScriptParameterDescription.
            return ((IParameterDescriptionContainer)this).GetParameterDescription(parameterName) as IScriptParameterDescription;
        }

        /// <summary>
        /// Returns a <see cref="ScriptParameterDescription{T}"/> describing this instance.
        /// </summary>
        /// <typeparam name="T">The type describing the parameter description.</typeparam>
        /// <param name="parameterName">The name of the requested <see cref="ScriptParameterDescription{T}"/>.</param>
        /// <returns>An instance of a specialized parameter description class dealing with the <typeparamref name="T"/> operations.</returns>
        /// <remarks>
        /// <para>The returned <see cref="ScriptParameterDescription{T}"/> can be used to describe the operations
        /// on the <see cref="Parameter{T}"/>.</para>
        /// </remarks>
        public ScriptParameterDescription<T> GetParameterDescription<T>(string parameterName) where T : IComparable<T>, IEquatable<T>
        {
            // Returns null when T does not match, e.g. asking for double on an int description.
            return ((IParameterDescriptionContainer)this).GetParameterDescription(parameterName) as ScriptParameterDescription<T>;
        }

        /// <summary>
        /// See description at <see cref="IParameterDescriptionContainer.GetParameterDescription(string)"/>.
        /// </summary>
        IParameterDescription IParameterDescriptionContainer.GetParameterDescription(string parameterName)
        {
            return ParameterDescriptionContainerUtility<IScriptParameterDescription>.GetParameterDescription(this.parameterDescriptions, parameterName);
        }

        /// <summary>
        /// Returns a <see cref="IParameterDescription{T}"/> describing this instance.
        /// </summary>
        /// <typeparam name="T">The type describing the parameter description.</typeparam>
        /// <param name="parameterName">The name of the requested <see cref="ScriptParameterDescription{T}"/>.</param>
        /// <returns>An instance of a specialized parameter description class dealing with the <typeparamref name="T"/> operations.</returns>
        /// <remarks>
        /// <para>The returned <see cref="IParameterDescription{T}"/> can be used to describe the operations
        /// on the <see cref="Parameter{T}"/>.</para>
        /// </remarks>
        IParameterDescription<T> IParameterDescriptionContainer.GetParameterDescription<T>(string parameterName)
        {
            // Uses a hard cast, so a type mismatch throws InvalidCastException instead of
            // returning null as the public generic overload does.
            return (IParameterDescription<T>)ParameterDescriptionContainerUtility<IScriptParameterDescription>.GetParameterDescription(this.parameterDescriptions, parameterName);
        }

        /// <summary>
        /// See description at <see cref="IParameterDescriptionContainer.DescriptionName"/>.
        /// </summary>
        string IParameterDescriptionContainer.DescriptionName
        {
            get { return this.DefinitionName; }
        }

        /// <summary>
        /// See description at <see cref="IParameterDescriptionContainer.HasParameter"/>.
        /// </summary>
        public bool HasParameter(string parameterName)
        {
            // Exact key match with the dictionary's default comparer, so names are case-sensitive.
            return this.parameterDescriptions.ContainsKey(parameterName);
        }

        /// <summary>
        /// See description at <see cref="IParameterDescriptionContainer.ParameterCount"/>.
        /// </summary>
        public int ParameterCount
        {
            get { return this.parameterDescriptions.Count; }
        }

        /// <summary>
        /// See description at <see cref="IParameterDescriptionContainer.ParameterDescriptions"/>.
        /// </summary>
        IEnumerable<IParameterDescription> IParameterDescriptionContainer.ParameterDescriptions
        {
            // Follows the dictionary's enumeration order, which is not guaranteed to be the order
            // descriptions were added.
            get { return this.parameterDescriptions.Values.Cast<IParameterDescription>(); }
        }

        /// <summary>
        /// Gets or sets all parameter description as <see cref="IScriptParameterDescription"/>.
        /// </summary>
        public IEnumerable<IScriptParameterDescription> ParameterDescriptions
        {
            get
            {
                return this.parameterDescriptions.Values;
            }

            set
            {
                // The old descriptions are cleared first. A null sequence leaves the container
                // empty, and duplicates in the sequence keep only the first.
                this.parameterDescriptions.Clear();
                if (value != null)
                {
                    foreach (var parameter in value)
                    {
                        AddParameterDescription(parameter);
                    }
                }
            }
        }
    }
}
