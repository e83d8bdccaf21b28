// Stand-in for the product's parameter framework (Telbezo.Palplus.Base.ParameterFramework): the
// shared implementation of parameter containers and parameter description containers kept in
// dictionaries by name. Values with a unit are kept in SI.
using System;
using System.Collections.Generic;
using System.Linq;
using Telbezo.Palplus.Base.Exceptions;
using Telbezo.Palplus.Base.Units;

namespace Telbezo.Palplus.Base.ParameterFramework
{
    public static class ParameterDescriptionContainerUtility<TDescription> where TDescription : IParameterDescription
    {
        /// <summary>The description with the name; throws for an empty or unknown name.</summary>
        public static IParameterDescription GetParameterDescription(IDictionary<string, TDescription> descriptions, string parameterName)
        {
            if (string.IsNullOrEmpty(parameterName))
                throw new ArgumentException("Invalid parameter name specified.");
            TDescription description;
            if (!descriptions.TryGetValue(parameterName, out description))
                throw new PalResourceNotAvailableException(parameterName);
            return description;
        }
    }

    public static class ParameterContainerUtility
    {
        public static IEnumerable<IParameter> GetParameters(IDictionary<string, IParameter> parameters)
        {
            return parameters.Values.ToList();
        }

        /// <summary>The stored parameter with the name; throws for an empty or unknown name.</summary>
        public static IParameter GetParameter(IDictionary<string, IParameter> parameters, string parameterName)
        {
            if (string.IsNullOrEmpty(parameterName))
                throw new ArgumentException("Invalid parameter name specified.");
            IParameter parameter;
            if (!parameters.TryGetValue(parameterName, out parameter))
                throw new PalResourceNotAvailableException(parameterName);
            return parameter;
        }

        /// <summary>The stored parameter with the name, or null when it is not of type T.</summary>
        public static Parameter<T> GetParameter<T>(IDictionary<string, IParameter> parameters, string parameterName) where T : IComparable<T>, IEquatable<T>
        {
            return GetParameter(parameters, parameterName) as Parameter<T>;
        }

        /// <summary>Stores the parameter under its name, replacing one stored before.</summary>
        public static void SetParameter(IDictionary<string, IParameter> parameters, IParameter parameter)
        {
            if (parameter == null)
                throw new ArgumentNullException("parameter");
            parameters[parameter.Name] = parameter;
        }

        public static object GetValue(IParameterDescriptionContainer descriptions, IDictionary<string, IParameter> parameters, string parameterName)
        {
            return GetValueInternal(Describe(descriptions, parameterName), parameters);
        }

        public static T GetValue<T>(IParameterDescriptionContainer descriptions, IDictionary<string, IParameter> parameters, string parameterName) where T : IComparable<T>, IEquatable<T>
        {
            return (T)GetValueInternal(Describe(descriptions, parameterName, typeof(T)), parameters);
        }

        /// <summary>False for an unknown name, another type or a value neither set nor defaulted.</summary>
        public static bool TryGetValue<T>(IParameterDescriptionContainer descriptions, IDictionary<string, IParameter> parameters, string parameterName, out T value) where T : IComparable<T>, IEquatable<T>
        {
            value = default(T);
            object found;
            if (!TryGetValueInternal(descriptions, parameters, parameterName, typeof(T), out found))
                return false;
            value = (T)found;
            return true;
        }

        /// <summary>The SI value of a double parameter with a unit, in the SI unit.</summary>
        public static Quantity GetQuantity(IParameterDescriptionContainer descriptions, IDictionary<string, IParameter> parameters, string parameterName)
        {
            var description = DescribeQuantity(descriptions, parameterName);
            return new Quantity((double)GetValueInternal(description, parameters), description.Unit.SIUnit);
        }

        public static bool TryGetQuantity(IParameterDescriptionContainer descriptions, IDictionary<string, IParameter> parameters, string parameterName, out Quantity value)
        {
            value = null;
            object found;
            if (!TryGetValueInternal(descriptions, parameters, parameterName, typeof(double), out found) || !descriptions.GetParameterDescription(parameterName).HasUnit)
                return false;
            value = new Quantity((double)found, descriptions.GetParameterDescription(parameterName).Unit.SIUnit);
            return true;
        }

        public static void SetValue(IParameterDescriptionContainer descriptions, IDictionary<string, IParameter> parameters, string parameterName, object value)
        {
            SetValueInternal(Describe(descriptions, parameterName), parameters, value);
        }

        public static void SetValue<T>(IParameterDescriptionContainer descriptions, IDictionary<string, IParameter> parameters, string parameterName, T value) where T : IComparable<T>, IEquatable<T>
        {
            SetValueInternal(Describe(descriptions, parameterName, typeof(T)), parameters, value);
        }

        /// <summary>Stores the quantity's SI value.</summary>
        public static void SetQuantity(IParameterDescriptionContainer descriptions, IDictionary<string, IParameter> parameters, string parameterName, Quantity value)
        {
            SetValueInternal(DescribeQuantity(descriptions, parameterName), parameters, value.ValueSI);
        }

        private static IParameterDescription Describe(IParameterDescriptionContainer descriptions, string parameterName)
        {
            if (string.IsNullOrEmpty(parameterName))
                throw new ArgumentException("Invalid parameter name specified.");
            if (!descriptions.HasParameter(parameterName))
                throw new PalResourceNotAvailableException(parameterName);
            return descriptions.GetParameterDescription(parameterName);
        }

        private static IParameterDescription Describe(IParameterDescriptionContainer descriptions, string parameterName, Type type)
        {
            var description = Describe(descriptions, parameterName);
            if (description.ValueType != type)
                throw new PalInvalidResourceException("The parameter is not of the specified type");
            return description;
        }

        private static IParameterDescription DescribeQuantity(IParameterDescriptionContainer descriptions, string parameterName)
        {
            var description = Describe(descriptions, parameterName);
            if (description.ValueType != typeof(double) || !description.HasUnit)
                throw new PalInvalidResourceException("The parameter is not of type double with a unit and therefore not compatible with Quantity");
            return description;
        }

        private static object GetValueInternal(IParameterDescription description, IDictionary<string, IParameter> parameters)
        {
            IParameter parameter;
            if (parameters.TryGetValue(description.Name, out parameter))
                return parameter.Value;
            if (description.HasDefault)
                return description.DefaultValue;
            throw new PalResourceNotAvailableException("The parameter " + description.Name + " has not been initialized and contains no default value.");
        }

        private static bool TryGetValueInternal(IParameterDescriptionContainer descriptions, IDictionary<string, IParameter> parameters, string parameterName, Type type, out object value)
        {
            value = null;
            if (string.IsNullOrEmpty(parameterName) || !descriptions.HasParameter(parameterName))
                return false;
            var description = descriptions.GetParameterDescription(parameterName);
            if (description.ValueType != type)
                return false;
            IParameter parameter;
            if (parameters.TryGetValue(parameterName, out parameter))
                value = parameter.Value;
            else if (description.HasDefault)
                value = description.DefaultValue;
            else
                return false;
            return true;
        }

        private static void SetValueInternal(IParameterDescription description, IDictionary<string, IParameter> parameters, object value)
        {
            IParameter parameter;
            if (parameters.TryGetValue(description.Name, out parameter))
                parameter.Value = value;
            else
                SetParameter(parameters, description.CreateParameterFromObject(value));
        }
    }
}
