/*
 * Keeps a sample's execution log in memory and writes it as an XML file when the log is closed.
 * Log lines go into a bounded list that drops its oldest line past capacity and counts the drops,
 * so delta reads can keep using positions counted from the first line ever logged. Summaries,
 * errors, timings, the return value, the final state and the fake-injection flag are collected
 * alongside. DoCloseLog packs them, together with the base-class flags, into ExecutionLogData,
 * writes it and clears the collections. List and dictionary access goes through one lock object,
 * while the scalar report fields are set without it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

using Telbezo.Palplus.SampleLibrary.DtoImplementation;

using Telbezo.Palplus.Resources;

namespace Telbezo.Palplus.SampleLibrary
{
    public class SampleExecutionMemoryLogger : SampleExecutionLoggerBase 
    {
        private readonly IList<String> logList = new List<String>();
        private readonly IList<String> summaryList = new List<String>();
        private readonly IList<ILocalizableError> errorList = new List<ILocalizableError>(); 
        private readonly Dictionary<String, TimeSpan> times = new Dictionary<String, TimeSpan>();

        private readonly object syncObject = new Object();
    
        private Object returnValue;
     
        private SampleState finalState;

        private bool fakeInjectionPerformed;

        private readonly int capacity;

        /// <summary>
        /// Number of lines removed from the front of logList. Element i of logList is overall line
        /// droppedLines + i.
        /// </summary>
        private int droppedLines;

        private bool disposed;

        /// <summary>
        /// capacity is the maximum number of log lines kept, and must be at least 1.
        /// </summary>
        public SampleExecutionMemoryLogger(int capacity, String clientId, String sampleId, String methodName, String directoryName, int logsToKeep, bool verbose, bool debugEnabled):
            base (clientId, sampleId, methodName, directoryName, logsToKeep, verbose, debugEnabled)
        {
            if (capacity < 1)
            {
                throw new ArgumentOutOfRangeException("capacity", "must be larger 0");
            }
            this.capacity = capacity;
        }

        /// <summary>
        /// Clears the collections once. No file is written here.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposed) {
                return;
            }
            if (disposing)
            {
                ClearAll();
                
            }
            disposed = true;
        }

        protected override void DoLogInternal(String logline)
        {
            lock (syncObject)
            {
                logList.Add(logline);
                // With capacity 3, the fourth line removes the first one and droppedLines becomes
                // 1.
                if (logList.Count > capacity)
                {
                    logList.RemoveAt(0);
                    droppedLines++;
                }
            }
        }

        protected override void DoSummaryInternal(String summaryline)
        {
            lock (syncObject)
            {
                summaryList.Add(summaryline);
            }
        }

        protected override FileInfo DoCloseLog(String executionLogFileName) {

            lock (syncObject)
            {
                // Runs before writing, so the file for a refused sample reports runtime internal
                // errors as validation errors.
                SetCorrectInternalErrors(finalState, errorList);

                // The third argument is true whenever the list is full, both after drops and when
                // it holds exactly capacity lines without any drop.
                var executionLogData = new ExecutionLogData(finalState, logList, capacity <= logList.Count, summaryList, hasErrors, errorList, returnValue, times, fakeInjectionPerformed, sampleSkipped, sequenceAborted);

                using (var xmlTextWriter = new XmlTextWriter(executionLogFileName, Encoding.UTF8))
                {
                    executionLogData.WriteAsXmlDocument(xmlTextWriter);
                    xmlTextWriter.Close();
                }

                // The collections are cleared after writing, so ToString returns empty text
                // afterwards. droppedLines is not reset.
                ClearAll();
            }

            return new FileInfo(executionLogFileName);

        }

        private void ClearAll()
        {
            logList.Clear();
            summaryList.Clear();
            times.Clear();
            errorList.Clear();
        }

        /// <summary>
        /// Applies only to Refused samples. Matching errors have their key replaced in place,
        /// inside errorList.
        /// </summary>
        private static void SetCorrectInternalErrors(SampleState sampleState, IEnumerable<ILocalizableError> errors)
        {
            if (sampleState != SampleState.Refused)
            {
                return;
            }

            IEnumerable<ILocalizableError> runtimeErrors = errors.Where(e => (e.LocalizationKey == MessagesKeys.Scheduler_InternalErrorDuringRuntime));

            foreach (ILocalizableError error in runtimeErrors)
            {
                error.ReplaceLocalizationKey(MessagesKeys.Scheduler_InternalErrorWhileValidation);
            }

        }

        protected override String DoReadLogContentFrom(int startLine, out int numberOfReadLines)
        {
            var stringBuilder = new StringBuilder();
            numberOfReadLines = 0;

            lock (syncObject)
            {
                // startLine counts all lines logged; lines dropped unread count as read.
                numberOfReadLines = Math.Max(droppedLines - startLine, 0);
                for (int i = Math.Max(startLine - droppedLines, 0); i < logList.Count; i++)
                {
                    numberOfReadLines++;
                    stringBuilder.AppendLine(logList[i]);
                }
            }

            return stringBuilder.ToString();

        }

        /// <summary>
        /// The message lines are joined with newlines. Code, key and arguments are kept when given;
        /// otherwise a plain-text error is created. The error is built outside the lock.
        /// </summary>
        protected override void DoReportErrorToUser(LocalizableError localizableError, IEnumerable<String> completeMessage)
        {
            var errorAsString = new StringBuilder();
            foreach (String message in completeMessage)
            {
                errorAsString.AppendLine(message);
            }

            LocalizableError error = (localizableError != null) ? new LocalizableError(localizableError.Code, localizableError.LocalizationKey, localizableError.LocalizationArguments, errorAsString.ToString()) : new LocalizableError(errorAsString.ToString());
            lock (syncObject)
            {
                errorList.Add(error);
            }
        }

        /// <summary>
        /// Repeated names are numbered. The first "load" is stored as "load". The second moves it
        /// to "load1" and is stored as "load2", and a third becomes "load3".
        /// </summary>
        protected override void DoReportTime(string name, TimeSpan time)
        {
            lock (syncObject)
            {
                if (times.Keys.Contains(name))
                {
                    times.Add(name + "1", times[name]);
                    times.Remove(name);
                }

                if (times.Keys.Contains(name + "1"))
                {
                    var nameCounter = 1;
                    string numberedName;
                    do
                    {
                        numberedName = String.Format(CultureInfo.InvariantCulture, "{0}{1}", name, nameCounter);
                        nameCounter++;
                    } while (times.Keys.Contains(numberedName));

                    name = numberedName;
                }

                times.Add(name, time);
            }
        }

        protected override void DoReportReturnValue(Object returnValue)
        {
            this.returnValue = returnValue;
        }

        protected override void DoReportFakeInjection()
        {
            fakeInjectionPerformed = true;
        }

        protected override void DoReportFinalState(SampleState finalState)
        {
            this.finalState = finalState;
        }

        /// <summary>
        /// Writes the summaries, then a blank line, then the log lines. The blank line appears only
        /// when there is at least one summary.
        /// </summary>
        public override String ToString()
        {
            var stringBuilder = new StringBuilder();

            lock (syncObject) {
                if (summaryList.Count > 0)
                {
                    foreach (String summary in summaryList)
                    {
                        stringBuilder.AppendLine(summary);
                    }
                    stringBuilder.AppendLine(String.Empty);
                }

                foreach (String log in logList)
                {
                    stringBuilder.AppendLine(log);
                }
            }

            return stringBuilder.ToString();
        }

    }
}
