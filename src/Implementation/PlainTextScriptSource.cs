/*
 * Holds a script's text and entry point exactly as given. Its hashable data is the text's UTF-8
 * bytes, so equal texts give equal data.
 */
using System.Text;

namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    /// <summary>A script given as plain text.</summary>
    public class PlainTextScriptSource : IScriptSource
    {
        public PlainTextScriptSource(string script, string entryPoint)
        {
            Script = script;
            EntryPoint = entryPoint;
        }

        public string Script { get; private set; }

        public string EntryPoint { get; private set; }

        /// <summary>The script text as UTF-8.</summary>
        public byte[] GetHashableData()
        {
            // A null script gives the same bytes as an empty one instead of failing.
            return Encoding.UTF8.GetBytes(Script ?? string.Empty);
        }
    }
}
