// Stand-in for the product's parameter framework (Telbezo.Palplus.Base.ParameterFramework): the
// XML form of a parameter value, one element <Value type="..."> each, read back to the same type.
using System;
using System.Globalization;
using System.Xml;
using Telbezo.Palplus.Base.Units;

namespace Telbezo.Palplus.Base.ParameterFramework
{
    public static class ParameterValueXmlSerializer
    {
        public static void WriteXml(XmlWriter writer, Type valueType, object value)
        {
            writer.WriteStartElement("Value");
            writer.WriteAttributeString("type", valueType.FullName);
            var quantity = value as Quantity;
            if (quantity != null)
            {
                writer.WriteAttributeString("unit", quantity.Unit.Symbol);
                writer.WriteString(quantity.ValueUnit.ToString("R", CultureInfo.InvariantCulture));
            }
            else
            {
                writer.WriteString(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            writer.WriteEndElement();
        }

        /// <summary>Reads the Value element the reader stands on and moves past it.</summary>
        public static object ReadXml(XmlReader reader)
        {
            reader.MoveToContent();
            string typeName = reader.GetAttribute("type");
            string unit = reader.GetAttribute("unit");
            string text = reader.ReadElementContentAsString();
            reader.MoveToContent();
            if (typeName == typeof(Quantity).FullName)
                return new Quantity(double.Parse(text, CultureInfo.InvariantCulture), unit);
            Type type = typeName == null ? typeof(string) : Type.GetType(typeName, true);
            if (type.IsEnum)
                return Enum.Parse(type, text);
            if (type == typeof(Guid))
                return Guid.Parse(text);
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
