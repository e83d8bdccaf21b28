namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using Telbezo.Palplus.Base;
    using Telbezo.Palplus.Base.Common;
    using Telbezo.Palplus.Base.Exceptions;
    using Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree;
    using Telbezo.Palplus.SampleLibrary.Api;
    using Telbezo.Palplus.SampleLibrary.Visitors;

    /// <summary>
    /// Represents a script that is executable by a sequence. See <see cref="ISampleScript"/> .
    /// </summary>
    public sealed class SampleScript : ISampleScript, IDisposable
    {
        /// <summary>
        /// Flag if this instance is already disposed.
        /// </summary>
        private bool isDisposed;

        #region Constructors

        /// <summary>
        /// Initializes a new instance <see cref="SampleScript" /> class.
        /// </summary>
        public SampleScript()
        {
            // The plain text starts out empty rather than null.
            this.PlainTextScript = string.Empty;
        }

        #endregion Constructors

        #region ISampleScript Members

        #region Properties

        /// <summary>
        /// Gets or sets the source site information.
        /// </summary>
        /// <value>The source site information.</value>
        public IScriptSource Source { get; set; }

        /// <summary>
        /// Gets or sets the plain text representation of the currently executed script.
        /// </summary>
        /// <value>The text.</value>
        public string PlainTextScript { get; set; }

        /// <summary>
        /// Gets the method name of the running script. Example: "AAA_2umVial";
        /// </summary>
        /// <value>The name of the method.</value>
        public string MethodName { get; internal set; }

        /// <summary>
        /// Gets the method hash of the running script. Example: "kjElfeoEHkjlfas";
        /// </summary>
        /// <value>The hash of the method.</value>
        public string MethodHash { get; internal set; }

        /// <summary>
        /// Gets the parameters of the current execution method.
        /// </summary>
        /// <value>The method parameters.</value>
        public IEnumerable<IScriptParameter> MethodParameters { get; internal set; }

        /// <summary>
        /// Gets the parameters of the current executed SampleList. See <see cref="ISampleList"/>
        /// </summary>
        /// <value>The SampleList parameters.</value>
        public IEnumerable<IScriptParameter> SampleListParameters { get; internal set; }

        /// <summary>
        /// Gets the parsed script: AST, symbolTable
        /// </summary>
        /// <value>The parsed script.</value>
        public ParseData ParsedScript { get; internal set; }

        /// <summary>
        /// Gets or sets the invalid reason.
        /// </summary>
        /// <value>The invalid reason.</value>
        public string InvalidReason { get; set; }

        public ScriptReturnValueType ReturnValueType { get; internal set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Initializes this script instance with all required data: ParsedScript
        /// </summary>
        /// <param name="context">The context.</param>
        /// <returns><c>true</c> if the script could be initialized; <c>false </c> otherwise.</returns>
        public bool Parse(IContext context)
        {
            // Only an ISampleContext is accepted. Any other IContext throws instead of returning
            // false.
            ISampleContext sampleContext = context as ISampleContext;

            if (sampleContext == null)
            {
                throw new ArgumentException("Invalid type argument.", nameof(context));
            }

            return this.ParseInternal(sampleContext);
        }

        /// <summary>
        /// Parses the internal.
        /// </summary>
        /// <param name="sampleContext">The sample context.</param>
        /// <returns><c>true</c> if the script could be initialized; <c>false </c> otherwise.</returns>
        private bool ParseInternal(ISampleContext sampleContext)
        {
            Stopwatch sw = Stopwatch.StartNew();
            ParseData data;

            // The error count is taken before parsing, so a failure reason is reported only when
            // this parse added an error.
            int errorCount = sampleContext.Environment.ErrorLogger.ErrorCount;

            if (PalScriptMethods.ParseScript(this, sampleContext, out data))
            {
                // ParsedScript is replaced and flagged only on success. A failed parse leaves the
                // previous value in place.
                this.ParsedScript?.Dispose();
                this.ParsedScript = data;
                this.ParsedScript.IsParsed = true;

                sw.Stop();
                sampleContext.ExecutionLogger.Info($"Sample parsed successfully in {sw.ElapsedMilliseconds}ms");

                PerformanceLogger.LogTimeSpan("Sample.Parse", "Sample.Id=" + sampleContext.Sample.SampleId, sw.Elapsed);

                return true;
            }

            sw.Reset();

            string reason = sampleContext.ErrorLogger.ErrorCount > errorCount ? sampleContext.ErrorLogger.LastErrorReason : "Reason unknown";
            sampleContext.ExecutionLogger.Info(string.Format(CultureInfo.InvariantCulture, "Sample {0} parsing failed: {1}.", sampleContext.Sample.SampleId, reason));

            // A parse failure is reported to the sample status as a validation-time error and
            // returned as false rather than thrown.
            sampleContext.Sample.Status.ValidationTimeError();
            return false;
        }

        /// <summary>
        /// Validates this instance.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <returns><c>true</c> if this instance is valid; <c>false</c> otherwise.</returns>
        public bool Validate(IContext context)
        {
            ISampleContext sampleContext = context as ISampleContext;

            if (sampleContext == null)
            {
                throw new ArgumentException("Invalid type argument.", nameof(context));
            }

            return this.ValidateInternal(sampleContext);
        }

        /// <summary>
        /// Validates the internal.
        /// </summary>
        /// <param name="sampleContext">The sample context.</param>
        /// <returns><c>true</c> if the script was fully valid; <c>false</c> otherwise.</returns>
        private bool ValidateInternal(ISampleContext sampleContext)
        {
            Stopwatch sw = Stopwatch.StartNew();

            bool success = PalScriptMethods.ValidateScript(this, sampleContext);

            sw.Stop();

            if (success)
            {
                sampleContext.ExecutionLogger.Info($"Sample {sampleContext.Sample.SampleId} validated successfully in {sw.ElapsedMilliseconds} ms");
                PerformanceLogger.LogTimeSpan("Sample.ValidateTimingInfo", "Sample.Id=" + sampleContext.Sample.SampleId, sw.Elapsed);

                // A Deleted sample keeps its state. It is moved neither to Validated nor to the
                // error state, and its failure is not logged.
                if (sampleContext.Sample.State != SampleState.Deleted)
                {
                    sampleContext.Sample.Status.Validated();
                }
            }
            else
            {
                if (sampleContext.Sample.State != SampleState.Deleted)
                {
                    sampleContext.ExecutionLogger.Info($"Sample {sampleContext.Sample.SampleId} validation failed: {sampleContext.ErrorLogger.LastErrorReason}");
                    sampleContext.Sample.Status.ValidationTimeError();
                }
            }

            return success;
        }

        /// <summary>
        /// Calculates the timing information for the specified sample context.
        /// </summary>
        /// <param name="sampleContext">The sample context.</param>
        /// <param name="timingInformation">The timing information.</param>
        /// <returns><c>true</c> if the timing information was calculated; <c>false</c> otherwise.</returns>
        public bool CalculateTimingInformation(ISampleContext sampleContext, out ISampleTimingInformationEx timingInformation)
        {
            // Every path that returns false leaves the out value null.
            timingInformation = null;

            // Parsing and validation run only for a script that is not yet parsed. An already
            // parsed script goes straight to the timing calculation without being validated again.
            if (!this.IsParsed)
            {
                int errorCount = sampleContext.ErrorLogger.ErrorCount;
                if (!this.Parse(sampleContext))
                {
                    // If the parse failed without recording anything, a generic parser error is
                    // added so that every failure leaves at least one error.
                    if (sampleContext.ErrorLogger.ErrorCount == errorCount)
                    {
                        sampleContext.ErrorLogger.AddParserError(ParserErrorCode.InternalParserError);
                    }

                    return false;
                }

                errorCount = sampleContext.ErrorLogger.ErrorCount;
                if (!this.Validate(sampleContext))
                {
                    // The same rule applies to validation: a silent failure gets a generic
                    // internal error.
                    if (sampleContext.ErrorLogger.ErrorCount == errorCount)
                    {
                        sampleContext.ErrorLogger.AddInternalError("Script validation error for unknown reasons!");
                    }

                    return false;
                }
            }

            var visitor = new TimingInformation.TimingCalculationVisitor();

            // Only a PalException becomes a recorded error and a false result. Any other exception
            // propagates to the caller.
            try
            {
                sampleContext.ExecutionLogger.DisableLogEntries();
                visitor.Prepare(sampleContext);
                this.ParsedScript.SyntaxTree.Root.Visit(visitor, null);
                visitor.Complete();
                sampleContext.ExecutionLogger.EnableLogEntries();
            }
            catch (PalException palException)
            {
                sampleContext.ExecutionLogger.EnableLogEntries();
                sampleContext.ErrorLogger.AddErrorFromException(palException, "calculating timing-information");
                return false;
            }

            // The result is read from the visitor only after Complete has run.
            timingInformation = visitor.TimingInformation;

            return true;
        }

        public bool HasOverlappingWaits { get; set; }

        #endregion Methods

        #endregion

        /// <summary>
        /// Determines whether [is cached] [the specified sample context].
        /// </summary>
        /// <param name="sampleContext">The sample context.</param>
        /// <returns><c>True</c> if this script has been cached; <c>false</c> otherwise.</returns>
        public bool IsCached(ISampleContext sampleContext)
        {
            // The lookup is by MethodHash in the context's cache, so ScriptCache must be set.
            return sampleContext.ScriptCache.Contains(this.MethodHash);
        }

        /// <summary>
        /// Determines whether this instance is parsed.
        /// </summary>
        /// <value><c>true</c> if this instance is parsed; otherwise, <c>false</c>.</value>
        public bool IsParsed
        {
            // Being parsed requires ParsedScript, its SyntaxTree and the tree's Root all to be
            // non-null. The IsParsed flag on ParseData is not consulted.
            get { return this.ParsedScript != null && this.ParsedScript.SyntaxTree != null && this.ParsedScript.SyntaxTree.Root != null; }
        }


        /// <summary>
        /// Prints a parsed script in its syntax tree presentation.
        /// </summary>
        /// <returns>The syntax tree presentation.</returns>
        /// <exception cref="System.InvalidOperationException">Thrown if the script has not been parsed.</exception>
        public string Print()
        {
            if (!this.IsParsed)
            {
                throw new InvalidOperationException("Cannot print unparsed scripts. Call Parse() first.");
            }

            // The tree is printed with the invariant culture, so the output does not depend on the
            // thread culture.
            StringWriter sw = new StringWriter(CultureInfo.InvariantCulture);
            PrinterVisitor printerVisitor = new PrinterVisitor(sw);

            this.ParsedScript.SyntaxTree.Root.Visit(printerVisitor, null);

            return sw.ToString();
        }

        #region IDisposable Support

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Releases all resource used by this instance.
        /// </summary>
        /// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        void Dispose(bool disposing)
        {
            // Repeated calls do nothing after the first one.
            if (this.isDisposed)
            {
                return;
            }

            if (disposing)
            {
                if (this.ParsedScript != null)
                {
                    this.ParsedScript.Dispose();
                }

                // Parameter collections are cleared only when they are lists. Clear empties the
                // list object itself, so every other reference to the same list sees it empty too.
                if (this.MethodParameters is IList<IScriptParameter>)
                {
                    ((IList<IScriptParameter>)this.MethodParameters).Clear();
                }

                if (this.SampleListParameters is IList<IScriptParameter>)
                {
                    ((IList<IScriptParameter>)this.SampleListParameters).Clear();
                }

                this.PlainTextScript = null;
            }

            this.isDisposed = true;
        }

        #endregion IDisposable Support
    }
}
