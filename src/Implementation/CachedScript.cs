/*
 * Holds one script-cache entry under a hash that cannot change after construction. ScriptCache
 * fills the source, plain text and parse data separately, so any of these may still be null.
 */
namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    using Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree;

    /// <summary>
    /// Implements a cached script.
    /// </summary>
    public class CachedScript : ICachedScript
    {
        public CachedScript(string hashValue)
        {
            this.HashValue = hashValue;
        }

        public string HashValue { get; private set; }

        public IScriptSource ScriptSource { get; set; }

        public string PlainTextScript { get; set; }

        public ParseData Ast { get; set; }
    }
}
