using System.Collections.Generic;
using System.Xml.Linq;

namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    /// <summary>
    /// Holds the result of an sample definition import
    /// </summary>
    public class ScriptDefinitionImportResult
    {
        /// <summary>
        /// Gets the job builder.
        /// </summary>
        /// <value>The job builder.</value>
        public IJobBuilder JobBuilder { get; internal set; }
        /// <summary>
        /// Gets the resources.
        /// </summary>
        /// <value>The resources.</value>
        public IDictionary<string, string> Resources { get; internal set; }
        /// <summary>
        /// Gets the document.
        /// </summary>
        /// <value>The document.</value>
        public XDocument Document { get; internal set; }
    }
}
