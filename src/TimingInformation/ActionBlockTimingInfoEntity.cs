using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace Telbezo.Palplus.SampleLibrary.TimingInformation
{
    /// <summary>
    /// Timing of one action block as the timing calculators produce it, with the resource it
    /// needs. Written and read as an ActionBlock element of a SampleTimingInfoEntity.
    /// </summary>
    [XmlRoot(ElementName = "ActionBlock", Namespace = "http://pal.example/pal3/api/v1/")]
    public class ActionBlockTimingInfoEntity : IActionBlockTimingInformationEx
    {
        /// <summary>Writes an entity as an ActionBlock element.</summary>
        public static readonly XmlSerializer XmlSerializer = new XmlSerializer(typeof(ActionBlockTimingInfoEntity));

        private readonly List<string> startTimeOffsetVariableNames = new List<string>();
        private readonly List<string> primaryProlongationVariableNames = new List<string>();

        /// <summary>XmlSerializer needs a public parameterless constructor.</summary>
        public ActionBlockTimingInfoEntity()
        {
        }

        public ActionBlockTimingInfoEntity(ActionBlockType type, ResourceType resourceType, string resourceName, ActionBlockState state)
        {
            this.Type = type;
            this.ResourceType = resourceType;
            this.ResourceName = resourceName;
            this.State = state;
        }

        public int Id { get; set; }

        public ActionBlockType Type { get; set; }

        public ResourceType ResourceType { get; set; }

        public string ResourceName { get; set; }

        public ActionBlockState State { get; set; }

        public int StartTime { get; set; }

        public int Duration { get; set; }

        /// <summary>The fixed part of the duration (the wait or busy time the script names).</summary>
        public int PrimaryDuration { get; set; }

        /// <summary>Duration less PrimaryDuration.</summary>
        public int PrimaryProlongation { get; set; }

        public int MaxDuration { get; set; }

        /// <summary>Start of the wait-overlap the block belongs to.</summary>
        public int WaitStartTime { get; set; }

        /// <summary>Sample list parameter giving the duration at execution time, or null.</summary>
        public string SampleListDurationParamName { get; set; }

        /// <summary>Sample list parameter giving the maximum duration at execution time, or null.</summary>
        public string SampleListMaxDurationParamName { get; set; }

        /// <summary>Duration parameters of earlier waits, which move the start at execution time.</summary>
        public List<string> StartTimeOffsetVariableNames
        {
            get { return this.startTimeOffsetVariableNames; }
        }

        /// <summary>Duration parameters of later waits within the block, which prolong it.</summary>
        public List<string> PrimaryProlongationVariableNames
        {
            get { return this.primaryProlongationVariableNames; }
        }

        /// <summary>
        /// Reads the ActionBlock element the reader is on and leaves the reader on its end tag.
        /// </summary>
        public static IActionBlockTimingInformation FromXml(XmlReader reader)
        {
            reader.MoveToContent();
            using (XmlReader subtree = reader.ReadSubtree())
            {
                return (ActionBlockTimingInfoEntity)XmlSerializer.Deserialize(subtree);
            }
        }
    }
}
