/*
 * Holds the timing plan of one sample: its start time, where the timing came from, the hash of the
 * parameters it was computed from, and a list of per-block timing entries whose start times are
 * relative to the sample start. Duration and ToLogString read that list. IXmlSerializable lets
 * XmlSerializer round-trip the object: WriteXml puts the three values in attributes and the
 * entries under an ActionBlocks child, and ReadXml expects that layout and appends the entries it
 * finds.
 */
using NLog;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Globalization;

namespace Telbezo.Palplus.SampleLibrary.TimingInformation
{
    /// <summary>
    /// Implements the ISampleTimingInfo interface. This class encapsulates the timing information for one sample. It provides
    /// 1. exact start- and endtimes of ActionBlocks and
    ///    order of ActionBlocks
    /// 2. estimated start- and endtimes of ActionBlocks
    /// This class uses ActionBlockTimingInfoEntity as ActionBlockTimingInfo entities.
    /// </summary>
    [XmlRoot(
        ElementName = "SampleTimingInfoEntity",
        Namespace = "http://pal.example/pal3/api/v1/")]
    public class SampleTimingInfoEntity : ISampleTimingInformationEx, ISampleTimingInformation, System.IDisposable, IXmlSerializable
    {
        /// <summary>
        /// XmlSerializer needs a parameterless constructor for the types it creates.
        /// </summary>
        public SampleTimingInfoEntity()
        {
        }

        public string SampleId { get; private set; }

        public int StartTime { get; set; }

        public TimingInfoSource Source { get; set; }

        #region Implementation of ISampleTimingInformation

        private readonly List<IActionBlockTimingInformation> actionBlocks = new List<IActionBlockTimingInformation>();

        private string sampleTimingParamsHash = HashValueCalculation.EmptyParamListHash; // initialize to hash value of empty parameter list

        /// <summary>
        /// Returns the Hash Value of the sample-specific scheduling parameters used as input for the calculation
        /// of the sample-specific timings.
        /// </summary>
        public string SampleTimingParamsHash
        {
            get { return this.sampleTimingParamsHash; }
            set { this.sampleTimingParamsHash = value; }
        }

        public IList<IActionBlockTimingInformation> ActionBlocks
        {
            get
            {
                return this.actionBlocks;
            }
        }

        #endregion Implementation of ISampleTimingInformation

        #region Implementation of ISampleTimingInformationEx

        /// <summary>
        /// Builds a new list on each call by casting every entry to the extended interface;
        /// changing the result leaves the entity's list as it is, and an entry that does not
        /// implement the interface throws.
        /// </summary>
        IList<IActionBlockTimingInformationEx> ISampleTimingInformationEx.ActionBlocks
        {
            get
            {
                return
                    this.actionBlocks.Cast<IActionBlockTimingInformationEx>()
                    .ToList();
            }
        }

        /// <summary>
        /// The total duration of the sample processing including the durations of all ActionBlocks
        /// </summary>
        public int Duration
        {
            get
            {
                int maxEndTime = 0;

                // Each entry is cast to ActionBlockTimingInfoEntity, so any other implementation
                // in the list makes this throw. The result is the latest end relative to the
                // sample start: entries (start 5, length 10) and (0, 12) give 15, and an empty
                // list gives 0.
                foreach (ActionBlockTimingInfoEntity entity in this.ActionBlocks)
                {
                    var endTime = entity.StartTime + entity.Duration;
                    if (endTime > maxEndTime)
                    {
                        maxEndTime = endTime;
                    }
                }

                return maxEndTime;
            }
        }

        #endregion

        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.Append("#ActionBlocks: ");
            builder.Append(this.actionBlocks.Count);
            builder.Append(", Duration: ");
            builder.Append(this.Duration);
            return builder.ToString();
        }

        #region Implementation of IDisposable

        /// <summary>
        /// Only empties the block list; the entity can be filled again afterwards.
        /// </summary>
        public void Dispose()
        {
            this.actionBlocks.Clear();
        }

        #endregion

