using System.Xml.Serialization;

namespace Telbezo.Palplus.SampleLibrary.DtoImplementation
{
    /// <summary>The execution log of a finished sample, as read from or written to XML.</summary>
    public interface IExecutionLogData : IXmlSerializable
    {
    }
}
