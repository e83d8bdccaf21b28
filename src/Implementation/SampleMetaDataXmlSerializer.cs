/*
 * Writes and reads sample metadata as XML: a SampleMetaData element wrapping a
 * SchedulerDeclarations element, whose children SchedulerDeclarationXmlSerializer handles one at a
 * time. Only declarations are serialized, so a read returns a SampleMetaData with no instruction
 * groups.
 */
namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    using System.Collections.Generic;
    using System.Xml;

    /// <summary>
    /// Provides static methods for reading/serializing <see cref="ISampleMetaData"/> as XML.
    /// </summary>
    public class SampleMetaDataXmlSerializer
    {
        /// <summary>
        /// Serializes the sampleMetaData using the consumed XmlWriter.
        /// </summary>
        /// <param name="xmlWriter">The XML writer.</param>
        /// <param name="sampleMetaData">The sample meta data.</param>
        public static void WriteXml(XmlWriter xmlWriter, ISampleMetaData sampleMetaData)
        {
            string ns = "http://telbezo.ch/pal3/api/v1/";

            xmlWriter.WriteStartElement("SampleMetaData", ns);
            
            xmlWriter.WriteStartElement("SchedulerDeclarations", ns);
            foreach (var schedulerDeclaration in sampleMetaData.SchedulerDeclarations)
            {
                SchedulerDeclarationXmlSerializer.WriteXml(xmlWriter, schedulerDeclaration);
            }

            xmlWriter.WriteEndElement(); // End SchedulerDeclarations
            xmlWriter.WriteEndElement(); // End SampleMetaData
        }

        /// <summary>
        /// Deserializes the sample meta data from the consumed XmlReader.
        /// </summary>
        /// <param name="reader">The XML Reader.</param>
        /// <returns>The sample meta data.</returns>
        public static ISampleMetaData ReadXml(XmlReader reader)
        {
            // Matches on the element name alone, not on the namespace URI.
            if (!reader.IsStartElement("SampleMetaData"))
            {
                throw new XmlException("Missing element 'SampleMetaData'. Current element: " + reader.Name);
            }

            reader.ReadStartElement();

            // A missing or empty SchedulerDeclarations element yields empty metadata. An empty
            // element is first consumed with ReadStartElement so the reader ends up past it; only
            // a non-empty element goes on to the subtree read.
            if (!(reader.IsStartElement("SchedulerDeclarations") && !reader.IsEmptyElement))
            {
                if (reader.IsStartElement("SchedulerDeclarations"))
                {
                    reader.ReadStartElement();
                }

                return new SampleMetaData();
            }

            // The internal setter clears the list and then adds the items that were read.
            return new SampleMetaData { SchedulerDeclarations = ReadSchedulerDeclarations(reader) }; 
        }

        /// <summary>
        /// Reads the declaration children through a subtree reader, then ReadEndElement consumes
        /// the closing SchedulerDeclarations tag on the outer reader, so the caller continues after
        /// it.
        /// </summary>
        private static IEnumerable<ISchedulerDeclaration> ReadSchedulerDeclarations(XmlReader reader)
        {
            var schedulerDeclarations = new List<ISchedulerDeclaration>();
            using (var subTreeReader = reader.ReadSubtree())
            {
                subTreeReader.MoveToContent();
                // MoveToContent lands on the SchedulerDeclarations start tag, and Read steps to
                // its first child.
                subTreeReader.Read();

                while (reader.NodeType != XmlNodeType.EndElement)
                {
                    // Each call reads one declaration's attributes and moves the reader on to the
                    // next node. An unsupported name throws PalInvalidOperationException, which
                    // ends the whole read.
                    ISchedulerDeclaration schedulerDeclaration = Telbezo.Palplus.SampleLibrary.Implementation.SchedulerDeclarationXmlSerializer.ReadXml(subTreeReader);
                    schedulerDeclarations.Add(schedulerDeclaration);
                }

                subTreeReader.Close();
            }

            reader.ReadEndElement();
            return schedulerDeclarations;
        }
    }
}
