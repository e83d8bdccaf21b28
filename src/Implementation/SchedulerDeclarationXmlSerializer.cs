using System;
using System.Linq;
using System.Xml;
using Telbezo.Palplus.Base.Common;
using Telbezo.Palplus.Base.Exceptions;

namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    /// <summary>
    /// Provides static methods for reading/serializing <see cref="ISchedulerDeclaration"/> as XML.
    /// </summary>
    public class SchedulerDeclarationXmlSerializer
    {
        /// <summary>
        /// Serializes the schedulerDeclaration using the consumed XmlWriter.
        /// </summary>
        /// <param name="writer">The XML writer.</param>
        /// <param name="schedulerDeclaration">The scheduler declaration.</param>
        public static void WriteXml(XmlWriter writer, ISchedulerDeclaration schedulerDeclaration)
        {
            if (writer == null) 
            {
                throw new ArgumentNullException(nameof(writer));
            }

            if (schedulerDeclaration == null) 
            {
                throw new ArgumentNullException(nameof(schedulerDeclaration));
            }

            // The element is written without a namespace argument.
            writer.WriteStartElement("SchedulerDeclaration");
            
            writer.WriteStartAttribute("name");
            writer.WriteValue(schedulerDeclaration.Name);
            writer.WriteEndAttribute();

            // The value attribute is written only when the value is non-null. A declaration bound
            // to a parameter is read back with a null value, and ParameterName is neither written
            // nor read.
            if (schedulerDeclaration.Value != null) 
            {
                writer.WriteStartAttribute("value");
                // A boxed bool is written as "true" or "false", which ReadContentAsBoolean reads
                // back.
                writer.WriteValue(schedulerDeclaration.Value);
                writer.WriteEndAttribute();
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Deserializes the scheduler declaration from the consumed XmlReader.
        /// </summary>
        /// <param name="reader">The XML Reader.</param>
        /// <returns>The scheduler declaration.</returns>
        public static ISchedulerDeclaration ReadXml(XmlReader reader)
        {
            if (reader == null) 
            {
                throw new ArgumentNullException("reader");
            }

            // The reader must be positioned on a SchedulerDeclaration element, because the
            // attributes are read from the current element.
            if (!reader.MoveToAttribute("name")) 
            {
                throw new XmlException("missing attribute 'name'");
            }

            string schedulerDeclarationName = reader.ReadContentAsString(); //get name

            // An unsupported name throws before the value attribute is looked at.
            if (!SchedulerDeclarations.SupportedSchedulerDirectives.ContainsKey(schedulerDeclarationName)) 
            {
                throw new PalInvalidOperationException($"Scheduler declaration '{schedulerDeclarationName}' is not supported.");
            }

            ISchedulerDeclaration schedulerDeclaration = null;
            // A missing value attribute gives a declaration with a null value. A value on a
            // directive that is not bool leaves the result null.
            if (!reader.MoveToAttribute("value"))
            {
                schedulerDeclaration = new SchedulerDeclaration<bool?>(schedulerDeclarationName, null);
            }
            else if (SchedulerDeclarations.SupportedSchedulerDirectives[schedulerDeclarationName].ValueType == typeof(bool)) 
            {
                bool value = reader.ReadContentAsBoolean(); //get value
                schedulerDeclaration = new SchedulerDeclaration<bool?>(schedulerDeclarationName, value);
            }

            // Read leaves the attribute and moves to the node after the element, so the next call
            // starts at the following sibling or at the parent's end tag.
            reader.Read(); // read to next element which is probably the EndElement of SchedulingDeclaration
            return schedulerDeclaration;
        }
    }
}
