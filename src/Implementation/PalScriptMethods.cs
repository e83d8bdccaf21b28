/*
 * Extension methods that parse and validate a script against a context's environment and report
 * problems through its shared error logger. Both detect failure by comparing the logger's error
 * count before and after the work. On failure they store the logger's last error reason in
 * InvalidReason, and on success they clear it. ParseScript returns its result through an out
 * parameter for the caller to keep. ValidateScript needs that result already attached to the
 * script and records the outcome on it.
 */
using System.IO;
using Telbezo.Palplus.Base.Exceptions;
using Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree;
using Telbezo.Palplus.SampleLibrary.ContextAnalysis;

namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    public static class PalScriptMethods
    {
        /// <summary>
        /// The out value is null on failure and a parsed ParseData on success; the script itself
        /// does not receive the result here.
        /// </summary>
        public static bool ParseScript(this IPalScript palScript, IContext context, out ParseData parsedScript)
        {
            parsedScript = null;
            SyntaxTree localSyntaxTree;
            if (!ParseSyntax(palScript.PlainTextScript, context.Environment.ErrorLogger, out localSyntaxTree))
            {
                palScript.InvalidReason = context.Environment.ErrorLogger.LastErrorReason;
                return false;
            }

            parsedScript = new ParseData { SyntaxTree = localSyntaxTree, IsParsed = true };
            palScript.InvalidReason = string.Empty;
            return true;
        }

        public static bool ValidateScript(this IPalScript palScript, IContext context)
        {
            if (!palScript.IsParsed)
            {
                throw new System.InvalidOperationException("Cannot validate script that is not parsed yet.");
            }

            // Errors logged before this call don't count; only new ones mark the script invalid.
            var currentErrorCount = context.Environment.ErrorLogger.ErrorCount;
            var validationVisitor = new ValidationVisitor(context.Environment);
            var rootNode = palScript.ParsedScript.SyntaxTree.Root;
            try
            {
                rootNode.Visit(validationVisitor, null);
                validationVisitor.Complete();
            }
            catch (PalException ex)
            {
                context.Environment.ErrorLogger.AddErrorFromException(ex, "validating script");
            }

            var isSuccessfullyValidated = context.Environment.ErrorLogger.ErrorCount == currentErrorCount;
            palScript.ParsedScript.IsValidated = isSuccessfullyValidated;
            palScript.InvalidReason = isSuccessfullyValidated ? string.Empty : context.Environment.ErrorLogger.LastErrorReason;
            return isSuccessfullyValidated;
        }

        private static bool ParseSyntax(string script, ErrorLogger errorLogger, out SyntaxTree syntaxTree)
        {
            // Empty input throws instead of returning false.
            if (string.IsNullOrEmpty(script))
            {
                throw new System.ArgumentNullException("script", "is null or empty.");
            }

            syntaxTree = null;
            var currentErrorCount = errorLogger.ErrorCount;
            var syntaxAnalyzer = new SyntaxAnalyzer(new StringReader(script), errorLogger);
            var rootNode = syntaxAnalyzer.Parse();

            // A root that comes with new errors is also rejected; e.g. the error count rising from
            // 2 to 3 fails even when Parse returned a root.
            if (rootNode == null || currentErrorCount < errorLogger.ErrorCount)
            {
                return false;
            }

            syntaxTree = new SyntaxTree
                             {
                                 Root = rootNode
                             };
            return true;
        }
    }
}
