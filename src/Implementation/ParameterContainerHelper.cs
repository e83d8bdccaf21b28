namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    using System.Linq;

    using Telbezo.Palplus.Base.ParameterFramework;
    using Telbezo.Palplus.Base.Units;
    using Telbezo.Palplus.SampleLibrary.Resources;

    /// <summary>
    /// This class is a helper class, which must be implemented
    /// dependent on which <see cref="IParameterContainer"/> has
    /// to be implemented.
    /// Usually all <see cref="IParameterContainer"/> implementing classes
    /// contain an instance of this class and forward the appropriate methods.
    /// </summary>
    internal class ParameterContainerHelper
    {
        /// <summary>
        /// The list of <see cref="IParameter"/> instances.
        /// </summary>
        private System.Collections.Generic.List<Telbezo.Palplus.Base.ParameterFramework.IParameter> parameters;

        /// <summary>
        /// The informational container to the <see cref="IParameter"/>.
        /// </summary>
        private IParameterDescriptionContainer descriptionContainer;

        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterContainerHelper"/> class.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        /// <param name="descriptionContainer">The description container.</param>
        public ParameterContainerHelper(System.Collections.Generic.List<Telbezo.Palplus.Base.ParameterFramework.IParameter> parameters, IParameterDescriptionContainer descriptionContainer)
        {
            // The list is stored by reference, not copied. Parameters added by SetParameter
            // therefore also appear in the caller's list.
            this.parameters = parameters;
            this.descriptionContainer = descriptionContainer;
        }

        /// <summary>
        /// Gets or sets the description container.
        /// </summary>
        public IParameterDescriptionContainer DescriptionContainer
        {
            get
            {
                return this.descriptionContainer;
            }

            set
            {
                // Replacing the container changes which names pass the checks; parameters already
                // stored are not checked again.
                this.descriptionContainer = value;
            }
        }

        /// <summary>
        /// returns an IEnumerable object containing the <see cref="Telbezo.Palplus.Base.ParameterFramework.IParameter"/>s.
        /// Setting the parameter dictionary enumerable is possible. Internally the dictionary is rebuilt.
        /// </summary>
        public System.Collections.Generic.IEnumerable<IParameter> Parameters
        {
            get
            {
                return this.parameters;
            }

            set
            {
                // Unlike the constructor, this setter copies the sequence. A null sequence throws
                // from the List constructor.
                this.parameters = new System.Collections.Generic.List<Telbezo.Palplus.Base.ParameterFramework.IParameter>(value);
            }
        }

        /// <summary>
        /// Returns the <see cref="Telbezo.Palplus.Base.ParameterFramework.IParameter"/> with the given name.
        /// </summary>
        /// <param name="parameterName">The name of the <see cref="Telbezo.Palplus.Base.ParameterFramework.IParameter"/> to be looked for.</param>
        /// <returns>A reference to the <see cref="Telbezo.Palplus.Base.ParameterFramework.IParameter"/> object.</returns>
        public Telbezo.Palplus.Base.ParameterFramework.IParameter GetParameter(string parameterName)
        {
            this.CheckParameter(parameterName);
            // Returns null when the name is described but no parameter was stored yet, even if
            // GetValue would return its default.
            return this.parameters.Find(p => p.Name == parameterName);
        }

        /// <summary>
        /// Returns the <see cref="Telbezo.Palplus.Base.ParameterFramework.IParameter"/> with the given name only if the
        /// parameter is from the specified type <paramref name="t"/>. The comparison works on the <see cref="IParameter"/> level,
        /// therefore the exact object type <see cref="Telbezo.Palplus.Base.ParameterFramework.Parameter{T}"/> for example must be
        /// specified, the <see cref="IParameter"/> name will not do. It can however be a super-type.
        /// </summary>
        /// <param name="parameterName">The name of the <see cref="Telbezo.Palplus.Base.ParameterFramework.IParameter"/> to be looked for.</param>
        /// <param name="t">The type of the <see cref="Telbezo.Palplus.Base.ParameterFramework.IParameter"/> specified.</param>
        /// <returns>
        /// A reference to the <see cref="Telbezo.Palplus.Base.ParameterFramework.IParameter"/> object
        /// if the specified type matches, otherwise exception is raised.
        /// </returns>
        public Telbezo.Palplus.Base.ParameterFramework.IParameter GetParameter(string parameterName, System.Type t)
        {
            this.CheckParameter(parameterName, t);
            // The type is checked against the description's ValueType, not against the stored
            // parameter object.
            return this.parameters.Find(p => p.Name == parameterName);
        }

        /// <summary>
        /// Returns the value of the <see cref="Telbezo.Palplus.Base.ParameterFramework.IParameter"/>
        /// with the given <paramref name="parameterName"/> if it's type is equal to the given
        /// <paramref name="type"/>.
        /// </summary>
        /// <remarks>
        /// The type is a generalization of the <paramref name="parameterName"/> identification. This is because it's
        /// very well possible that a <paramref name="parameterName"/> identifies different types.
        /// <see cref="Telbezo.Palplus.Base.ParameterFramework.IParameterDescriptionContainer"/> for example provide both an <c>int</c> and a
        /// <see cref="Quantity"/> (if in principle applicable) which leaves no room for ambiguity.
        /// </remarks>
        /// <param name="parameterName">The name of the <see cref="Telbezo.Palplus.Base.ParameterFramework.IParameter"/> to be looked for.</param>
        /// <param name="type">The type of the <see cref="Telbezo.Palplus.Base.ParameterFramework.IParameter"/> to be looked for.</param>
        /// <returns>The value of the <see cref="Telbezo.Palplus.Base.ParameterFramework.IParameter"/>.</returns>
        public object GetValue(string parameterName, System.Type type)
        {
            // The type must equal the description's ValueType, except that Quantity is accepted
            // for a double parameter.
            this.CheckParameter(parameterName, type);
            return this.GetValueInternal(parameterName);
        }

        /// <summary>
        /// Returns the value of the <see cref="Telbezo.Palplus.Base.ParameterFramework.IParameter"/>
        /// with the given name.
        /// </summary>
        /// <param name="parameterName">The name of the <see cref="Telbezo.Palplus.Base.ParameterFramework.IParameter"/> to be looked for.</param>
        /// <returns>The value of the <see cref="Telbezo.Palplus.Base.ParameterFramework.IParameter"/>.</returns>
        public object GetValue(string parameterName)
        {
            this.CheckParameter(parameterName);
            return this.GetValueInternal(parameterName);
        }

        /// <summary>
        /// Returns the value of the <see cref="Telbezo.Palplus.Base.ParameterFramework.IParameter"/>
        /// with the given name.
        /// </summary>
        /// <param name="parameterName">The name of the <see cref="Telbezo.Palplus.Base.ParameterFramework.IParameter"/> to be looked for.</param>
        /// <returns>The value of the <see cref="Telbezo.Palplus.Base.ParameterFramework.IParameter"/>.</returns>
        public Quantity GetQuantity(string parameterName)
        {
            this.CheckParameter(parameterName, typeof(Quantity));

            // The double is read as is and paired with the description's SI unit, so the stored
            // value must already be in SI. If nothing is stored, the default is used.
            return new Quantity((double)this.GetValueInternal(parameterName), this.descriptionContainer.GetParameterDescription(parameterName).Unit.SIUnit);
        }

        /// <summary>
        /// Assigns a given type and value to the parameter with the given name. If that parameter
        /// is not contained, a new parameter of assigned type and value will be created.
        /// If the given value is lower than the lower limit, the lower limit will be assigned to
        /// the parameter.
        /// If the given vaue is higher than the higher limit, the higher limit will be assigned to
        /// the parameter.
        /// </summary>
        /// <param name="parameterName">The name of the <see cref="Telbezo.Palplus.Base.ParameterFramework.IParameter"/> whose value is to be set.</param>
        /// <param name="type">The current type of the value.</param>
        /// <param name="value">The value to be assigned to the <see cref="Telbezo.Palplus.Base.ParameterFramework.IParameter"/>.</param>
        /// <seealso cref="GetValue"/>
        public void SetValue(string parameterName, System.Type type, object value)
        {
            // Only the name and type are checked; this class hands the value on unchanged.
            this.CheckParameter(parameterName, type);
            this.SetValueInternal(parameterName, value);
        }

        /// <summary>
        /// Assigns a given type and value to the parameter with the given name. If that parameter
        /// is not contained, a new parameter of assigned type and value will be created.
        /// If the given value is lower than the lower limit, the lower limit will be assigned to
        /// the parameter.
        /// If the given vaue is higher than the higher limit, the higher limit will be assigned to
        /// the parameter.
        /// </summary>
        /// <param name="parameterName">The name of the <see cref="Telbezo.Palplus.Base.ParameterFramework.IParameter"/> whose value is to be set.</param>
        /// <param name="value">The value to be assigned to the <see cref="Telbezo.Palplus.Base.ParameterFramework.IParameter"/>.</param>
        /// <seealso cref="GetValue"/>
        public void SetValue(string parameterName, object value)
        {
            // No type check here, so any object is passed to the existing parameter or to the
            // description's factory.
            this.CheckParameter(parameterName);
            this.SetValueInternal(parameterName, value);
        }

        /// <summary>
        /// Assigns a given <see cref="Quantity"/> to the parameter with the given name. If that parameter
        /// is not contained, a new parameter of assigned type and value will be created.
        /// If the given value is lower than the lower limit, the lower limit will be assigned to
        /// the parameter.
        /// If the given vaue is higher than the higher limit, the higher limit will be assigned to
        /// the parameter.
        /// </summary>
        /// <param name="parameterName">The name of the <see cref="Telbezo.Palplus.Base.ParameterFramework.IParameter"/> whose value is to be set.</param>
        /// <param name="value">The value to be assigned to the <see cref="Telbezo.Palplus.Base.ParameterFramework.IParameter"/>.</param>
        /// <remarks>In this version the unit of the <paramref name="value"/> has no influence, as the VIALS only support SI Units for internal computations.
        /// Later this might be changed.</remarks>
        public void SetQuantity(string parameterName, Quantity value)
        {
            this.CheckParameter(parameterName, typeof(Quantity));
            // Only the SI value is kept. This is the unit GetQuantity attaches again when reading.
            double parameterValue = value.ValueSI;
            this.SetValueInternal(parameterName, parameterValue);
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

            // The name must be described; a parameter in the list whose name has no description is
            // still rejected.
            if (!this.descriptionContainer.HasParameter(parameterName))
            {
                throw new Telbezo.Palplus.Base.Exceptions.PalResourceNotAvailableException(parameterName);
            }
        }

        /// <summary>
        /// Checks the parameter name and type.
        /// </summary>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <param name="type">The type.</param>
        private void CheckParameter(string parameterName, System.Type type)
        {
            if (string.IsNullOrEmpty(parameterName))
            {
                throw new System.ArgumentException("Invalid parameter name specified.");
            }

            if (!this.descriptionContainer.HasParameter(parameterName))
            {
                throw new Telbezo.Palplus.Base.Exceptions.PalResourceNotAvailableException(parameterName);
            }

            // Example: a double description with Quantity passes; an int description with Quantity
            // throws; a double description with int throws.
            if (this.descriptionContainer.GetParameterDescription(parameterName).ValueType != type)
            {
                if (type == typeof(Quantity))
                {
                    if (this.descriptionContainer.GetParameterDescription(parameterName).ValueType != typeof(double))
                    {
                        throw new Telbezo.Palplus.Base.Exceptions.PalInvalidResourceException("The parameter is not of type double and therefore not compatible with Quantity");
                    }
                }
                else
                {
                    throw new Telbezo.Palplus.Base.Exceptions.PalInvalidResourceException("The parameter is not of the specified type");
                }
            }
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <returns>The value stored in the parameter.</returns>
        private object GetValueInternal(string parameterName)
        {
            // Now check if the parameter set contains the definitions parameter
            var parameter = this.parameters.Find(p => p.Name == parameterName);
            // A stored value always takes precedence over the description's default.
            if (parameter != null)
            {
                return parameter.Value;
            }

            // If not, take the definitions value as default value
            var description = this.descriptionContainer.GetParameterDescription(parameterName);
            if (description.HasDefault)
            {
                return description.DefaultValue;
            }

            // Same exception type as for an unknown name, so callers cannot tell the two cases
            // apart by type.
            throw new Telbezo.Palplus.Base.Exceptions.PalResourceNotAvailableException("The parameter " + parameterName + " has not been initialized and contains no default value.");
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <param name="value">The value.</param>
        private void SetValueInternal(string parameterName, object value)
        {
            // Only the first parameter with this name is updated; any later duplicates keep their
            // old values.
            var parameter = this.parameters.FirstOrDefault(p => p.Name == parameterName);
            if (parameter != null)
            {
                parameter.Value = value;
            }
            else
            {
                // A missing parameter is created from its description and then added to the shared
                // list.
                this.SetParameter(this.descriptionContainer.GetParameterDescription(parameterName).CreateParameterFromObject(value));
            }
        }

        /// <summary>
        /// Sets the given <see cref="Telbezo.Palplus.Base.ParameterFramework.IParameter"/>.
        /// If there is a <see cref="Telbezo.Palplus.Base.ParameterFramework.IParameter"/> already contained
        /// with the given parameter name, the value of that parameter is replaced by the value of the
        /// given parameter. Otherwise the given parameter is added.
        /// </summary>
        /// <exception cref="System.ArgumentNullException">The parameter is <c>null</c>.</exception>
        /// <param name="parameter">The <see cref="Telbezo.Palplus.Base.ParameterFramework.IParameter"/> containing the new settings.</param>
        private void SetParameter(Telbezo.Palplus.Base.ParameterFramework.IParameter parameter)
        {
            if (parameter == null)
            {
                throw new System.ArgumentNullException("parameter");
            }

            // The name is checked again, so a parameter created for an undescribed name is
            // rejected here.
            this.CheckParameter(parameter.Name);

            // An existing parameter only takes over the new value; every other property of the
            // passed parameter is dropped.
            var currentParameter = this.parameters.Find(p => p.Name == parameter.Name);
            if (currentParameter != null)
            {
                currentParameter.Value = parameter.Value;
            }
            else
            {
                this.parameters.Add(parameter);
            }
        }
    }
}
