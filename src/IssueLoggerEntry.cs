using System.Globalization;

namespace Telbezo.Palplus.SampleLibrary
{
    /// <summary>
    /// An error or warning of the <see cref="ErrorLogger"/>, with its place in the script (lines
    /// and columns from 1; 0 where it has none) and the client and sample it concerns, if any.
    /// </summary>
    public class IssueLoggerEntry
    {
        public IssueType EntryType { get; set; }

        public string ErrorText { get; set; }

        public string ClientId { get; set; }

        public string SampleId { get; set; }

        public int SelectionStartScriptLine { get; set; }

        public int SelectionStartScriptColumn { get; set; }

        public int SelectionEndScriptLine { get; set; }

        public int SelectionEndScriptColumn { get; set; }

        /// <summary>
        /// For example <c>Error (3, 5): E005 Syntax error: …</c>.
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} ({1}, {2}): {3}", this.EntryType,
                                 this.SelectionStartScriptLine, this.SelectionStartScriptColumn, this.ErrorText);
        }
    }
}
