using System;
using System.Globalization;
using Telbezo.Palplus.Base.ParameterFramework;
using Telbezo.Palplus.Base.Units;

namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    internal static class ParameterExtensions
    {
        /// <summary>
        /// The parameter as the script gets it: a value with a unit becomes a <see cref="Quantity"/>
        /// in the SI unit, as values are kept in SI.
        /// </summary>
        public static IScriptParameter ToScriptParameter(this IParameter parameter)
        {
            var description = parameter.ParameterDescription;
            if (description.HasUnit)
            {
                return new ScriptParameter(parameter.Name, new Quantity(Convert.ToDouble(parameter.Value, CultureInfo.InvariantCulture), description.Unit.SIUnit));
            }

            return new ScriptParameter(parameter.Name, parameter.Value);
        }
    }
}
