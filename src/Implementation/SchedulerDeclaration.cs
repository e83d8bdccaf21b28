/*
 * Holds a typed, named scheduler declaration, and ValueType reports T. ParameterName holds the
 * qualified name of the parameter that a null-valued declaration is bound to, as set by
 * SchedulerDeclarations.Create.
 */
namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    using System;
    using System.Xml;
    using System.Xml.Schema;

    public class SchedulerDeclaration<T> : ISchedulerDeclaration
    {
        public SchedulerDeclaration(string name, T value)
        {
            this.Name = name;
            this.Value = value;
        }

        public string Name { get; private set; }

        public T Value { get; set; }

        public string ParameterName { get; set; }

        public Type ValueType { get { return typeof(T); } }

        object ISchedulerDeclaration.Value
        {
            get
            {
                return this.Value;
            }

            set
            {
                // The untyped setter casts to T. With T = bool?, assigning true or null works, but
                // assigning a string throws InvalidCastException.
                this.Value = (T)value;
            }
        }

        public XmlSchema GetSchema()
        {
            return null;
        }
        public void ReadXml(XmlReader reader)
        {
        }

        /// <summary>
        /// Writes only the name and value attributes, so the caller must already have a start
        /// element open and must close it afterwards.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            writer.WriteStartAttribute("name");
            writer.WriteValue(this.Name);
            writer.WriteEndAttribute();

            // As in SchedulerDeclarationXmlSerializer, a null value (bound to a parameter) writes no
            // value attribute.
            if (this.Value != null)
            {
                writer.WriteStartAttribute("value");
                writer.WriteValue(this.Value);
                writer.WriteEndAttribute();
            }
        }
    }
}
