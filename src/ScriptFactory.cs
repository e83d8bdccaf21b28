using System;
using System.Globalization;
using System.Linq;
using Telbezo.Palplus.Base.Units;
using Telbezo.Palplus.SampleLibrary.Implementation;

namespace Telbezo.Palplus.SampleLibrary
{
    /// <summary>
    /// Script values to and from their text, and scripts from their source text.
    /// </summary>
    public static class ScriptFactory
    {
        /// <summary>A procedure module of the given name around a script body.</summary>
        public static IProcedure CreateModule(string moduleName, string script)
        {
            return new ModuleScript(moduleName, script);
        }

        /// <summary>
        /// The text of a script value: numbers in invariant culture, quantities as value and unit.
        /// </summary>
        public static string ConvertToScriptText(object value)
        {
            var quantity = value as Quantity;
            if (quantity != null)
                return quantity.ToString();
            if (value is bool)
                return (bool)value ? "true" : "false";
            if (value is double)
                return ((double)value).ToString("R", CultureInfo.InvariantCulture);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The value of the given type name (as Type.ToString() gives it) from its script text.
        /// </summary>
        /// <exception cref="InvalidOperationException">The type is not a script value type.</exception>
        /// <exception cref="FormatException">The text is no value of the type.</exception>
        public static object ConvertToObject(string text, string typeName)
        {
            if (typeName == typeof(int).ToString())
                return int.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture);
            if (typeName == typeof(double).ToString())
                return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
            if (typeName == typeof(bool).ToString())
                return bool.Parse(text);
            if (typeName == typeof(string).ToString())
                return text;
            if (typeName == typeof(Quantity).ToString())
            {
                string[] parts = text.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length != 2)
                    throw new FormatException(string.Format(CultureInfo.InvariantCulture, "'{0}' is no quantity.", text));
                return new Quantity(double.Parse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture), parts[1]);
            }
            throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "'{0}' is not a script value type.", typeName));
        }
    }
}
