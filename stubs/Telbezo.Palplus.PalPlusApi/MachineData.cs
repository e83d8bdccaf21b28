// Stand-in for the machine layer's data model (Telbezo.Palplus.PalPlusApi): machine object
// descriptions and objects with their parameters, activity descriptions and activity data, as
// the in-memory machine (stubs/Machine) holds them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.Base.Exceptions;
using Telbezo.Palplus.Base.ParameterFramework;
using Telbezo.Palplus.Base.Units;

namespace Telbezo.Palplus.PalPlusApi
{
    public class MachineObjectDescription : IMachineObjectDescription
    {
        public MachineObjectDescription(string name, IEnumerable<string> capabilities, IEnumerable<IParameterDescription> parameterDescriptions)
        {
            Name = name;
            Capabilities = capabilities.ToList();
            ParameterDescriptions = parameterDescriptions.ToList();
        }

        public string Name { get; private set; }
        public IEnumerable<string> Capabilities { get; private set; }
        public IEnumerable<IParameterDescription> ParameterDescriptions { get; private set; }

        public bool HasCapability(string capability)
        {
            return Capabilities.Contains(capability);
        }

        public MachineObjectReference GetReference()
        {
            return MachineObjectReference.FromDescription(Name);
        }
    }

    public class MachineObjectData : IMachineObjectData
    {
        private readonly List<IParameter> parameters;

        /// <summary>An object with each parameter of its description at its default.</summary>
        public MachineObjectData(string name, Guid objectId, IMachineObjectDescription description)
        {
            Name = name;
            ObjectId = objectId;
            MachineObjectDescription = description;
            parameters = description.ParameterDescriptions.Select(ParameterFactory.Create).ToList();
            Children = new List<MachineObjectReference>();
        }

        public string Name { get; private set; }
        public Guid ObjectId { get; private set; }
        public IMachineObjectDescription MachineObjectDescription { get; private set; }
        public IEnumerable<IParameter> Parameters { get { return parameters; } }
        public IList<MachineObjectReference> Children { get; private set; }
        IEnumerable<MachineObjectReference> IMachineObjectData.Children { get { return Children; } }
        public bool HasError { get; set; }

        public object GetValue(string parameterName)
        {
            return MachineObjectHelper.GetParameterAndThrowExceptionIfNotAvailable(parameterName, this).Value;
        }

        public MachineObjectReference GetReference()
        {
            return MachineObjectReference.FromObject(Name, MachineObjectDescription.Name, ObjectId);
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public class ActivityDescriptionData : IActivityDescriptionData
    {
        public ActivityDescriptionData(string name, int nominalDuration, IEnumerable<IParameterDescription> parameterDescriptions)
        {
            Name = name;
            NominalDuration = nominalDuration;
            ParameterDescriptions = parameterDescriptions.ToList();
        }

        public string Name { get; private set; }
        public int NominalDuration { get; private set; }
        public IEnumerable<IParameterDescription> ParameterDescriptions { get; private set; }

        public bool HasOutput
        {
            get { return ParameterDescriptions.Any(p => p.Direction == ParameterDirection.Output); }
        }

        public IParameterDescription GetParameterDescription(string parameterName)
        {
            return ParameterDescriptions.FirstOrDefault(p => p.Name == parameterName);
        }

        public IActivityData Create()
        {
            return new ActivityData(this);
        }
    }

    /// <summary>
    /// One call of an activity: its parameter values. After execution the same object is the
    /// result, with the output parameters filled in.
    /// </summary>
    public class ActivityData : IActivityData, IActivityResultData
    {
        private readonly List<IParameter> parameters;

        public ActivityData(IActivityDescriptionData description)
        {
            ActivityDescription = description;
            parameters = description.ParameterDescriptions.Select(ParameterFactory.Create).ToList();
        }

        public string Name { get { return ActivityName; } }
        public string ActivityName { get { return ActivityDescription.Name; } }
        public IActivityDescriptionData ActivityDescription { get; private set; }
        public IEnumerable<IParameter> Parameters { get { return parameters; } }

        public T GetValue<T>(string parameterName)
        {
            return (T)GetParameter(parameterName).Value;
        }

        public object GetValue(string parameterName)
        {
            return GetParameter(parameterName).Value;
        }

        public Quantity GetQuantity(string parameterName)
        {
            return GetParameter(parameterName).QuantityValue;
        }

        public void SetValue<T>(string parameterName, T value)
        {
            GetParameter(parameterName).Value = value;
        }

        public void SetValue(string parameterName, object value)
        {
            GetParameter(parameterName).Value = value;
        }

        /// <summary>Stores the quantity converted to the parameter's unit.</summary>
        public void SetQuantity(string parameterName, Quantity value)
        {
            GetParameter(parameterName).Value = value;
        }

        /// <summary>The parameter of that name; throws ArgumentException when the activity has none.</summary>
        public IParameter GetParameter(string parameterName)
        {
            var parameter = parameters.FirstOrDefault(p => p.Name == parameterName);
            if (parameter == null)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture,
                    "Activity '{0}' has no parameter '{1}'.", ActivityName, parameterName), "parameterName");
            }
            return parameter;
        }

        /// <summary>For example "Wait(Time=2)"; object references show their name.</summary>
        public override string ToString()
        {
            var text = new StringBuilder(ActivityName).Append('(');
            text.Append(string.Join(", ", parameters.Select(p => p.Name + "=" + FormatValue(p.Value))));
            return text.Append(')').ToString();
        }

        internal static string FormatValue(object value)
        {
            var reference = value as MachineObjectReference;
            if (reference != null)
            {
                return reference.ObjectName;
            }
            return value == null ? "none" : Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }

    internal static class ParameterFactory
    {
        /// <summary>A parameter of the description's value type, at its default if it has one.</summary>
        public static IParameter Create(IParameterDescription description)
        {
            var type = typeof(Parameter<>).MakeGenericType(description.ValueType);
            return (IParameter)Activator.CreateInstance(type, description);
        }
    }
}
