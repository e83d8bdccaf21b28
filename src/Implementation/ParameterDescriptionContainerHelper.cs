namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    using System;

    using Telbezo.Palplus.Base.Exceptions;
    using Telbezo.Palplus.Base.ParameterFramework;

    /// <summary>
    /// This class is a helper class, which must be implemented
    /// dependent on which <see cref="IParameterDescriptionContainer"/> has
    /// to be implemented.
    /// Usually all <see cref="IParameterDescriptionContainer"/> implementing classes
    /// contain an instance of this class and forward the appropriate methods.
    /// </summary>
    internal class ParameterDescriptionContainerHelper
    {
        /// <summary>
        /// The list of <see cref="IParameterDescription"/> instances.
        /// </summary>
        private System.Collections.Generic.List<IParameterDescription> descriptions;

        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterDescriptionContainerHelper"/> class.
        /// </summary>
        /// <param name="descriptions">The descriptions.</param>
        public ParameterDescriptionContainerHelper(System.Collections.Generic.List<IParameterDescription> descriptions)
        {
            // The list is stored by reference, so later changes by the caller are seen here.
            this.descriptions = descriptions;
        }

        /// <summary>
        /// Checks whether the <see cref="ParameterDescriptionContainerHelper"/> contains
        /// a <see cref="IParameterDescription"/> with the given name.
        /// </summary>
        /// <param name="parameterName">The name of the <see cref="IParameterDescription"/> to be looked for.</param>
        /// <returns><c>true</c> if such object exists, <c>false</c> otherwise.</returns>
        public bool HasParameter(string parameterName)
        {
            // Descriptions are matched by QualifiedName, not Name. Every entry must be an
            // IScriptParameterDescription, or the cast throws during the search.
            return this.descriptions.Exists(p => ((IScriptParameterDescription)p).QualifiedName == parameterName);
        }

        /// <summary>
        /// returns an IEnumerable object containing the <see cref="IParameterDescription"/>s.
        /// Setting the parameter dictionary enumerable is possible. Internally the dictionary is rebuilt.
        /// </summary>
        public System.Collections.Generic.IEnumerable<IParameterDescription> ParameterDescriptions
        {
            get
            {
                return this.descriptions;
            }

            set
            {
                // Unlike the constructor, this setter copies the sequence.
                this.descriptions = new System.Collections.Generic.List<IParameterDescription>(value);
            }
        }

        /// <summary>
        /// Returns the count of the <see cref="IParameterDescription"/> objects container in
        /// the <see cref="ParameterDescriptionContainerHelper"/>.
        /// </summary>
        public int ParameterCount
        {
            get
            {
                return this.descriptions.Count;
            }
        }

        /// <summary>
        /// Returns the <see cref="IParameterDescription"/> with the given name.
        /// </summary>
        /// <param name="parameterName">The name of the <see cref="IParameterDescription"/> to be looked for.</param>
        /// <returns>A reference to the <see cref="IParameterDescription"/> object.</returns>
        public IParameterDescription GetParameterDescription(string parameterName)
        {
            this.CheckParameter(parameterName);
            // With duplicate qualified names, the first match in list order is returned.
            return this.descriptions.Find(p => ((IScriptParameterDescription)p).QualifiedName == parameterName);
        }

        /// <summary>
        /// Returns the <see cref="IParameterDescription"/> with the given name only if the
        /// parameter is from the specified type <paramref name="t"/>. The comparison works on the <see cref="IParameter"/> level,
        /// therefore the exact object type <see cref="Telbezo.Palplus.Base.ParameterFramework.Parameter{T}"/> for example must be
        /// specified, the <see cref="IParameterDescription"/> name will not do. It can however be a super-type.
        /// </summary>
        /// <param name="parameterName">The name of the <see cref="IParameterDescription"/> to be looked for.</param>
        /// <param name="t">The type of the <see cref="IParameter"/> specified.</param>
        /// <returns>
        /// A reference to the <see cref="IParameterDescription"/> object
        /// if the specified type matches, otherwise exception is raised.
        /// </returns>
        public IParameterDescription GetParameterDescription(string parameterName, Type t)
        {
            this.CheckParameter(parameterName, t);
            return this.descriptions.Find(p => ((IScriptParameterDescription)p).QualifiedName == parameterName);
        }

        /// <summary>
        /// Checks the parameter name and type.
        /// </summary>
        /// <param name="parameterName">Name of the parameter.</param>
        private void CheckParameter(string parameterName)
        {
            if (string.IsNullOrEmpty(parameterName))
            {
                throw new System.ArgumentException("Invalid parameter name specified.");
            }

            if (!this.HasParameter(parameterName))
            {
                throw new PalResourceNotAvailableException(parameterName);
            }
        }

        /// <summary>
        /// Checks the parameter name and type.
        /// </summary>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <param name="type">The type.</param>
        private void CheckParameter(string parameterName, Type type)
        {
            if (string.IsNullOrEmpty(parameterName))
            {
                throw new System.ArgumentException("Invalid parameter name specified.");
            }

            if (!this.HasParameter(parameterName))
            {
                throw new PalResourceNotAvailableException(parameterName);
            }

            // The type must be the value type or a super-type of it. There is no Quantity-for-double
            // allowance here.
            if (!type.IsAssignableFrom(this.GetParameterDescription(parameterName).ValueType))
            {
                throw new PalInvalidResourceException("The parameter is not of the specified type");
            }
        }
    }
}
