using System.Collections.Generic;
using System.Linq;
using Telbezo.Palplus.Base.Mathematics;
using Telbezo.Palplus.Base.ParameterFramework;
using Telbezo.Palplus.Base.Units;
using Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree.Helper;

namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// The kinds of data type names: numbers, quantities (named after their SI unit's dimension),
    /// vectors, and machine object types (named as their object description).
    /// </summary>
    public static class Type
    {
        private static readonly Dictionary<string, string> quantityTypes = new Dictionary<string, string>
        {
            { "s", "Time" }, { "m3", "Volume" }, { "m", "Length" }, { "K", "Temperature" }, { "Hz", "Frequency" },
            { "m/s", "Speed" }, { "m3/s", "Flow" }, { "Pa", "Pressure" }, { "1", Data.Percentage }
        };

        private static readonly string[] valueTypes =
        {
            Data.Boolean, Data.DataType, Data.Enumeration, Data.Error, Data.Float, Data.Integer, Data.None,
            Data.Quantity, Data.Set, Data.String, Data.Unknown, Data.Vector
        };

        public static string GetScriptObjectTypeDenoter(string descriptionName)
        {
            return descriptionName;
        }

        /// <summary>
        /// The quantity type of a unit symbol (<c>uL</c> gives Volume), or null for an unknown unit.
        /// </summary>
        public static string GetQuantityType(string unitSymbol)
        {
            string type;
            if (!UnitPool.Contains(unitSymbol))
            {
                return null;
            }
            return quantityTypes.TryGetValue(UnitPool.GetUnit(unitSymbol).SIUnitSymbol, out type) ? type : Data.Quantity;
        }

        public static bool IsNumericType(string dataType)
        {
            return dataType == Data.Integer || dataType == Data.Float;
        }

        public static bool IsObjectType(string dataType)
        {
            return dataType != null && !valueTypes.Contains(dataType) && !IsQuantityType(dataType);
        }

        public static bool IsQuantityType(string dataType)
        {
            return dataType == Data.Quantity || quantityTypes.ContainsValue(dataType);
        }

        /// <summary>The SI unit symbol of a quantity type (Time gives s), or null for Quantity.</summary>
        public static string GetSIUnitSymbol(string quantityType)
        {
            return quantityTypes.FirstOrDefault(p => p.Value == quantityType).Key;
        }

        public static bool IsVectorType(string dataType)
        {
            return dataType == Data.Vector;
        }

        /// <summary>
        /// The data type name of a parameter description; enumerated parameters are Set.
        /// </summary>
        public static string ToDataType(IParameterDescription description)
        {
            System.Type valueType = description.ValueType;
            if (description.EnumValues != null)
            {
                return Data.Set;
            }
            if (valueType == typeof(int))
            {
                return Data.Integer;
            }
            if (valueType == typeof(double))
            {
                return description.HasUnit ? GetQuantityType(description.Unit.Symbol) : Data.Float;
            }
            if (valueType == typeof(bool))
            {
                return Data.Boolean;
            }
            if (valueType == typeof(string))
            {
                return Data.String;
            }
            return valueType == typeof(Vector) ? Data.Vector : GetScriptObjectTypeDenoter(valueType.Name);
        }
    }
}