        /// <summary>
        /// Writes one line per block with absolute times: sample start 100 and a block at 5 lasting
        /// 10 log 105 - 115 = 10s.
        /// </summary>
        public string ToLogString()
        {
            var builder = new StringBuilder();
            foreach (ActionBlockTimingInfoEntity actionBlock in this.ActionBlocks)
            {
                builder.AppendLine(
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "{0}.{1}.{2} [{3} - {4} = {5}s.]",
                        this.SampleId,
                        actionBlock.Type,
                        actionBlock.Id,
                        this.StartTime + actionBlock.StartTime,
                        this.StartTime + actionBlock.StartTime + actionBlock.Duration,
                        actionBlock.Duration));
            }
            return builder.ToString();
        }

        #region Implementation of IXmlSerializable

        /// <summary>
        /// IXmlSerializable expects null here.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// The reader must be on this type's start element in the namespace given in XmlRoot, with
        /// all three attributes present; a missing attribute throws XmlException.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new System.ArgumentNullException("reader");
            }

            string xmlNamespace = "http://pal.example/pal3/api/v1/";
            if (!reader.IsStartElement("SampleTimingInfoEntity", xmlNamespace))
            {
                throw new XmlException("Element SampleTimingInfo is missing.");
            }

            if (!reader.MoveToAttribute("startTime"))
            {
                throw new XmlException("missing attribute 'startTime'");
            }
            this.StartTime = reader.ReadContentAsInt();

            if (!reader.MoveToAttribute("source"))
            {
                throw new XmlException("missing attribute 'source'");
            }
            // Parsed without regard to case from the enum name WriteXml writes; an unknown name
            // makes Enum.Parse throw.
            this.Source = (TimingInfoSource)System.Enum.Parse(typeof(TimingInfoSource), reader.ReadContentAsString(), true);

            if (!reader.MoveToAttribute("sampleTimingParamsHash"))
            {
                throw new XmlException("missing attribute 'sampleTimingParamsHash'");
            }
            this.SampleTimingParamsHash = reader.ReadContentAsString();

            if (!reader.IsEmptyElement)
            {
                // Returns from the last attribute to the element so ReadToDescendant can search
                // its children.
                reader.MoveToElement();
                if (reader.ReadToDescendant("ActionBlocks"))
                {
                    if (!reader.IsEmptyElement)
                    {
                        // Steps from the ActionBlocks start tag to its first child; the loop then
                        // reads blocks until it reaches the ActionBlocks end tag.
                        reader.Read();
                        while (reader.NodeType != XmlNodeType.EndElement)
                        {
                            // Entries are appended to what the list already holds. ReadEndElement
                            // then consumes the block element's end tag, so FromXml must leave the
                            // reader on it.
                            IActionBlockTimingInformation entity = ActionBlockTimingInfoEntity.FromXml(reader);
                            this.actionBlocks.Add(entity);
                            reader.ReadEndElement(); // Xml-Node of ActionBlock

                        }
                    }
                }
            }

            // Moves past the ActionBlocks end tag, or past an empty ActionBlocks element, to this
            // element's own end tag.
            reader.Read();

            // The end tag of this element too, so the reader is left after it, as XmlSerializer
            // expects when the entity is a member of another type.
            reader.ReadEndElement();
        }

        /// <summary>
        /// XmlSerializer has already opened this element, so the values go into attributes on it,
        /// followed by the ActionBlocks child.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new System.ArgumentNullException("writer");
            }

            writer.WriteStartAttribute("startTime");
            writer.WriteValue(this.StartTime);
            writer.WriteEndAttribute();

            writer.WriteStartAttribute("source");
            // Written as the enum name so ReadXml can parse it back.
            writer.WriteValue(this.Source.ToString());
            writer.WriteEndAttribute();

            writer.WriteStartAttribute("sampleTimingParamsHash");
            writer.WriteValue(this.SampleTimingParamsHash);
            writer.WriteEndAttribute();

            // ActionBlocks is written even with no blocks; each entry goes through the shared
            // serializer of ActionBlockTimingInfoEntity.
            writer.WriteStartElement("ActionBlocks");
            foreach (var actionBlock in this.ActionBlocks)
            {
                ActionBlockTimingInfoEntity.XmlSerializer.Serialize(writer, actionBlock);
            }
            writer.WriteEndElement(); // EndElement of ActionBlocks
        }

        /// <summary>
        /// Builds a new entity from a reader placed on its start element. This check matches the
        /// element name only, while ReadXml also checks the namespace. Debug.Assert runs only in
        /// debug builds; the if check always runs.
        /// </summary>
        public static SampleTimingInfoEntity FromXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new System.ArgumentNullException("reader");
            }
            System.Diagnostics.Debug.Assert(reader.IsStartElement("SampleTimingInfoEntity"));
            if (!reader.IsStartElement("SampleTimingInfoEntity"))
            {
                throw new XmlException("element 'SampleTimingInfo' missing.");
            }

            SampleTimingInfoEntity entity = new SampleTimingInfoEntity();

            entity.ReadXml(reader);

            return entity;
        }

        #endregion
    }
}
