namespace Telbezo.Palplus.SampleLibrary.Implementation.ScriptDefinition
{
    using System;
    using System.Collections.Generic;

    using Telbezo.Palplus.Base.ParameterFramework;
    using Telbezo.Palplus.Base.Units;

    /// <summary>
    /// This is the class, which each script has to inherit.
    /// </summary>
    internal abstract class ParameterBase : DefinitionBase, IParameterContainer
    {
        /// <summary>
        /// Values are kept apart from descriptions; a name may have a description without a stored
        /// parameter.
        /// </summary>
        private readonly Dictionary<string, IParameter> parameters = new Dictionary<string, IParameter>();

        protected ParameterBase(IJobBuilder builder)
            : base(builder)
        {
        }

        /// <summary>
        /// Set by every write, even one that stores an equal value, and never reset in this class.
        /// </summary>
        protected bool IsDirty { get; private set; }

        string IParameterContainer.Name
        {
            get { return this.DefinitionName; }
        }

        IParameterDescriptionContainer IParameterContainer.DescriptionContainer
        {
            // The container describes itself, so all checks use the descriptions added through
            // AddParameterDescription.
            get { return this; }
        }

        IEnumerable<IParameter> IParameterContainer.Parameters
        {
            get { return ParameterContainerUtility.GetParameters(this.parameters); }
        }

        /// <summary>
        /// See description at <see cref="IParameterContainer.GetParameter"/>.
        /// </summary>
        IParameter IParameterContainer.GetParameter(string parameterName)
        {
            return ParameterContainerUtility.GetParameter(this.parameters, parameterName);
        }

        /// <summary>
        /// See description at <see cref="IParameterContainer.SetParameter"/>.
        /// </summary>
        void IParameterContainer.SetParameter(IParameter parameter)
        {
            ParameterContainerUtility.SetParameter(this.parameters, parameter);
            // Set only after the utility returns, so a write that throws leaves the flag
            // unchanged.
            this.IsDirty = true;
        }

        /// <summary>
        /// See description at <see cref="IParameterContainer.GetParameter{T}"/>.
        /// </summary>
        Parameter<T> IParameterContainer.GetParameter<T>(string parameterName)
        {
            return ParameterContainerUtility.GetParameter<T>(this.parameters, parameterName);
        }

        /// <summary>
        /// See description at <see cref="IParameterContainer.TryGetValue&lt;T>"/>.
        /// </summary>
        bool IParameterContainer.TryGetValue<T>(string parameterName, out T value)
        {
            // Read paths never touch IsDirty.
            return ParameterContainerUtility.TryGetValue(this, this.parameters, parameterName, out value);
        }

        /// <summary>
        /// Returns the value of an parameter.
        /// </summary>
        /// <typeparam name="T">The parameter type.</typeparam>
        /// <param name="parameterName">The name of the parameter.</param>
        /// <returns>The value of the parameter.</returns>
        public T GetValue<T>(string parameterName) where T : IComparable<T>, IEquatable<T>
        {
            return ParameterContainerUtility.GetValue<T>(this, this.parameters, parameterName);
        }

        /// <summary>
        /// Returns the value of an parameter.
        /// </summary>
        /// <param name="parameterName">The name of the parameter.</param>
        /// <returns>The value of the parameter.</returns>
        public object GetValue(string parameterName)
        {
            return ParameterContainerUtility.GetValue(this, this.parameters, parameterName);
        }

        /// <summary>
        /// Returns the value of an parameter.
        /// </summary>
        /// <param name="parameterName">The name of the parameter.</param>
        /// <returns>The value of the parameter.</returns>
        public Quantity GetQuantity(string parameterName)
        {
            return ParameterContainerUtility.GetQuantity(this, this.parameters, parameterName);
        }

        bool IParameterContainer.TryGetQuantity(string parameterName, out Quantity quantity)
        {
            return ParameterContainerUtility.TryGetQuantity(this, this.parameters, parameterName, out quantity);
        }

        /// <summary>
        /// Sets the value of a parameter.
        /// </summary>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <param name="value">The new parameter value.</param>
        public void SetValue(string parameterName, object value)
        {
            ParameterContainerUtility.SetValue(this, this.parameters, parameterName, value);
            this.IsDirty = true;
        }

        /// <summary>
        /// Sets the value of a parameter.
        /// </summary>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <param name="value">The new parameter value.</param>
        public void SetQuantity(string parameterName, Quantity value)
        {
            ParameterContainerUtility.SetQuantity(this, this.parameters, parameterName, value);
            this.IsDirty = true;    
        }

        /// <summary>
        /// Sets the value of a parameter.
        /// </summary>
        /// <typeparam name="T">The parameter type.</typeparam>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <param name="value">The new parameter value.</param>
        public void SetValue<T>(string parameterName, T value) where T : IComparable<T>, IEquatable<T>
        {
            ParameterContainerUtility.SetValue<T>(this, this.parameters, parameterName, value);
            this.IsDirty = true;
        }
    }
}
