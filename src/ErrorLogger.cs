/*
 * Collects the errors and warnings raised while parsing and validating a script or a sample, each
 * stored as an IssueLoggerEntry with a type, a text and, where known, a source span or sample and
 * client IDs. Most Add methods only format a message and hand it to AddValidatingNodeError or
 * AddValidatingNodeWarning, which check the span and then append the entry. AddParserError instead
 * reads the token position from the Parser property, so that property must be set before any
 * parser error is added. The sample-related methods record IDs rather than a span. Counts,
 * LastErrorReason, the indexer, ToArray and ToString all read the same insertion-ordered list.
 */
namespace Telbezo.Palplus.SampleLibrary
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree;
    using Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree.Helper;
    using GoldParser;
    using NLog;

    /// <summary>
    /// Collects errors and warnings and reports them back.
    /// </summary>
    public sealed class ErrorLogger : IDisposable
    {
        /// <summary>
        /// NLog logger named after the class's full type name; it is used only by LastErrorReason
        /// when it is asked for a last error that does not exist.
        /// </summary>
        private static readonly Logger logger = LogManager.GetLogger(typeof(ErrorLogger).FullName);

        /// <summary>
        /// Flag is set to `true` if Dispose(...) method has already been called
        /// </summary>
        private bool isDisposed;

        /// <summary>
        /// Single store for every issue, with errors and warnings mixed and kept in the order they
        /// were added. Every count, lookup and report reads this list, so its order decides which
        /// error LastErrorReason returns and the order of entries in ToArray and ToString.
        /// </summary>
        private readonly IList<IssueLoggerEntry> entries = new List<IssueLoggerEntry>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorLogger" /> class.
        /// </summary>
        public ErrorLogger()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorLogger" /> class.
        /// </summary>
        public ErrorLogger(IEnumerable<IssueLoggerEntry> entries)
        {
            // Copies the given entries in their enumeration order, duplicates included. Adding to
            // or removing from the source sequence afterwards does not change this logger's list.
            foreach (IssueLoggerEntry entry in entries)
            {
                this.entries.Add(entry);
            }
        }

        #region IDisposable Member
        /// <summary>
        /// Releases all the resources used by this instance.
        /// </summary>
        public void Dispose()
        {
            // Forwards with disposing set to true; the class has no finalizer, so this is the only
            // caller of Dispose(bool).
            this.Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            // Makes a second Dispose call do nothing. The flag is checked nowhere else, so the Add
            // methods and Clear still run on a disposed instance.
            if (this.isDisposed)
            {
                return;
            }

            // The only resource released is the entry list, which is emptied, so ErrorCount and
            // WarningCount read zero afterwards.
            if (disposing)
            {
                if (this.entries != null)
                {
                    this.entries.Clear();
                }
            }

            this.isDisposed = true;
        }
        #endregion

        /// <summary>
        /// Gets the amount of errors.
        /// </summary>
        /// <value>The amount of collected errors.</value>
        public int ErrorCount
        {
            // Counted afresh on every read by scanning the whole list, so the cost grows with the
            // number of entries. Warnings are not included.
            get { return this.entries.Count(p => p.EntryType == IssueType.Error); }
        }

        /// <summary>
        /// Gets the amount of warnings.
        /// </summary>
        /// <value>The amount of collected warnings.</value>
        public int WarningCount
        {
            // Same full scan as ErrorCount, counting only the entries typed Warning.
            get { return this.entries.Count(p => p.EntryType == IssueType.Warning); }
        }

        /// <summary>
        /// Gets a string containing the reason for the last error.
        /// </summary>
        /// <value>A string containing the reason for the last error.</value>
        public string LastErrorReason
        {
            get
            {
                // Handles a caller asking for a reason when no error was added. Without this
                // guard, Last with a predicate would throw InvalidOperationException on no match;
                // instead an NLog warning is written and a fixed placeholder text is returned.
                if (ErrorCount == 0)
                {
                    logger.Warn("Getting last error failed! This situation indicates erroneous error processing.");
                    return "No further information available due to erroneous error-handling!";
                }

                // Takes the most recently added Error entry and skips any warnings added after it.
                // For entries [Error A, Warning W, Error B, Warning X] the result is B's text.
                return this.entries.Last(p => p.EntryType == IssueType.Error).ErrorText;
            }
        }

        /// <summary>
        /// Gets or sets the parser.
        /// </summary>
        /// <value>The parser.</value>
        public Parser Parser { get; set; }

        /// <summary>
        /// Gets the <see cref="Telbezo.Palplus.SampleLibrary.IssueLoggerEntry" /> with the specified index.
        /// </summary>
        internal IssueLoggerEntry this[int index]
        {
            // Gives positional access into the insertion-ordered list, with errors and warnings
            // mixed. An index outside 0 to Count minus 1 makes the list throw
            // ArgumentOutOfRangeException.
            get { return this.entries[index]; }
        }

        /// <summary>
        /// Returns an array of entries.
        /// </summary>
        /// <returns>Returns an array of entries.</returns>
        public IssueLoggerEntry[] ToArray()
        {
            // Builds a new array of the same length in insertion order. Later Add or Clear calls
            // don't change the returned array.
            var array = new IssueLoggerEntry[this.entries.Count];

            int i = 0;
            foreach (IssueLoggerEntry entry in this.entries)
            {
                array[i] = entry;
                i++;
            }

            return array;
        }

        /// <summary>
        /// Renders every entry through its own ToString, one per line: all errors first, then all
        /// warnings, each group in insertion order. Entries whose type is neither Error nor Warning
        /// are left out, and an empty logger yields an empty string.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();

            foreach (var entry in this.entries.Where(entry => entry.EntryType == IssueType.Error))
            {
                sb.AppendLine(entry.ToString());
            }

            foreach (var entry in this.entries.Where(entry => entry.EntryType == IssueType.Warning))
            {
                sb.AppendLine(entry.ToString());
            }

            return sb.ToString();
        }

        /// <summary>
        /// Turns a GOLD parser failure into an error entry, reading the token details from Parser,
        /// which must already be set. The message starts with 'E', the code's integer value padded
        /// to three digits, and the enum name split into words. A value of 7 prints as "E007", and
        /// SyntaxError prints as "Syntax error".
        /// </summary>
        public void AddParserError(ParserErrorCode code)
        {
            var builder = new StringBuilder();
            builder.AppendFormat(CultureInfo.InvariantCulture, "E{0:000} {1}", (int)code, ToHumanReadable(code));

            // Only the listed codes add detail. Any other ParserErrorCode value falls through the
            // switch and keeps just the prefix.
            switch (code)
            {
                case ParserErrorCode.BlockCommentDelimiterMissing:
                    builder.AppendFormat(CultureInfo.InvariantCulture, " at line {0}", this.Parser.TokenLineNumber);
                    break;

                case ParserErrorCode.LexicalError:
                case ParserErrorCode.SyntaxError:
                    // Lexical and syntax errors both quote the offending token text. A syntax
                    // error also lists the symbols the parser would have accepted in its current
                    // state.
                    builder.AppendFormat(CultureInfo.InvariantCulture, ": Invalid token '{0}'", this.Parser.TokenText);
                    if (code == ParserErrorCode.SyntaxError)
                    {
                        builder.AppendFormat(CultureInfo.InvariantCulture,
                                             ", expecting one of these tokens: {0}",
                                             BuildTokenString(this.Parser.GetExpectedTokens()));
                    }
                    break;

                // These codes carry no token detail, so the prefix alone is the message.
                case ParserErrorCode.InternalParserError:
                case ParserErrorCode.GrammarTableNotLoaded:
                    break;
            }

            // The selection covers the current token on one line, from its position to its
            // position plus its length. A token at position 4 with length 3 gives columns 4 to 7.
            // Unlike in AddValidatingNodeError, these values are not range-checked.
            this.entries.Add(new IssueLoggerEntry
                             {
                                 EntryType = IssueType.Error,
                                 ErrorText = builder.ToString(),
                                 SelectionStartScriptLine = this.Parser.TokenLineNumber,
                                 SelectionStartScriptColumn = this.Parser.TokenLinePosition,
                                 SelectionEndScriptLine = this.Parser.TokenLineNumber,
                                 SelectionEndScriptColumn = this.Parser.TokenLinePosition + this.Parser.TokenLength
                             });
        }

        /// <summary>
        /// Splits a PascalCase enum name into words by inserting a space before any uppercase
        /// letter that follows a lowercase one and lowering that letter.
        /// "BlockCommentDelimiterMissing" becomes "Block comment delimiter missing". The first
        /// letter keeps its case because prev starts as '\0', and a capital that follows another
        /// capital is not split off.
        /// </summary>
        private static string ToHumanReadable(ParserErrorCode code)
        {
            var sb = new StringBuilder();
            var prev = '\0';
            foreach (char letter in code.ToString())
            {
                if (char.IsLower(prev) && char.IsUpper(letter))
                {
                    sb.Append(' ');
                    sb.Append(char.ToLower(letter, CultureInfo.InvariantCulture));
                }
                else
                {
                    sb.Append(letter);
                }
                prev = letter;
            }

            return sb.ToString();
        }

        /// <summary>
        /// Writes each symbol's string form followed by a space, so the result ends with a space.
        /// It is empty when no tokens are expected.
        /// </summary>
        private static string BuildTokenString(IEnumerable<Symbol> symbols)
        {
            var sb = new StringBuilder();
            foreach (Symbol symbol in symbols)
            {
                sb.Append(symbol + " ");
            }
            return sb.ToString();
        }

        /// <summary>
        /// An empty remarks string yields the bare "Internal error: Not implemented"; otherwise the
        /// remarks follow " -&gt; ". remarks must not be null, because its Length is read directly.
        /// </summary>
        public void AddNotImplementedError(ISourceBounds bounds, string remarks)
        {
            if (remarks.Length == 0)
            {
                this.AddValidatingNodeError(bounds,
                                            string.Format(CultureInfo.InvariantCulture,
                                                          "Internal error: Not implemented"));
            }
            else
            {
                this.AddValidatingNodeError(bounds, string.Format(CultureInfo.InvariantCulture, "Internal error: Not implemented -> " + "{0}", remarks));
            }
        }

        /// <summary>
        /// An internal error has no source position, so SourceBounds.ZeroBounds is passed as the
        /// span. It still goes through the same span checks as any other validating error.
        /// </summary>
        public void AddInternalError(string remarks)
        {
            this.AddValidatingNodeError(SourceBounds.ZeroBounds,
                                        string.Format(CultureInfo.InvariantCulture, "Internal error: " + "{0}",
                                                      remarks));
        }

        /// <summary>
        /// Records a sample-level error with no source span; only SampleId and the text are set on
        /// the entry.
        /// </summary>
        public void AddSampleTooLargeError(string sampleId, int length, long limit)
        {
            if (string.IsNullOrEmpty(sampleId))
            {
                throw new ArgumentException("is null or empty", "sampleId");
            }
            if (length <= 0)
            {
                throw new ArgumentOutOfRangeException("length");
            }
            if (limit <= 0)
            {
                throw new ArgumentOutOfRangeException("limit");
            }
            // Rejects only a length below the limit. A length equal to the limit passes and
            // reports an excess of 0kB.
            if (length < limit)
            {
                throw new ArgumentException("length does not exceed limit");
            }

            // Both sizes are shown in whole kilobytes, rounded down by integer division. With
            // limit 10240 and length 12900, the message reads "10kB by 2kB", because the 2660-byte
            // excess divides to 2.
            this.entries.Add(new IssueLoggerEntry
                             {
                                 EntryType = IssueType.Error,
                                 SampleId = sampleId,
                                 ErrorText =
                                     string.Format(
                                        CultureInfo.InvariantCulture,
                                         "Script exceeds maximum limit of {0}kB by {1}kB.",
                                         limit/1024, (length - limit)/1024)
                             });
        }

        /// <summary>
        /// The action text is placed between "while" and "sample", so an action of "loading" gives
        /// "OutOfMemory while loading sample." Both arguments must be non-empty.
        /// </summary>
        public void AddOutOfMemoryError(string sampleId, string action)
        {
            if (string.IsNullOrEmpty(sampleId))
            {
                throw new ArgumentException("is null or empty", "sampleId");
            }
            if (string.IsNullOrEmpty(action))
            {
                throw new ArgumentException("is null or empty", "action");
            }

            // Like the size error, this records only SampleId and the text, with no source span.
            this.entries.Add(new IssueLoggerEntry
                             {
                                 EntryType = IssueType.Error,
                                 SampleId = sampleId,
                                 ErrorText =
                                     string.Format(CultureInfo.InvariantCulture, "OutOfMemory while {0} sample.", action)
                             });
        }

        public void AddContextError(ISourceBounds bounds, string message)
        {
            // Both branches pass bounds through unchanged. A null bounds therefore reaches
            // AddValidatingNodeError, which throws ArgumentNullException, so a context error
            // always needs a span.
            if (bounds == null)
            {
                this.AddValidatingNodeError(null, message);
            }
            else
            {
                this.AddValidatingNodeError(bounds, message);
            }
        }

        public void AddValueNoneNotAllowed(ISourceBounds bounds, string parameterName)
        {
            // The parameter name is quoted inside the text. There are no checks beyond those in
            // AddValidatingNodeError, and this message is never empty.
            this.AddValidatingNodeError(bounds, string.Format(CultureInfo.InvariantCulture, "Value 'none' not allowed for parameter '{0}'", parameterName));
        }

        public void AddOverflowError(ISourceBounds bounds, object actualValue, object minimumValue, object maximumValue)
        {
            // All three values are formatted with the invariant culture, so decimals print with
            // '.' on any machine. For example, 12, 0 and 10 give "'12' is out of range ['0' ..
            // '10']".
            this.AddValidatingNodeError(bounds, string.Format(CultureInfo.InvariantCulture, "'{0}' is out of range ['{1}' .. '{2}']", actualValue, minimumValue, maximumValue));
        }

        public void AddCannotResolveSymbolError(ISourceBounds bounds, string symbol)
        {
            this.AddValidatingNodeError(bounds, string.Format(CultureInfo.InvariantCulture, "Cannot resolve symbol '{0}'", symbol));
        }

        public string AddUseOfUnassignedVariableError(ISourceBounds bounds, string symbol)
        {
            // The exact recorded text is also returned, so the caller can reuse the same wording.
            var message = string.Format(CultureInfo.InvariantCulture, "Use of unassigned variable '{0}'", symbol);
            this.AddValidatingNodeError(bounds, message);
            return message;
        }

        public void AddMandatoryReturnStatementMissingError(ISourceBounds bounds)
        {
            // The four return-statement errors below differ only in their fixed text. Their format
            // strings have no placeholders, so string.Format returns the text unchanged.
            this.AddValidatingNodeError(bounds, string.Format(CultureInfo.InvariantCulture, "Return statement is missing; return type declared"));
        }

        public void AddLastStatementIsNotAReturnStatementError(ISourceBounds bounds)
        {
            this.AddValidatingNodeError(bounds, string.Format(CultureInfo.InvariantCulture, "Last statement is not a return statement"));
        }

        public void AddReturnStatementNotAllowedError(ISourceBounds bounds)
        {
            this.AddValidatingNodeError(bounds, string.Format(CultureInfo.InvariantCulture, "Return statement not allowed; no return type declared"));
        }

        public void AddExcessReturnStatementFoundError(ISourceBounds bounds)
        {
            this.AddValidatingNodeError(bounds, string.Format(CultureInfo.InvariantCulture, "Excess return statement found"));
        }

        public void AddReturnValueUnusedWarning(ISourceBounds bounds, string callName)
        {
            // Goes through AddValidatingNodeWarning, so it raises WarningCount, not ErrorCount,
            // and LastErrorReason ignores it.
            this.AddValidatingNodeWarning(bounds, string.Format(CultureInfo.InvariantCulture, "Return value of '{0}' is unused", callName));
        }

        public void AddPositionalArgumentExpectedError(ISourceBounds bounds)
        {
            // These expectation errors call string.Format without a culture. With no placeholders
            // the result is the literal text either way.
            this.AddValidatingNodeError(bounds, string.Format("Positional argument without name expected"));
        }

        public void AddExpressionExpectedError(ISourceBounds bounds)
        {
            this.AddValidatingNodeError(bounds, string.Format("Expression expected"));
        }

        public void AddIdentifierExpectedError(ISourceBounds bounds)
        {
            this.AddValidatingNodeError(bounds, string.Format("Identifier expected"));
        }

        public void AddTypeExpectedError(ISourceBounds bounds)
        {
            this.AddValidatingNodeError(bounds, string.Format("Type expected"));
        }

        public void AddPrecedingKeywordExpectedError(ISourceBounds bounds)
        {
            this.AddValidatingNodeError(bounds, string.Format("Preceding keyword 'all' expected for a type"));
        }

        public void AddStatementRequiredError(ISourceBounds bounds)
        {
            this.AddValidatingNodeError(bounds, string.Format(CultureInfo.InvariantCulture, "Only activity or procedure call can be used as a statement"));
        }

        public void AddActivityAndProcedureExistError(ISourceBounds bounds)
        {
            this.AddValidatingNodeError(bounds, string.Format(CultureInfo.InvariantCulture, "An activity and a procedure exist with the same name"));
        }

        public void AddProgramNotCallableError(ISourceBounds bounds)
        {
            this.AddValidatingNodeError(bounds, string.Format(CultureInfo.InvariantCulture, "Program is not callable within a procedure"));
        }

        public void AddDoesNotReturnAValue(ISourceBounds bounds)
        {
            this.AddValidatingNodeError(bounds, string.Format(CultureInfo.InvariantCulture, "Does not return a value"));
        }

        public string AddIncompatibleTypesError(ISourceBounds bounds, string targetType, string sourceType)
        {
            // Wraps the single target type in a one-element list and delegates, so the message
            // uses the singular "target type" form.
            return this.AddIncompatibleTypesError(bounds, new List<string> { targetType }, sourceType);
        }

        public string AddIncompatibleTypesError(ISourceBounds bounds, string targetType, string sourceType, string targetName)
        {
            // Same wrapping as the overload above, keeping the targetName prefix.
            return this.AddIncompatibleTypesError(bounds, new List<string> { targetType }, sourceType, targetName);
        }

        /// <summary>
        /// Rejects a null span, a null or empty target list, and a null or empty source type; an
        /// empty source type also raises ArgumentNullException. The target sequence is enumerated
        /// up to three times (two counts and the loop), so it must yield the same items each time.
        /// </summary>
        public string AddIncompatibleTypesError(ISourceBounds bounds, IEnumerable<string> targetTypes, string sourceType)
        {
            if (bounds == null)
            {
                throw new ArgumentNullException("bounds");
            }
            if (targetTypes == null)
            {
                throw new ArgumentNullException("targetTypes");
            }
            if (targetTypes.Count() == 0)
            {
                throw new ArgumentException("must have at least one entry", "targetTypes");
            }
            if (string.IsNullOrEmpty(sourceType))
            {
                throw new ArgumentNullException("sourceType");
            }

            var sb = new StringBuilder();
            sb.Append("Cannot convert source type '");
            sb.Append(sourceType);
            // Chooses singular or plural wording from the number of targets.
            if (targetTypes.Count() == 1)
            {
                sb.Append("' to target type ");
            }
            else
            {
                sb.Append("' to target types ");
            }

            // Quotes each target and follows it with ", ", leaving one surplus separator after the
            // last target.
            foreach (string targetType in targetTypes)
            {
                sb.Append("'");
                sb.Append(targetType);
                sb.Append("'");
                sb.Append(", ");
            }

            // Removes the last ", ". The earlier non-empty check guarantees there is one to
            // remove. For source 'Int' and targets 'Real' and 'Text', the message is "Cannot
            // convert source type 'Int' to target types 'Real', 'Text'".
            sb.Remove(sb.Length - 2, 2);

            var message = sb.ToString();
            this.AddValidatingNodeError(bounds, message);
            return message;
        }

        /// <summary>
        /// Uses the same checks and layout as the three-argument version, with targetName and ": "
        /// placed in front. targetName itself is not checked; a null one adds nothing, so the
        /// message then starts with ": ".
        /// </summary>
        public string AddIncompatibleTypesError(ISourceBounds bounds, IEnumerable<string> targetTypes, string sourceType, string targetName)
        {
            if (bounds == null)
            {
                throw new ArgumentNullException("bounds");
            }
            if (targetTypes == null)
            {
                throw new ArgumentNullException("targetTypes");
            }
            if (targetTypes.Count() == 0)
            {
                throw new ArgumentException("must have at least one entry", "targetTypes");
            }
            if (string.IsNullOrEmpty(sourceType))
            {
                throw new ArgumentNullException("sourceType");
            }

            var sb = new StringBuilder();
            sb.Append(targetName).Append(": ");
            sb.Append("Cannot convert source type '");
            sb.Append(sourceType);
            if (targetTypes.Count() == 1)
            {
                sb.Append("' to target type ");
            }
            else
            {
                sb.Append("' to target types ");
            }

            foreach (string targetType in targetTypes)
            {
                sb.Append("'");
                sb.Append(targetType);
                sb.Append("'");
                sb.Append(", ");
            }

            sb.Remove(sb.Length - 2, 2);

            var message = sb.ToString();
            this.AddValidatingNodeError(bounds, message);
            return message;
        }

        public string AddNotAnIndexableType(ISourceBounds bounds, string type)
        {
            // Same text as AddWrongIndexingType, but this version returns the message to the
            // caller.
            var message = string.Format(CultureInfo.InvariantCulture, "Cannot apply indexing to an expression of type '{0}'", type);
            this.AddValidatingNodeError(bounds, message);
            return message;
        }

        public void AddUnknownDataTypeError(ISourceBounds bounds, string typeDenoter)
        {
            this.AddValidatingNodeError(bounds, string.Format(CultureInfo.InvariantCulture, "Unknown type '{0}'", typeDenoter));
        }

        public void AddInitializerNotConstantError(ISourceBounds bounds)
        {
            this.AddValidatingNodeError(bounds, string.Format(CultureInfo.InvariantCulture, "Initializer not constant"));
        }

        public void AddDivisionByConstantZeroError(ISourceBounds bounds)
        {
            this.AddValidatingNodeError(bounds, string.Format(CultureInfo.InvariantCulture, "Division by constant zero"));
        }

        public void AddOperationOverflowsAtValidationTimeError(ISourceBounds bounds)
        {
            this.AddValidatingNodeError(bounds, string.Format(CultureInfo.InvariantCulture, "Operation overflows at validation time"));
        }

        public void AddDefaultValueError(ISourceBounds bounds, string type)
        {
            this.AddValidatingNodeError(bounds, string.Format(CultureInfo.InvariantCulture, "Default value not allowed for type '{0}'", type));
        }

        public void AddIllegalDataTypeForConstant(ISourceBounds bounds)
        {
            this.AddValidatingNodeError(bounds, string.Format(CultureInfo.InvariantCulture, "Illegal type for constant"));
        }

        public void AddCannotBeUsedAsAnAssignmentTargetError(ISourceBounds bounds, string target)
        {
            this.AddValidatingNodeError(bounds, string.Format(CultureInfo.InvariantCulture, "'{0}' cannot be used as an assignment target", target));
        }

        public string AddArrayIndexOutOfRangeError(ISourceBounds bounds, object invalidIndexValue, object leftBoundValue, object rightBoundValue)
        {
            // Formats the values invariantly. Index 5 with bounds 0 and 3 gives "Index '5' is out
            // of valid range ['0' .. '3']".
            var message = string.Format(CultureInfo.InvariantCulture, "Index '{0}' is out of valid range ['{1}' .. '{2}']", invalidIndexValue, leftBoundValue, rightBoundValue);
            this.AddValidatingNodeError(bounds, message);
            return message;
        }

        public string AddDefaultValueOutOfRangeError(ISourceBounds bounds, object invalidDefaultValue, object leftBoundValue, object rightBoundValue)
        {
            var message = string.Format(CultureInfo.InvariantCulture, "Default value '{0}' is out of valid range ['{1}' .. '{2}']", invalidDefaultValue, leftBoundValue, rightBoundValue);
            this.AddValidatingNodeError(bounds, message);
            return message;
        }

        public string AddValueNotInSetError(ISourceBounds bounds, object invalidDefaultValue, string set)
        {
            // The set text is inserted as given, without quotes, so the caller supplies its own
            // rendering of the set.
            var message = string.Format(CultureInfo.InvariantCulture, "Value '{0}' is not in set {1}", invalidDefaultValue, set);
            this.AddValidatingNodeError(bounds, message);
            return message;
        }

        public void AddInvalidRangeBaseType(ISourceBounds bounds, string dataTypeName)
        {
            this.AddValidatingNodeError(bounds, string.Format(CultureInfo.InvariantCulture, "Range base type '{0}' is invalid", dataTypeName));
        }

        public void AddInvalidSetBaseType(ISourceBounds bounds, string dataTypeName)
        {
            this.AddValidatingNodeError(bounds, string.Format(CultureInfo.InvariantCulture, "Set base type '{0}' is invalid", dataTypeName));
        }

        public void AddInvalidSubtypeError(ISourceBounds bounds, string dataTypeName)
        {
            this.AddValidatingNodeError(bounds, string.Format(CultureInfo.InvariantCulture, "Type '{0}' is invalid as subtype", dataTypeName));
        }

        public void AddDuplicateSetElementError(ISourceBounds bounds)
        {
            this.AddValidatingNodeError(bounds, string.Format(CultureInfo.InvariantCulture, "Member with the same value is already declared"));
        }

        public void AddNoneOrAllSetMembersWithIdentifierError(ISourceBounds bounds)
        {
            this.AddValidatingNodeError(bounds, string.Format(CultureInfo.InvariantCulture, "Either none or all set members must have a unique identifier"));
        }

        public void AddNoneWithoutTypeError(ISourceBounds bounds)
        {
            this.AddValidatingNodeError(bounds, string.Format(CultureInfo.InvariantCulture, "At least one type expected"));
        }

        public void AddRangeBoundTypeError(ISourceBounds bounds, string leftBoundTypeName, string rightBoundTypeName)
        {
            // Names the lower bound's type first and the upper bound's type second.
            this.AddValidatingNodeError(bounds, string.Format(CultureInfo.InvariantCulture, "Lower type '{0}' is different to upper type '{1}'", leftBoundTypeName, rightBoundTypeName));
        }

        public void AddUnitUsedImplicitlyWarning(ISourceBounds bounds, string unit)
        {
            // Recorded as a warning, not an error.
            this.AddValidatingNodeWarning(bounds, string.Format(CultureInfo.InvariantCulture, "Implicit unit '{0}' used in argument", unit));
        }

        public void AddWrongIndexingType(ISourceBounds bounds, string typeName)
        {
            this.AddValidatingNodeError(bounds, string.Format(CultureInfo.InvariantCulture, "Cannot apply indexing to an expression of type '{0}'", typeName));
        }

        public void AddInvalidRangeBoundsError(ISourceBounds bounds, object leftBoundValue, object rightBoundValue)
        {
            // Only formats the two bound values, lower first. The comparison itself is left to the
            // caller.
            this.AddValidatingNodeError(bounds, string.Format(CultureInfo.InvariantCulture, "Lower value '{0}' is greater than upper value '{1}'", leftBoundValue, rightBoundValue));
        }

        /// <summary>
        /// Builds a quoted, comma-separated list with ", or " before the last item.
        /// ["Int","Real","Text"] gives "'Int', 'Real', or 'Text'", two items give "'Int', or
        /// 'Real'", and one item gives "'Int'".
        /// </summary>
        public void AddWrongTypeError(ISourceBounds bounds, string currentType, string[] expectedTypes)
        {
            var listBuilder = new StringBuilder();
            for (var i = 0; i < expectedTypes.Count(); i++)
            {
                listBuilder.Append(string.Format(CultureInfo.InvariantCulture, "'{0}'", expectedTypes[i]));

                // i is below Count minus 2 for every position except the last two. The
                // second-to-last item gets ", or " and the last gets nothing.
                if (i < expectedTypes.Count() - 2)
                {
                    listBuilder.Append(", ");
                }
                else if (i < expectedTypes.Count() - 1)
                {
                    listBuilder.Append(", or ");
                }
            }

            // With an empty array, the format string "?" has no placeholders, so the recorded
            // message is just "?". The builder is passed as an object and rendered through its
            // ToString.
            string message = expectedTypes.Count() > 0 ? "Expecting type {0} instead of type '{1}'" : "?";
            this.AddValidatingNodeError(bounds, string.Format(CultureInfo.InvariantCulture, message, listBuilder, currentType));
        }

        public void AddWrongTypeError(ISourceBounds bounds, string currentType, string expectedType)
        {
            // Wraps the single expected type in a one-element array, so the list reads just "'X'".
            this.AddWrongTypeError(bounds, currentType, new string[] { expectedType });
        }

        public string AddOperatorNotApplicableError(ISourceBounds bounds, string operatorLiteral, string leftType, string rightType)
        {
            // Binary form, naming both operand types. The overload below is the one-operand form;
            // both return the recorded text.
            var message = string.Format(CultureInfo.InvariantCulture, "Cannot apply operator '{0}' to operands of type '{1}' and '{2}'", operatorLiteral, leftType, rightType);
            this.AddValidatingNodeError(bounds, message);
            return message;
        }

        public string AddOperatorNotApplicableError(ISourceBounds bounds, string operatorLiteral, string type)
        {
            var message = string.Format(CultureInfo.InvariantCulture, "Cannot apply operator '{0}' to operand of type '{1}'", operatorLiteral, type);
            this.AddValidatingNodeError(bounds, message);
            return message;
        }

        public void AddUnknownActivityError(ISourceBounds bounds, string activityName)
        {
            this.AddValidatingNodeError(bounds, string.Format(CultureInfo.InvariantCulture, "Activity '{0}' unknown", activityName));
        }

        public void AddRecursionNotAllowedError(ISourceBounds bounds)
        {
            this.AddValidatingNodeError(bounds, string.Format(CultureInfo.InvariantCulture, "Recursion not allowed"));
        }

        public void AddAlreadyDeclaredError(ISourceBounds bounds, string name)
        {
            this.AddValidatingNodeError(bounds, string.Format(CultureInfo.InvariantCulture, "'{0}' already declared", name));
        }

        public void AddNoSuchParameterError(ISourceBounds bounds, string name, string parameterName)
        {
            // The placeholders are reversed against the parameters: parameterName fills the first
            // one and name the second.
            this.AddValidatingNodeError(bounds, string.Format(CultureInfo.InvariantCulture, "Parameter '{0}' unknown in '{1}'", parameterName, name));
        }

        public void AddNamedArgumentExpectedError(ISourceBounds bounds)
        {
            this.AddValidatingNodeError(bounds, string.Format(CultureInfo.InvariantCulture, "Named argument expected"));
        }

        public void AddMultipleUsedParameterError(ISourceBounds bounds, string parameterName)
        {
            this.AddValidatingNodeError(bounds, string.Format(CultureInfo.InvariantCulture, "Parameter '{0}' used multiple times", parameterName));
        }

        public void AddNoSuchMachineObjectError(ISourceBounds bounds, string machineObjectName)
        {
            this.AddValidatingNodeError(bounds, string.Format(CultureInfo.InvariantCulture, "Object '{0}' unknown", machineObjectName));
        }

        public string AddNoSuchMemberError(ISourceBounds bounds, string member)
        {
            var message = string.Format(CultureInfo.InvariantCulture, "Member '{0}' unknown", member);
            this.AddValidatingNodeError(bounds, message);
            return message;
        }

        public void AddObjectNotFoundWarning(ISourceBounds bounds, string machineObjectName)
        {
            // Recorded as a warning, so it does not block on ErrorCount.
            this.AddValidatingNodeWarning(bounds, string.Format(CultureInfo.InvariantCulture, "Object '{0}' is configuration dependent", machineObjectName));
        }

        public void AddAmbiguousMachineObjectError(ISourceBounds bounds, string machineObjectName)
        {
            this.AddValidatingNodeError(bounds, string.Format(CultureInfo.InvariantCulture, "Object '{0}': several machine objects with same name exist", machineObjectName));
        }

        public void AddIncompatibleObjectError(ISourceBounds bounds, string activityName, string objectName)
        {
            // objectName is printed first and activityName second.
            this.AddValidatingNodeError(bounds, string.Format(CultureInfo.InvariantCulture, "Object '{0}' incompatible in '{1}'", objectName, activityName));
        }

        public void AddTypeIncompatibleWithTypeError(ISourceBounds bounds, string baseType, string subtypeCandidate)
        {
            // subtypeCandidate is printed first and baseType second, the reverse of the parameter
            // order.
            this.AddValidatingNodeError(bounds, string.Format(CultureInfo.InvariantCulture, "Type '{0}' is incompatible with type '{1}'", subtypeCandidate, baseType));
        }

        public string AddTypeNotSupportedInProcedureDeclarationError(ISourceBounds bounds, string type)
        {
            var message = string.Format(CultureInfo.InvariantCulture, "Type '{0}' is not supported in procedure declaration", type);
            this.AddValidatingNodeError(bounds, message);
            return message;
        }

        public void AddNotInSetError(ISourceBounds bounds, string wrongSetElement)
        {
            this.AddValidatingNodeError(bounds, string.Format(CultureInfo.InvariantCulture, "'{0}' not in set", wrongSetElement));
        }

        public void AddNoArgumentForMandatoryParameterError(ISourceBounds bounds, string activityName, string parameterName)
        {
            // The parameter name comes first in the text, then the activity name.
            this.AddValidatingNodeError(bounds, string.Format(CultureInfo.InvariantCulture, "No argument provided for mandatory parameter '{0}' in '{1}'", parameterName, activityName));
        }

        public void AddDuplicateNamedArgumentError(ISourceBounds bounds)
        {
            this.AddValidatingNodeError(bounds, string.Format(CultureInfo.InvariantCulture, "Duplicate argument found"));
        }

        public void AddArgumentOutOfRangeError(ISourceBounds bounds, bool isActivity, string activityOrProcedureName, string parameterName, object currentValue, object minimumValue, object maximumValue)
        {
            // isActivity chooses the leading word. With isActivity false, name "Mix", parameter
            // "speed" and values 12, 0 and 10, the text is "Procedure 'Mix', parameter 'speed':
            // Argument value '12' is out of range ['0' .. '10']".
            this.AddValidatingNodeError(bounds, string.Format(CultureInfo.InvariantCulture, "{0} '{1}', parameter '{2}': Argument value '{3}' is out of range ['{4}' .. '{5}']", isActivity ? "Activity" : "Procedure", activityOrProcedureName, parameterName, currentValue, minimumValue, maximumValue));
        }

        public void AddConstantValueExpectedError(ISourceBounds bounds)
        {
            this.AddValidatingNodeError(bounds, string.Format(CultureInfo.InvariantCulture, "Constant value expected"));
        }

        public void AddForLoopStepValueZeroError(ISourceBounds bounds)
        {
            this.AddValidatingNodeError(bounds, string.Format(CultureInfo.InvariantCulture, "For loop step value must be a non-zero constant value"));
        }

        public void AddForLoopNonExecutionWarning(ISourceBounds bounds, int startValue, int endValue, int stepValue)
        {
            // The text always says the start value is greater than the end value. The method does
            // not compare the values, so the caller decides when it applies.
            this.AddValidatingNodeWarning(bounds, string.Format(CultureInfo.InvariantCulture, "For loop will never be executed: Start value '{0}' greater than end value '{1}', step value is '{2}'", startValue, endValue, stepValue));
        }

        public void AddActivityContextError(ISourceBounds bounds, string activityName, string message)
        {
            // Uses the same format as AddActivityExecutionError, so entries from the two methods
            // cannot be told apart by their text.
            this.AddValidatingNodeError(bounds, string.Format(CultureInfo.InvariantCulture, "Activity '{0}': {1}", activityName, message));
        }

        public void AddActivityParameterContextError(ISourceBounds bounds, string activityName, string parameterName, string message)
        {
            // The parameter is labelled "AssignedVariable" in the text.
            this.AddValidatingNodeError(bounds, string.Format(CultureInfo.InvariantCulture, "Activity '{0}': AssignedVariable '{1}': {2}", activityName, parameterName, message));
        }

        public void AddActivityExecutionError(ISourceBounds bounds, string activityName, string message)
        {
            this.AddValidatingNodeError(bounds, string.Format(CultureInfo.InvariantCulture, "Activity '{0}': {1}", activityName, message));
        }

        public void AddOverlapMissingWaitOverlapError(ISourceBounds bounds)
        {
            // The overlap errors below pass fixed text directly, without string.Format.
            this.AddValidatingNodeError(bounds, "WaitOverlap() is missing before this call");
        }

        public void AddOverlapMissingReleaseCall(ISourceBounds bounds)
        {
            this.AddValidatingNodeError(bounds, "number of Allocate() is larger than of Release()");
        }

        public void AddOverlapMissingSetBusyError(ISourceBounds bounds)
        {
            this.AddValidatingNodeError(bounds, "SetBusy() is missing before this call");
        }

        public void AddOverlapMissingAllocationError(ISourceBounds bounds)
        {
            this.AddValidatingNodeError(bounds, "Allocate() must be called before this call");
        }

        public void AddOverlapMissingReleaseError(ISourceBounds bounds)
        {
            this.AddValidatingNodeError(bounds, "Release() is missing after this call");
        }

        public void AddOverlapTooManySetBusy(ISourceBounds bounds)
        {
            this.AddValidatingNodeError(bounds, "only one SetBusy() allowed");
        }

        public void AddOverlapParameterIsExpression(ISourceBounds bounds, string callName)
        {
            // callName prefixes the text, followed by a colon.
            this.AddValidatingNodeError(bounds,
                                        string.Format(CultureInfo.InvariantCulture,
                                                      "{0}: Argument may only be a variable or constant. Expressions " +
                                                      "are not allowed!",
                                                      callName));
        }

        public void AddOverlapWrongIncubator(ISourceBounds bounds, string incubatorName)
        {
            this.AddValidatingNodeError(bounds, string.Format(CultureInfo.InvariantCulture, "No position allocated on {0}", incubatorName));
        }

        public void AddCamelCaseWarning(ISourceBounds bounds, string parameterName)
        {
            // Recorded as a warning; AddPascalCaseWarning below is the same with "uppercase".
            this.AddValidatingNodeWarning(bounds, string.Format(CultureInfo.InvariantCulture, "First letter of '{0}' should be lowercase", parameterName));
        }

        public void AddPascalCaseWarning(ISourceBounds bounds, string parameterName)
        {
            this.AddValidatingNodeWarning(bounds, string.Format(CultureInfo.InvariantCulture, "First letter of '{0}' should be uppercase", parameterName));
        }

        /// <summary>
        /// Records only the exception's Message; its type, stack trace and inner exceptions are not
        /// kept. ZeroBounds is used because no script position is known.
        /// </summary>
        public void AddErrorFromException(Exception exceptionToLog, string action)
        {
            if (exceptionToLog == null)
            {
                throw new ArgumentNullException("exceptionToLog");
            }
            if (string.IsNullOrEmpty(action))
            {
                throw new ArgumentException("is null or empty", "action");
            }

            ISourceBounds bounds = SourceBounds.ZeroBounds;

            this.AddValidatingNodeError(bounds,
                                        string.Format(CultureInfo.InvariantCulture,
                                                      "Unexpected exception while {0}: {1}", action,
                                                      exceptionToLog.Message));
        }

        /// <summary>
        /// Shared error path for nearly every Add...Error method. It checks the span, then the
        /// message, then appends an Error entry carrying the span. Any failed check throws before
        /// anything is added, so no entry is recorded for rejected input.
        /// </summary>
        private void AddValidatingNodeError(ISourceBounds bounds, string message)
        {
            if (bounds == null)
            {
                throw new ArgumentNullException("bounds");
            }
            // A line is either -1 or non-negative; -1 is the only negative value accepted, so
            // StartLine -2 throws.
            if (bounds.StartLine < 0 && bounds.StartLine != -1)
            {
                throw new ArgumentOutOfRangeException("StartLine");
            }
            // Columns have no -1 exception, so any negative column throws.
            if (bounds.StartColumn < 0)
            {
                throw new ArgumentOutOfRangeException("StartColumn");
            }
            if (bounds.EndLine < 0 && bounds.EndLine != -1)
            {
                throw new ArgumentOutOfRangeException("EndLine");
            }
            // The end may not come before the start by line. Because of this, an EndLine of -1 is
            // accepted only together with a StartLine of -1.
            if (bounds.EndLine < bounds.StartLine)
            {
                throw new ArgumentException("endLine < startLine", "EndLine");
            }
            if (bounds.EndColumn < 0)
            {
                throw new ArgumentOutOfRangeException("EndColumn");
            }
            // On a single line, the end column must be strictly greater than the start column.
            // (3,5)-(3,5) and (3,5)-(3,4) throw, while (3,5)-(3,6) and (3,5)-(4,0) pass.
            if (bounds.StartLine != -1 && bounds.StartLine == bounds.EndLine && bounds.EndColumn <= bounds.StartColumn)
            {
                throw new ArgumentException("endColumn before startColumn", "endColumn");
            }
            // Repeats the column rule without the -1 guard, so a span from line -1 to line -1 also
            // needs EndColumn above StartColumn. The two checks differ only in the parameter name
            // they report: "endColumn" for real lines and "EndColumn" for -1.
            if (bounds.StartLine == bounds.EndLine && bounds.EndColumn <= bounds.StartColumn)
            {
                throw new ArgumentException("endColumn before startColumn", "EndColumn");
            }
            // The message is checked last, so a bad span is reported before an empty message.
            if (string.IsNullOrEmpty(message))
            {
                throw new ArgumentException("is null or empty", "message");
            }

            this.entries.Add(new IssueLoggerEntry
                             {
                                 EntryType = IssueType.Error,
                                 SelectionStartScriptLine = bounds.StartLine,
                                 SelectionStartScriptColumn = bounds.StartColumn,
                                 SelectionEndScriptLine = bounds.EndLine,
                                 SelectionEndScriptColumn = bounds.EndColumn,
                                 ErrorText = message
                             });
        }

        /// <summary>
        /// Records both IDs on the entry and no span. Both IDs must be non-empty.
        /// </summary>
        public void AddDuplicateSampleIdError(string clientId, string sampleId, bool withinPassedList)
        {
            if (string.IsNullOrEmpty(clientId))
            {
                throw new ArgumentException(@"is null or empty", "clientId");
            }
            if (string.IsNullOrEmpty(sampleId))
            {
                throw new ArgumentException(@"is null or empty", "sampleId");
            }

            string message;
            // false produces the "already queued" text. true produces the text for the same Sample
            // ID passed more than once by the given client.
            if (!withinPassedList)
            {
                message =
                    string.Format(CultureInfo.InvariantCulture,
                                  "Already a sample with Client ID \"{0}\" and Sample ID \"{1}\" queued", clientId,
                                  sampleId);
            }
            else
            {
                // Here sampleId fills the first placeholder and clientId the second, the reverse
                // of the other branch.
                message =
                    string.Format(CultureInfo.InvariantCulture,
                                  "Two or several samples with same Sample ID \"{0}\" passed by CDS \"{1}\"", sampleId,
                                  clientId);
            }

            this.entries.Add(new IssueLoggerEntry
                             {
                                 EntryType = IssueType.Error,
                                 ClientId = clientId,
                                 SampleId = sampleId,
                                 ErrorText = message
                             });
        }

        /// <summary>
        /// The reason follows the word "Reason" with no colon, for example "SampleId \"S1\" is
        /// invalid. Reason too long".
        /// </summary>
        public void AddInvalidSampleIdError(string sampleId, string message)
        {
            if (string.IsNullOrEmpty(sampleId))
            {
                throw new ArgumentException(@"is null or empty", "sampleId");
            }
            if (string.IsNullOrEmpty(message))
            {
                throw new ArgumentException(@"is null or empty", "message");
            }

            this.entries.Add(new IssueLoggerEntry
                             {
                                 EntryType = IssueType.Error,
                                 SampleId = sampleId,
                                 ErrorText =
                                     string.Format(CultureInfo.InvariantCulture,
                                                   "SampleId \"{0}\" is invalid. Reason {1}", sampleId, message)
                             });
        }

        /// <summary>
        /// Stores the sample index in SelectionStartScriptLine and leaves the other selection
        /// fields unset. The index is not range-checked, and the reason is prefixed with
        /// "INVALIDREASON: ".
        /// </summary>
        public void AddInvalidSampleInfoError(int sampleIndex, string reason)
        {
            if (string.IsNullOrEmpty(reason))
            {
                throw new ArgumentException(@"is null or empty", "reason");
            }

            this.entries.Add(new IssueLoggerEntry
                             {
                                 EntryType = IssueType.Error,
                                 SelectionStartScriptLine = sampleIndex,
                                 ErrorText = "INVALIDREASON: " + reason
                             });
        }

        public void AddUtilityActivityError(ISourceBounds bounds)
        {
            // Throws the same ArgumentNullException for bounds that AddValidatingNodeError would
            // throw.
            if (bounds == null)
            {
                throw new ArgumentNullException("bounds");
            }

            this.AddValidatingNodeError(bounds,
                                        string.Format(CultureInfo.InvariantCulture,
                                                      "Cannot call utility activity from script"));
        }

        public void AddAbsolutePathForToolsNotAllowedError(ISourceBounds bounds)
        {
            if (bounds == null)
            {
                throw new ArgumentNullException("bounds");
            }

            this.AddValidatingNodeError(bounds,
                                        string.Format(CultureInfo.InvariantCulture,
                                                      "Absolute path for tools not allowed"));
        }

        /// <summary>
        /// Recorded as a warning. Format is called without a culture, but the identifier is a
        /// string, so the output matches the invariant culture.
        /// </summary>
        public void AddSchedulerDeclarationNotSupportedWarning(ISourceBounds bounds, string identifier)
        {
            if (bounds == null)
            {
                throw new ArgumentNullException("bounds");
            }

            this.AddValidatingNodeWarning(bounds,
                                          string
                                          .Format("Scheduler declaration '{0}' is not supported.",
                                                  identifier));
        }

        public void AddSchedulerDeclarationAlreadyDefinedWarning(ISourceBounds bounds, string identifier)
        {
            if (bounds == null)
            {
                throw new ArgumentNullException("bounds");
            }

            this.AddValidatingNodeWarning(bounds,
                                          string.Format("Scheduler declaration '{0}' already defined.",
                                                        identifier));
        }

        /// <summary>
        /// Unlike the two scheduler declaration warnings, an unsupported scheduler expression is an
        /// error.
        /// </summary>
        public void AddSchedulerLiteralExpressionNotSupportedError(ISourceBounds bounds, string literalExpression)
        {
            if (bounds == null)
            {
                throw new ArgumentNullException("bounds");
            }

            this.AddValidatingNodeError(bounds,
                                        string.Format("Scheduler expression '{0}' is not supported",
                                                      literalExpression));
        }

        /// <summary>
        /// The Invoke methods share one shape: a null span check, the message built, recorded as an
        /// error, then returned.
        /// </summary>
        public string AddInvokeInvalidArgumentError(ISourceBounds bounds, string parameterName)
        {
            if (bounds == null)
            {
                throw new ArgumentNullException("bounds");
            }

            var message = string.Format(CultureInfo.InvariantCulture, "Invalid parameter: '{0}'", parameterName);
            this.AddValidatingNodeError(bounds, message);
            return message;
        }

        public string AddInvokeInvalidActivityCallError(ISourceBounds bounds, string activityName)
        {
            if (bounds == null)
            {
                throw new ArgumentNullException("bounds");
            }

            var message = string.Format(CultureInfo.InvariantCulture,
                                        "'Invoke': Invalid activity call: '{0}'", activityName);
            this.AddValidatingNodeError(bounds, message);
            return message;
        }

        public string AddInvokeInvalidTimeArgumentError(ISourceBounds bounds, object timeValue)
        {
            if (bounds == null)
            {
                throw new ArgumentNullException("bounds");
            }

            // timeValue is formatted invariantly, so 1.5 prints as '1.5' on any locale.
            var message = string.Format(CultureInfo.InvariantCulture,
                                        "'Invoke': Invalid 'time' argument value: '{0}'", timeValue);
            this.AddValidatingNodeError(bounds, message);
            return message;
        }

        public string AddInvokeInvalidSignalArgumentError(ISourceBounds bounds, object signalValue)
        {
            if (bounds == null)
            {
                throw new ArgumentNullException("bounds");
            }

            var message = string.Format(CultureInfo.InvariantCulture,
                                        "'Invoke': Invalid 'signal' argument value: '{0}'", signalValue);
            this.AddValidatingNodeError(bounds, message);
            return message;
        }

        public string AddInvokeActivityNotInvokableError(ISourceBounds bounds, string activityName)
        {
            if (bounds == null)
            {
                throw new ArgumentNullException("bounds");
            }

            var message = string.Format(CultureInfo.InvariantCulture, "Activity is not invokable: '{0}'",
                                        activityName);
            this.AddValidatingNodeError(bounds, message);
            return message;
        }

        public void AddActivityUnavailableWarning(ISourceBounds bounds, string activityName)
        {
            if (bounds == null)
            {
                throw new ArgumentNullException("bounds");
            }
            // An empty activity name also throws ArgumentNullException rather than
            // ArgumentException.
            if (string.IsNullOrEmpty(activityName))
            {
                throw new ArgumentNullException("activityName");
            }

            this.AddValidatingNodeWarning(bounds, string.Format(CultureInfo.InvariantCulture, "Activity '{0}' unavailable", activityName));
        }

        /// <summary>
        /// Public counterpart of AddValidatingNodeError, with the same checks in the same order;
        /// the only difference is that the entry is typed Warning. A change to the span rules has
        /// to be made in both methods to keep errors and warnings consistent.
        /// </summary>
        public void AddValidatingNodeWarning(ISourceBounds bounds, string message)
        {
            if (bounds == null)
            {
                throw new ArgumentNullException("bounds");
            }
            if (bounds.StartLine < 0 && bounds.StartLine != -1)
            {
                throw new ArgumentOutOfRangeException("StartLine");
            }
            if (bounds.StartColumn < 0)
            {
                throw new ArgumentOutOfRangeException("StartColumn");
            }
            if (bounds.EndLine < 0 && bounds.EndLine != -1)
            {
                throw new ArgumentOutOfRangeException("EndLine");
            }
            if (bounds.EndLine < bounds.StartLine)
            {
                throw new ArgumentException("endLine < startLine", "EndLine");
            }
            if (bounds.EndColumn < 0)
            {
                throw new ArgumentOutOfRangeException("EndColumn");
            }
            if (bounds.StartLine != -1 && bounds.StartLine == bounds.EndLine && bounds.EndColumn <= bounds.StartColumn)
            {
                throw new ArgumentException("endColumn before startColumn", "endColumn");
            }
            if (bounds.StartLine == bounds.EndLine && bounds.EndColumn <= bounds.StartColumn)
            {
                throw new ArgumentException("endColumn before startColumn", "EndColumn");
            }
            if (string.IsNullOrEmpty(message))
            {
                throw new ArgumentException("is null or empty", "message");
            }

            this.entries.Add(new IssueLoggerEntry
                             {
                                 EntryType = IssueType.Warning,
                                 SelectionStartScriptLine = bounds.StartLine,
                                 SelectionStartScriptColumn = bounds.StartColumn,
                                 SelectionEndScriptLine = bounds.EndLine,
                                 SelectionEndScriptColumn = bounds.EndColumn,
                                 ErrorText = message
                             });
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public void Clear()
        {
            // Empties the list without touching isDisposed. Counts drop to zero and
            // LastErrorReason falls back to its placeholder text.
            this.entries.Clear();
        }
    }
}
