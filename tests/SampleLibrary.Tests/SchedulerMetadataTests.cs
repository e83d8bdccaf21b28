/*
 * Round-trips scheduler declarations through SampleMetaDataXmlSerializer. Write serializes
 * metadata to a string, and Read parses that string back. Values reduces the declarations to
 * name/value pairs sorted by name, so comparisons do not depend on stored order. The tests cover
 * the container's rules (known names only, one declaration per name), DuplicateTo copying, and the
 * reader's refusal of unknown names and missing elements.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Telbezo.Palplus.Base.Exceptions;
using Telbezo.Palplus.SampleLibrary.Implementation;
using Xunit;

namespace Telbezo.Palplus.SampleLibrary.Tests
{
    public class SchedulerMetadataTests
    {
        /// <summary>
        /// The names come from the SchedulerDeclarations constants, so the tests follow whatever
        /// those constants hold.
        /// </summary>
        private const string Wash = SchedulerDeclarations.ConditionalWash;
        private const string Overlapped = SchedulerDeclarations.ExecuteOverlapped;
        private const string Required = SchedulerDeclarations.WashIsRequired;

        private static string Write(ISampleMetaData metaData)
        {
            var text = new StringBuilder();
            // The writer is disposed before ToString, so its buffered output reaches the
            // StringBuilder.
            using (var writer = XmlWriter.Create(text))
            {
                SampleMetaDataXmlSerializer.WriteXml(writer, metaData);
            }
            return text.ToString();
        }

        private static ISampleMetaData Read(string xml)
        {
            using (var reader = XmlReader.Create(new StringReader(xml)))
            {
                // Skips any XML declaration and whitespace, leaving the reader on the root element
                // that ReadXml expects.
                reader.MoveToContent();
                return SampleMetaDataXmlSerializer.ReadXml(reader);
            }
        }

        private static (string, object)[] Values(ISampleMetaData metaData)
        {
            return metaData.SchedulerDeclarations.Select(d => (d.Name, d.Value)).OrderBy(v => v.Name).ToArray();
        }

        [Fact]
        public void DeclarationsAreWrittenAndReadBackAsSampleMetaData()
        {
            var declarations = new SchedulerDeclarations();
            declarations.Add(Wash, true);
            declarations.Add(Overlapped, true);
            // Replaces the earlier true; the read-back shows false for this name.
            declarations.AddOrUpdate(Overlapped, false);

            ISampleMetaData read = Read(Write(new SampleMetaData { SchedulerDeclarations = declarations }));

            Assert.Equal(new (string, object)[] { (Wash, true), (Overlapped, false) }, Values(read));
            // Metadata with no declarations reads back as an empty collection, not null.
            Assert.Empty(Read(Write(new SampleMetaData())).SchedulerDeclarations);
        }

        [Fact]
        public void MetaDataKeepsOneDeclarationPerNameAndCopiesOneBoundToAParameter()
        {
            var read = (SampleMetaData)Read("<SampleMetaData><SchedulerDeclarations><SchedulerDeclaration name='WashIsRequired'/><SchedulerDeclaration name='ConditionalWash' value='true'/></SchedulerDeclarations></SampleMetaData>");
            var copy = new SampleMetaData();

            read.DuplicateTo(copy);
            // Replaces the copied ConditionalWash value, so the copy still holds exactly two
            // declarations.
            copy.AddOrUpdate(new SchedulerDeclaration<bool?>(Wash, false));

            Assert.Equal(new (string, object)[] { (Wash, false), (Required, null) }, Values(copy));

            // The declaration writes itself as the serializer writes it, with no value when bound.
            foreach (var declaration in copy.SchedulerDeclarations.Cast<SchedulerDeclaration<bool?>>())
            {
                // One buffer takes the serializer's output. The other takes the declaration's own
                // WriteXml, wrapped in a hand-written element because WriteXml writes only the
                // element's content.
                StringBuilder expected = new StringBuilder(), own = new StringBuilder();
                using (var writer = XmlWriter.Create(expected))
                    SchedulerDeclarationXmlSerializer.WriteXml(writer, declaration);
                using (var writer = XmlWriter.Create(own))
                {
                    writer.WriteStartElement("SchedulerDeclaration");
                    declaration.WriteXml(writer);
                    writer.WriteEndElement();
                }
                Assert.Equal(expected.ToString(), own.ToString());
            }
        }

        /// <summary>
        /// An unknown name gives PalInvalidOperationException. A missing name attribute or a wrong
        /// root element gives XmlException.
        /// </summary>
        [Theory]
        [InlineData("<SampleMetaData><SchedulerDeclarations><SchedulerDeclaration name='Unknown' value='true'/></SchedulerDeclarations></SampleMetaData>", typeof(PalInvalidOperationException))]
        [InlineData("<SampleMetaData><SchedulerDeclarations><SchedulerDeclaration value='true'/></SchedulerDeclarations></SampleMetaData>", typeof(XmlException))]
        [InlineData("<MetaData/>", typeof(XmlException))]
        public void ReadingRefusesUnknownNamesAndMissingElements(string xml, Type exception)
        {
            Assert.Throws(exception, () => Read(xml));
        }

        [Fact]
        public void ContainerRefusesUnknownAndRepeatedNames()
        {
            var declarations = new SchedulerDeclarations();
            declarations.Add(Wash, true);

            Assert.Throws<PalInvalidOperationException>(() => declarations.Add("Unknown", true));
            // A repeated name throws a plain InvalidOperationException, unlike the Pal exception
            // thrown for an unknown name.
            Assert.Throws<InvalidOperationException>(() => declarations.Add(Wash, false));
            // A known name that was never added is reported as PalResourceNotAvailableException.
            Assert.Throws<PalResourceNotAvailableException>(() => declarations.Get(Required));
        }
    }
}
