/*
 * Declares how a sample run's execution log is fed: plain lines at debug, info, status, warn and
 * error level, an error with its code, localization key and arguments, and reports of return
 * value, fake injection, final state, skipping and sequence abort. Indentation and entry toggles
 * shape later lines, and CloseLog returns a FileInfo.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Telbezo.Palplus.SampleLibrary
{
    /// <summary>
    /// The execution log of one sample run, as SampleExecutionLoggerBase writes it.
    /// </summary>
    public interface ILogger : IDisposable
    {
        void Debug(string logline);
        void Info(string logline);
        void Status(string statusLine);
        void Warn(string logline);
        void Error(string logline);
        void Error(string logline, Exception exceptionToLog);
        void Error(int code, string localizationKey, IEnumerable<object> localizationArguments);
        void ReturnValue(object returnValue);
        void ReportFakeInjection();
        void FinalState(SampleState finalState);
        void ReportSampleSkipped(bool sampleSkipped);
        void ReportSequenceAborted(bool sequenceAborted);
        void IncreaseIndentationLevel();
        void DecreaseIndentationLevel();
        void DisableLogEntries();
        void EnableLogEntries();
        FileInfo CloseLog();
    }
}
