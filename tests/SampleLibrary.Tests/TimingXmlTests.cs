/*
 * Checks the XML round trip of SampleTimingInfoEntity. Write serializes an entity with
 * XmlSerializer. The first test reads the text back through FromXml from a reader placed on the
 * root element, then compares the rewritten XML and selected fields. The second test serializes
 * the entity as a member of Holder and checks that the member after it still deserializes, so
 * reading the entity must stop at the end of its own element.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Telbezo.Palplus.SampleLibrary.TimingInformation;
using Xunit;

namespace Telbezo.Palplus.SampleLibrary.Tests
{
    public class TimingXmlTests
    {
        private static string Write(SampleTimingInfoEntity entity)
        {
            var text = new StringBuilder();
            using (var writer = XmlWriter.Create(text))
            {
                new XmlSerializer(typeof(SampleTimingInfoEntity)).Serialize(writer, entity);
            }
            return text.ToString();
        }

        [Fact]
        public void SampleTimingWrittenAndReadBackIsTheSame()
        {
            // The two blocks exercise every block field: an offset variable name on the first, and
            // primary duration, prolongation and a sample-list parameter name on the second.
            var entity = new SampleTimingInfoEntity { StartTime = 120, Source = TimingInfoSource.Measured, SampleTimingParamsHash = "h1" };
            var inject = new ActionBlockTimingInfoEntity(ActionBlockType.InjectSample, ResourceType.Robot, "RobotArmLeft", ActionBlockState.Pending) { Id = 1, StartTime = 0, Duration = 40 };
            inject.StartTimeOffsetVariableNames.Add("Wait1");
            var busy = new ActionBlockTimingInfoEntity(ActionBlockType.SetBusy, ResourceType.Analyzer, "GC1", ActionBlockState.Pending)
            {
                Id = 2, StartTime = 32, Duration = 308, PrimaryDuration = 300, PrimaryProlongation = 8, SampleListDurationParamName = "RunTime"
            };
            entity.ActionBlocks.Add(inject);
            entity.ActionBlocks.Add(busy);
            string xml = Write(entity);

            SampleTimingInfoEntity read;
            // The trailing comment after the root checks that FromXml is not disturbed by content
            // following the element.
            using (var reader = XmlReader.Create(new StringReader(xml + "<!-- end -->")))
            {
                // MoveToContent skips the XML declaration, so FromXml starts on the root element.
                reader.MoveToContent();
                read = SampleTimingInfoEntity.FromXml(reader);
            }

            // Equal rewritten XML means every serialized field survived the read.
            Assert.Equal(xml, Write(read));
            Assert.Equal(TimingInfoSource.Measured, read.Source);
            // 340 is the end of the busy block, 32 + 308.
            Assert.Equal(340, read.Duration);
            var blocks = read.ActionBlocks.Cast<ActionBlockTimingInfoEntity>().ToList();
            Assert.Equal(new[] { "Wait1" }, blocks[0].StartTimeOffsetVariableNames);
            Assert.Equal(new object[] { ActionBlockType.SetBusy, ResourceType.Analyzer, "GC1", 308, 300, "RunTime" },
                new object[] { blocks[1].Type, blocks[1].ResourceType, blocks[1].ResourceName, blocks[1].Duration, blocks[1].PrimaryDuration, blocks[1].SampleListDurationParamName });
        }

        [XmlRoot(Namespace = "http://pal.example/pal3/api/v1/")]
        public class Holder
        {
            /// <summary>
            /// The entity is placed before a plain string so the test can see whether reading the
            /// entity leaves the reader on the next member.
            /// </summary>
            public SampleTimingInfoEntity SampleTimingInfoEntity;
            public string After;
        }

        [Fact]
        public void SampleTimingAsAMemberLeavesTheNextMemberReadable()
        {
            var serializer = new XmlSerializer(typeof(Holder));
            var text = new StringWriter();
            serializer.Serialize(text, new Holder { SampleTimingInfoEntity = new SampleTimingInfoEntity { StartTime = 5 }, After = "next" });

            var read = (Holder)serializer.Deserialize(new StringReader(text.ToString()));
            Assert.Equal(new object[] { 5, "next" }, new object[] { read.SampleTimingInfoEntity.StartTime, read.After });
        }
    }
}
