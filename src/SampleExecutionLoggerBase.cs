/*
 * Collects the execution log of one sample run, filters and formats its entries, and hands them to
 * abstract hooks that a subclass implements for storage, reading back, closing and reporting. The
 * public entry points check their arguments, return early while entries are disabled, and pass
 * through LogInternal. LogInternal copies each line to a shared NLog logger and then builds a
 * timestamped, indented line for DoLogInternal. Errors also collect PalException messages from the
 * inner-exception chain, go to DoReportErrorToUser and set hasErrors. CloseLog prunes old files in
 * the log directory and has the subclass write the file named from client and sample id, after
 * which no further lines reach DoLogInternal. GetDeltaLog keeps a running line position so that
 * repeated calls return only new content.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

using Telbezo.Palplus.SampleLibrary.DtoImplementation;

using Telbezo.Palplus.Base;
using Telbezo.Palplus.Base.Exceptions;
using Telbezo.Palplus.Resources;

using NLog;


namespace Telbezo.Palplus.SampleLibrary
{
    public abstract class SampleExecutionLoggerBase : ILogger, IDisposable
    {
        /// <summary>
        /// Shared by all instances. It receives every line passed to LogInternal, including Debug
        /// lines that the execution log filters out.
        /// </summary>
        private static readonly Logger logger = LogManager.GetLogger(typeof(SampleExecutionLoggerBase).FullName);

        /// <summary>
        /// Position, counted in logged lines, up to which GetDeltaLog has already returned content.
        /// It is passed as the start line to DoReadLogContentFrom.
        /// </summary>
        private int logFileReadUntilLine;      
        /// <summary>
        /// Result of DoCloseLog, returned again by any later CloseLog call.
        /// </summary>
        private FileInfo logFile;

        /// <summary>
        /// Once set, LogInternal, SummaryInternal, the indentation methods and GetDeltaLog stop
        /// doing their work.
        /// </summary>
        private bool logClosed; 
        /// <summary>
        /// Number of two-space indent steps that BuildLogLine puts before the text.
        /// DecreaseIndentationLevel never lets it go below zero.
        /// </summary>
        private int indentionLevel;

        private readonly string directoryName;
        private readonly int logsToKeep;

        /// <summary>
        /// Summary, Info, Status, Warn, the Error path, ReturnValue, ReportFakeInjection,
        /// FinalState and Time all return early while this is set. Debug lines are not filtered by
        /// it.
        /// </summary>
        private bool logEntriesDisabled;
        /// <summary>
        /// When set, an error that has an exception writes that exception's own message as one more
        /// ERROR line.
        /// </summary>
        private readonly bool verbose;

        /// <summary>
        /// Set on the first FinalState call that gets past the disabled check, so that a second
        /// call throws.
        /// </summary>
        private bool finalStateReported;

        /// <summary>
        /// Protected state that subclasses read when they write the log. hasErrors is set by any
        /// error reported while entries are enabled.
        /// </summary>
        protected bool hasErrors;
        protected bool debugEnabled;
        protected bool sampleSkipped;
        protected bool sequenceAborted;

        protected internal string ClientId { get; private set; }

        protected internal String SampleId { get; private set; }

        protected internal String MethodName { get; private set; }

        /// <summary>
        /// clientId and sampleId must be non-empty, methodName may be empty but not null, and
        /// logsToKeep must be at least 1. The directory is created here so that later pruning and
        /// writing have a target.
        /// </summary>
        protected SampleExecutionLoggerBase(String clientId, String sampleId, String methodName, String directoryName, int logsToKeep, bool verbose, bool debugEnabled)
        {
            if (String.IsNullOrEmpty(clientId)) {
                throw new ArgumentNullException("clientId");
            }
            if (String.IsNullOrEmpty(sampleId)) {
                throw new ArgumentNullException("sampleId");
            }
            if (methodName == null) {
                throw new ArgumentNullException("methodName");
            }
            if (String.IsNullOrEmpty(directoryName)) {
                throw new ArgumentException("is null or empty", "directoryName");
            }
            if (logsToKeep < 1)
            {
                throw new ArgumentOutOfRangeException("logsToKeep");
            }

            if (!Directory.Exists(directoryName))
            {
                Directory.CreateDirectory(directoryName);
            }

            ClientId = clientId;
            SampleId = sampleId;
            MethodName = methodName;
            this.directoryName = directoryName;
            this.logsToKeep = logsToKeep;
            this.verbose = verbose;
            this.debugEnabled = debugEnabled;
        }

        /// <summary>
        /// For client "c1" and sample "s7" the name is "c1_s7.log", joined to path with
        /// Path.Combine.
        /// </summary>
        public static String ExecutionLogFilePathName(String path, String clientId, String sampleId)
        {
            String logFileName = String.Concat(clientId, "_", sampleId, ".log");
            return Path.Combine(path, logFileName);
        }

        public void DisableLogEntries()
        {
            logEntriesDisabled = true;
        }

        public void EnableLogEntries()
        {
            logEntriesDisabled = false;
        }

        /// <summary>
        /// The summary goes both to the summary channel and, as an Info line, to the main log, so
        /// it appears in both.
        /// </summary>
        public void Summary(String summaryline)
        {
            if (summaryline == null) {
                throw new ArgumentNullException("summaryline");
            }
            if (logEntriesDisabled)
            {
                return;
            }

            SummaryInternal(summaryline);
            LogInternal("Info", summaryline);
        }

        /// <summary>
        /// Debug has no disabled check. Its lines always reach NLog, but LogInternal passes them on
        /// to DoLogInternal only when debugEnabled is true.
        /// </summary>
        public void Debug(String logline)
        {
            if (logline == null) {
                throw new ArgumentNullException("logline");
            }

            LogInternal("Debug", logline);
        }


        public void Info(String logline)
        {
            if (logline == null) {
                throw new ArgumentNullException("logline");
            }
            if (logEntriesDisabled)
            {
                return;
            }

            LogInternal("Info", logline);
        }

        public void Status(String statusLine)
        {
            if (statusLine == null) {
                throw new ArgumentNullException("statusLine");
            }
            if (logEntriesDisabled)
            {
                return;
            }

            // Status lines are written one indent level to the left of the current entries, and
            // the saved level is restored afterwards. At level 0 the line stays at 0.
            int previousLevel = indentionLevel;
            DecreaseIndentationLevel();

            LogInternal("Status", statusLine);

            indentionLevel = previousLevel;

        }

        public void Warn(String logline)
        {
            if (logline == null) {
                throw new ArgumentNullException("logline");
            }
            if (logEntriesDisabled)
            {
                return;
            }

            LogInternal("WARNING", logline);
        }

        public void Error(String logline)
        {
            if (logline == null) {
                throw new ArgumentNullException("logline");
            }

            ErrorInternal(logline, null, null);
        }

        public void Error(String logline, Exception exceptionToLog)
        {
            if (logline == null)
            {
                throw new ArgumentNullException("logline");
            }
            if (exceptionToLog == null)
            {
                throw new ArgumentNullException("exceptionToLog");
            }

            ErrorInternal(logline, exceptionToLog, null);
        }

        /// <summary>
        /// The message is the code, a space and the localized text. If FormatMessage returns null,
        /// the raw key is used instead. The LocalizableError keeps the code, key and arguments for
        /// DoReportErrorToUser.
        /// </summary>
        public void Error(int code, String localizationKey, IEnumerable<object> localizationArguments)
        {
            if (localizationKey == null)
            {
                throw new ArgumentNullException("localizationKey");
            }
            if (localizationArguments == null)
            {
                throw new ArgumentNullException("localizationArguments");
            }

            String message = String.Concat(code, " ", ModelTranslations.FormatMessage(localizationKey, localizationArguments, CultureInfo.InvariantCulture) ?? localizationKey);
            var localizedError = new LocalizableError(code, localizationKey, localizationArguments, message);
            ErrorInternal(message, null, localizedError);
        }

        /// <summary>
        /// The steps run in this order: execution log lines, the NLog entry with sample context,
        /// the report to the user, and then the hasErrors flag. While entries are disabled none of
        /// these happen, so hasErrors stays unchanged.
        /// </summary>
        private void ErrorInternal(String logline, Exception exceptionToLog, LocalizableError localizableError)
        {
            if (logEntriesDisabled)
            {
                return;
            }

            IEnumerable<String> message = BuildCompleteErrorMessage(logline, exceptionToLog); 
            LogErrorToExecutionLog(message, exceptionToLog);

            var logMessage = String.Format(CultureInfo.InvariantCulture, "Executing Sample '{0}' with Method '{1}' from CDS {2}: {3}", SampleId, MethodName, ClientId, logline);
            if (exceptionToLog != null) {
                logger.ErrorException(logMessage, exceptionToLog);
            }
            else {
                logger.Error(logMessage);
            }

            DoReportErrorToUser(localizableError, message);

            hasErrors = true;
        }

        /// <summary>
        /// The first element is always logline. The loop walks the exception and its inner
        /// exceptions, and only PalException types add an indented line. A runtime error also gets
        /// its formatted code in front. For example, an IOException wrapping a PalException yields
        /// two lines.
        /// </summary>
        private IEnumerable<String> BuildCompleteErrorMessage(String logline, Exception exceptionToLog)
        {
            IList<String> errors = new List<String>();
            errors.Add(logline);
            if (exceptionToLog != null)
            {
                for (Exception e = exceptionToLog; e != null; e = e.InnerException)
                {
                    if (e is PalException)
                    {
                        String errorCodeAndMessageString = e.Message;
                        if (e is PalActivityRuntimeError)
                        {
                            var error = (PalActivityRuntimeError) e;
                            errorCodeAndMessageString = error.FormattedErrorCode + " " + e.Message;
                        }
                        errors.Add("   - " + errorCodeAndMessageString);
                    }
                }
            }
            return errors;
        }

        private void LogErrorToExecutionLog(IEnumerable<String> message, Exception exceptionToLog)
        {
            foreach (String msg in message)
            {
                LogInternal("ERROR", msg);
            }
            // This line is added even when the same message was already listed from the exception
            // chain.
            if (verbose && (exceptionToLog != null))
            {
                LogInternal("ERROR", exceptionToLog.Message);
            }
        }

        public void ReturnValue(Object returnValue)
        {
            if (logEntriesDisabled)
            {
                return;
            }

            DoReportReturnValue(returnValue);
        }

        public void ReportFakeInjection()
        {
            if (logEntriesDisabled)
            {
                return;
            }

            DoReportFakeInjection();
        }

        /// <summary>
        /// The disabled check runs before the duplicate guard, so a call made while entries are
        /// disabled does not count as reported.
        /// </summary>
        public void FinalState(SampleState finalState)
        {
            if (logEntriesDisabled)
            {
                return;
            }

            if (finalStateReported)
            {
                throw new InvalidOperationException("FinalState() cannot be called twice");
            }
            finalStateReported = true;

            DoReportFinalState(finalState);
        }

        /// <summary>
        /// This flag and sequenceAborted are stored whether or not entries are disabled, and the
        /// subclass reads them when it closes the log.
        /// </summary>
        public void ReportSampleSkipped(bool sampleSkipped)
        {
            this.sampleSkipped = sampleSkipped;
        }

        public void ReportSequenceAborted(bool sequenceAborted)
        {
            this.sequenceAborted = sequenceAborted;
        }

        /// <summary>
        /// An empty name also throws ArgumentNullException.
        /// </summary>
        public void Time(String name, TimeSpan time)
        {
            if (String.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }
            if (logEntriesDisabled)
            {
                return;
            }

            DoReportTime(name, time);
        }

        /// <summary>
        /// After the log is closed, this returns a fixed error text instead of log content.
        /// </summary>
        public String GetDeltaLog()
        {
            if (logClosed)
            {
                return "ERROR: Log already closed";
            }

            int additionalRead;
            // Each call returns only the lines added since the previous call, counted by the
            // number of lines logged so far.
            String returnString = DoReadLogContentFrom(logFileReadUntilLine, out additionalRead);

            // The position advances by whatever count the subclass reports, including lines that
            // it dropped unread.
            logFileReadUntilLine = logFileReadUntilLine + additionalRead;

            return returnString;
        }

        public void IncreaseIndentationLevel()
        {
            if (logClosed)
            {
                return;
            }
            indentionLevel++;
        }

        public void DecreaseIndentationLevel()
        {
            if (logClosed)
            {
                return;
            }

            indentionLevel--;

            if (indentionLevel < 0)
            {
                indentionLevel = 0;
            }
        }

        public void ResetIndentationLevel()
        {
            if (logClosed)
            {
                return;
            }

            indentionLevel = 0;
        }

        /// <summary>
        /// Repeat calls return the cached file. Pruning runs before DoCloseLog, so the new file is
        /// not counted. logClosed is set only after DoCloseLog returns, so if DoCloseLog throws the
        /// log stays open.
        /// </summary>
        public FileInfo CloseLog()
        {
            if (logClosed)
            {
                return logFile;
            }

            DeleteObsoleteExecutionLogFiles(directoryName, logsToKeep);
            logFile = DoCloseLog(ExecutionLogFilePathName(directoryName, ClientId, SampleId));
            logClosed = true;
            return logFile;
        }

        public bool IsClosed()
        {
            return logClosed;
        }

        public bool DebugEnabled
        {
            get { return debugEnabled; }
        }
  
        private String SampleContext
        {
            get { return "Sample " + SampleId; }
        }

        /// <summary>
        /// NLog receives the line before the Debug filter and before the disabled flag is checked,
        /// so it also sees Debug lines that the file does not get.
        /// </summary>
        private void LogInternal(String prefix, String logline)
        {
            if (prefix == null) {
                throw new ArgumentNullException("prefix");
            }
            if (logline == null) {
                throw new ArgumentNullException("logline");
            }
            if (logClosed)
            {
                return;
            }

            logger.Info(SampleContext +"  " + prefix + "  " + logline);
      
            if ((prefix == "Debug") && (debugEnabled == false))
            {
                return;
            }

            DoLogInternal(BuildLogLine(prefix, logline));

        }


        private void SummaryInternal(String summaryline)
        {
            if (logClosed)
            {
                return;
            }

            DoSummaryInternal(BuildLogLine("Summary", summaryline));
        }

        /// <summary>
        /// The line is made of an invariant-culture timestamp, the tick count in parentheses, the
        /// prefix padded to 7 characters, two spaces per indent level, and then the text. For
        /// example, "Info" at level 2 gives " Info    " followed by four spaces and the text.
        /// </summary>
        private String BuildLogLine(String prefix, String logline)
        {
            if (prefix == null) {
                throw new ArgumentNullException("prefix");
            }
            if (logline == null) {
                throw new ArgumentNullException("logline");
            }

            var stringBuilder = new StringBuilder();

            DateTime dateTime = System.DateTime.Now;
            stringBuilder.Append(dateTime.ToString(CultureInfo.InvariantCulture)).Append(" (").Append(Convert.ToString(Environment.TickCount, CultureInfo.InvariantCulture)).Append(")");
            stringBuilder.Append(String.Format(CultureInfo.InvariantCulture, " {0,-7} ", prefix));
            stringBuilder.Append(new String(' ', indentionLevel * 2));
            stringBuilder.Append(logline);

            return stringBuilder.ToString();
        }


        /// <summary>
        /// The count includes every file in the directory, not only execution logs.
        /// </summary>
        private static void DeleteObsoleteExecutionLogFiles(String directoryName, int logsToKeep)
        {
            var directoryInfo = new DirectoryInfo(directoryName);

            // Oldest files by creation time are deleted until the count falls below logsToKeep,
            // leaving room for the new log. With logsToKeep 3, five files lose their three oldest,
            // and exactly three files lose only the oldest. A file whose delete throws IOException
            // still counts as removed.
            if (directoryInfo.GetFiles().GetLength(0) >= logsToKeep)
            {
                IOrderedEnumerable<FileInfo> filesOldestFirst = directoryInfo.GetFiles().OrderBy(p => p.CreationTime);

                int remainingFileCount = filesOldestFirst.Count();
                foreach (FileInfo file in filesOldestFirst)
                {
                    try
                    {
                        file.Delete();
                    }
                    catch (IOException)
                    {
                        //Ignore
                    }
                    // The count drops even when the delete failed, so a locked file still ends the
                    // loop as if it had been removed.
                    remainingFileCount--;
                    if (remainingFileCount < logsToKeep)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Standard dispose pattern: subclasses release their state in Dispose(bool), and the
        /// finalizer call is suppressed.
        /// </summary>
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected abstract void Dispose(bool disposing);

        protected abstract void DoLogInternal(string logline);

        protected abstract void DoSummaryInternal(string summaryLine);

        protected abstract FileInfo DoCloseLog(String executionLogFileName);

        /// <summary>
        /// Implementations must set numberOfReadLines to the number of lines consumed from
        /// startLine onwards, because GetDeltaLog adds it to its position.
        /// </summary>
        protected abstract String DoReadLogContentFrom(int startLine, out int numberOfReadLines);

        /// <summary>
        /// completeMessage holds the lines from BuildCompleteErrorMessage. localizableError is null
        /// unless the coded Error overload was used.
        /// </summary>
        protected abstract void DoReportErrorToUser(LocalizableError localizableError, IEnumerable<String> completeMessage);

        protected abstract void DoReportTime(string name, TimeSpan time);

        protected abstract void DoReportReturnValue(Object returnValue);

        protected abstract void DoReportFakeInjection();

        protected abstract void DoReportFinalState(SampleState finalState);

    }

}
