// Stand-in for the product's parameter framework (Telbezo.Palplus.Base.ParameterFramework):
// parameter descriptions (type, unit, default, bounds, enumeration, direction, mandatory flag)
// and parameter values, with the members the sample library calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Telbezo.Palplus.Base.Units;

namespace Telbezo.Palplus.Base.ParameterFramework
{
    public enum ParameterDirection
    {
        Input,
        Output
    }

    [Flags]
    public enum ParameterAttributes
    {
        None = 0,
        Mandatory = 1
    }

    /// <summary>How much of a machine object's parameters a query returns.</summary>
    public enum ParameterFragment
    {
        Basic,
        Extended
    }

    /// <summary>The named options of an enumerated parameter.</summary>
    public interface IEnumValues
    {
        IEnumerable<string> OptionNames { get; }
        object GetValueByOptionName(string optionName);
    }

    public interface IParameterDescription
    {
        string Name { get; }
        Type ValueType { get; }
        ParameterDirection Direction { get; }
        bool IsMandatory { get; }
        bool HasDefault { get; }
        object DefaultValue { get; }
        bool HasUnit { get; }
        IUnit Unit { get; }
        IEnumValues EnumValues { get; }
        IParameter CreateParameterFromObject(object value);
    }

    public interface IParameterDescription<T> : IParameterDescription where T : IComparable<T>, IEquatable<T>
    {
        bool HasBounds { get; }
        T MinValue { get; }
        T MaxValue { get; }
    }

    public interface IParameter
    {
        string Name { get; }
        IParameterDescription ParameterDescription { get; }
        object Value { get; set; }
        /// <summary>The value (kept in SI) as a quantity in the SI unit, or null without a unit.</summary>
        Quantity QuantityValue { get; }
    }

    public interface IParameterDescriptionContainer
    {
        string DescriptionName { get; }
        IEnumerable<IParameterDescription> ParameterDescriptions { get; }
        bool HasParameter(string parameterName);
        IParameterDescription GetParameterDescription(string parameterName);
        IParameterDescription<T> GetParameterDescription<T>(string parameterName) where T : IComparable<T>, IEquatable<T>;
    }

    public interface IParameterContainer
    {
        string Name { get; }
        IParameterDescriptionContainer DescriptionContainer { get; }
        IEnumerable<IParameter> Parameters { get; }
        IParameter GetParameter(string parameterName);
        Parameter<T> GetParameter<T>(string parameterName) where T : IComparable<T>, IEquatable<T>;
        void SetParameter(IParameter parameter);
        bool TryGetValue<T>(string parameterName, out T value) where T : IComparable<T>, IEquatable<T>;
        bool TryGetQuantity(string parameterName, out Quantity value);
    }

    /// <summary>Named options of type T, in the order given.</summary>
    public class Enumeration<T> : IEnumValues
    {
        private readonly List<KeyValuePair<T, string>> pairs;

        private Enumeration(IEnumerable<KeyValuePair<T, string>> pairs)
        {
            this.pairs = pairs.ToList();
        }

        public static Enumeration<T> FromPairs(IEnumerable<KeyValuePair<T, string>> pairs)
        {
            return new Enumeration<T>(pairs);
        }

        public IEnumerable<KeyValuePair<T, string>> Pairs { get { return pairs; } }

        public IEnumerable<string> OptionNames { get { return pairs.Select(p => p.Value); } }

        public bool Contains(T value)
        {
            return pairs.Any(p => Equals(p.Key, value));
        }

        public object GetValueByOptionName(string optionName)
        {
            foreach (var pair in pairs)
            {
                if (pair.Value == optionName)
                    return pair.Key;
            }
            throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "'{0}' is not an option of this enumeration.", optionName));
        }
    }

    /// <summary>Description of a parameter of type T.</summary>
    public class ParameterDescription<T> : IParameterDescription<T> where T : IComparable<T>, IEquatable<T>
    {
        public ParameterDescription(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
        public Type ValueType { get { return typeof(T); } }
        public ParameterDirection Direction { get; set; }
        public bool IsMandatory { get; set; }
        public bool HasDefault { get; set; }
        public T Default { get; set; }
        public object DefaultValue { get { return HasDefault ? (object)Default : null; } }
        public bool HasBounds { get; set; }
        public T MinValue { get; set; }
        public T MaxValue { get; set; }
        public IUnit Unit { get; set; }
        public bool HasUnit { get { return Unit != null; } }
        public Enumeration<T> Enumeration { get; set; }
        public IEnumValues EnumValues { get { return Enumeration; } }

        /// <summary>Throws when the value lies outside the bounds or the enumeration.</summary>
        public virtual void CheckValue(T value)
        {
            if (HasBounds && (value.CompareTo(MinValue) < 0 || value.CompareTo(MaxValue) > 0))
                throw new ArgumentOutOfRangeException(Name, value, string.Format(CultureInfo.InvariantCulture, "The value of '{0}' must lie between {1} and {2}.", Name, MinValue, MaxValue));
            if (Enumeration != null && !Enumeration.Contains(value))
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "'{0}' is not an option of '{1}'.", value, Name));
        }

        public IParameter CreateParameterFromObject(object value)
        {
            var parameter = new Parameter<T>(this);
            parameter.Value = value;
            return parameter;
        }
    }

    /// <summary>A parameter value of type T with its description; a value with a unit is kept in SI.</summary>
    public class Parameter<T> : IParameter where T : IComparable<T>, IEquatable<T>
    {
        private T value;

        public Parameter(IParameterDescription description)
        {
            ParameterDescription = description;
            if (description.HasDefault)
                value = (T)description.DefaultValue;
        }

        public string Name { get { return ParameterDescription.Name; } }
        public IParameterDescription ParameterDescription { get; private set; }

        public T TypedValue
        {
            get { return value; }
            set
            {
                var checkedDescription = ParameterDescription as ParameterDescription<T>;
                if (checkedDescription != null)
                    checkedDescription.CheckValue(value);
                this.value = value;
            }
        }

        public object Value
        {
            get { return value; }
            set
            {
                var quantity = value as Quantity;
                if (quantity != null && ParameterDescription.HasUnit && typeof(T) == typeof(double))
                    TypedValue = (T)(object)quantity.ValueSI;
                else if (value is T || value == null)
                    TypedValue = (T)value;
                else
                    TypedValue = (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
        }

        public Quantity QuantityValue
        {
            get
            {
                if (!ParameterDescription.HasUnit)
                    return null;
                return new Quantity(Convert.ToDouble(value, CultureInfo.InvariantCulture), ParameterDescription.Unit.SIUnit);
            }
        }
    }
}
