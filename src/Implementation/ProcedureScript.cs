/*
 * Procedure script that parses and validates its text on demand and can print the parsed tree back
 * as text. Text that doesn't start with module is wrapped in a temporary module only for parsing,
 * and the original text is put back in every case. A successful parse replaces and disposes the
 * earlier ParseData, while a failed one keeps it. Validate parses first when needed, and Print
 * requires a parsed tree.
 */
using Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree;
using Telbezo.Palplus.SampleLibrary.Visitors;
using System.IO;
using System.Globalization;

namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    internal class ProcedureScript : IPalProcedure
    {
        public IScriptSource Source { get; set; }

        public string PlainTextScript { get; set; }

        public ScriptReturnValueType ReturnValueType { get; private set; }

        /// <summary>
        /// Derived from the stored ParseData rather than a flag, so it becomes true only after a
        /// successful Parse.
        /// </summary>
        public bool IsParsed
        {
            get
            {
                return ParsedScript != null && ParsedScript.SyntaxTree != null && ParsedScript.SyntaxTree.Root != null;
            }
        }

        public ParseData ParsedScript { get; private set; }

        public bool Parse(IContext context)
        {
            ParseData parsedData = null;
            var plainText = this.PlainTextScript;
            // Only non-empty text without a leading module keyword is wrapped; empty text goes
            // straight to ParseScript, where ParseSyntax throws for it.
            if (!string.IsNullOrEmpty(this.PlainTextScript) && !this.PlainTextScript.StartsWith("module"))
            {
                var tempModule = ScriptFactory.CreateModule(this.Source.EntryPoint, this.PlainTextScript);
                this.PlainTextScript = tempModule.Script.PlainTextScript;
            }

            if (this.ParseScript(context, out parsedData))
            {
                // The previous tree is disposed only once a new one is ready.
                this.ParsedScript?.Dispose();
                this.ParsedScript = parsedData;
                this.PlainTextScript = plainText;
                return true;
            }
            // On failure the old ParsedScript stays, so IsParsed may remain true from an earlier
            // parse.
            this.PlainTextScript = plainText;
            return false;
        }

        public bool Validate(IContext context)
        {
            // don't even attempt to validate what cannot be parsed
            if (!IsParsed && !Parse(context)) 
            {
                return false;
            }

            // Runs against the last successful parse.
            return this.ValidateScript(context);
        }

        public string InvalidReason { get; set; }

        public string Print()
        {
            if (!IsParsed)
            {
                throw new System.InvalidOperationException("Cannot print unparsed scripts. Call Parse() first.");
            }

            // Gives the writer an invariant format provider, so culture-aware writes through it
            // don't vary with machine settings.
            var stringWriter = new StringWriter(CultureInfo.InvariantCulture);
            var printer = new PrinterVisitor(stringWriter);
            var rootNode = ParsedScript.SyntaxTree.Root;
            rootNode.Visit(printer, null);
            return stringWriter.ToString();
        }
    }
}
