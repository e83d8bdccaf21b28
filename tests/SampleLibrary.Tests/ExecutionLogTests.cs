/*
 * Tests the bounded in-memory sample execution logger and the XML execution log data that it
 * writes when closed. Each test logs into its own temporary directory, which Dispose deletes. The
 * Lines helper strips each line's time stamp, so assertions compare only the level word, the
 * indentation and the message. The tests read delta logs, close a log to a file and read it back,
 * round-trip simulation logs singly and in a list, drop lines from a full buffer, and check the
 * indentation of Status lines.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Telbezo.Palplus.Resources;
using Telbezo.Palplus.SampleLibrary.DtoImplementation;
using Xunit;

namespace Telbezo.Palplus.SampleLibrary.Tests
{
    public class ExecutionLogTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own GUID-named folder
        /// and Dispose removes it afterwards.
        /// </summary>
        private readonly string directory = Path.Combine(Path.GetTempPath(), "ExecutionLogTests" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // The folder exists only if a log was closed to a file.
            if (Directory.Exists(directory))
            {
                Directory.Delete(directory, true);
            }
        }

        private SampleExecutionMemoryLogger Logger(int capacity)
        {
            // Only the capacity varies between tests; the two ids give the file name CDS1_S1.log
            // that is checked after CloseLog.
            return new SampleExecutionMemoryLogger(capacity, "CDS1", "S1", "Method", directory, 5, false, false);
        }

        /// <summary>The lines of a log text without the time stamp before the prefix.</summary>
        private static string[] Lines(string text)
        {
            // Each line keeps what follows its first ") "; a line without one gets IndexOf -1 and
            // loses only its first character.
            return text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.Substring(l.IndexOf(") ", StringComparison.Ordinal) + 2)).ToArray();
        }

        [Fact]
        public void LinesDeltaLogAndTheClosedFileWithStateReturnValueTimesAndErrors()
        {
            var logger = Logger(100);
            logger.Info("start");
            // GetDeltaLog returns only the lines not yet returned by an earlier call.
            Assert.Equal(new[] { "Info    start" }, Lines(logger.GetDeltaLog()));
            // One level adds two spaces after the level word: "Info    start" becomes "Info
            // injected".
            logger.IncreaseIndentationLevel();
            // Summary shows as an Info line in the delta log and again as a "Summary" line at the
            // head of the closed log.
            logger.Summary("injected");
            // With this logger's settings, Debug lines reach neither the delta log nor the file.
            logger.Debug("hidden");
            logger.Error(42, MessagesKeys.Scheduler_FakeInjection_WaitForChromatograph, new object[] { "GC1" });
            // Two times under one name are kept as Load1 and Load2, in call order.
            logger.Time("Load", TimeSpan.FromSeconds(90));
            logger.Time("Load", TimeSpan.FromSeconds(30));
            logger.ReturnValue(3.5);
            logger.FinalState(SampleState.Error);
            Assert.Equal(new[] { "Info      injected", "ERROR     42 Waiting for the chromatograph 'GC1' to be ready." }, Lines(logger.GetDeltaLog()));

            // After CloseLog, GetDeltaLog returns an error text instead of lines.
            FileInfo file = logger.CloseLog();
            Assert.Equal("ERROR: Log already closed", logger.GetDeltaLog());
            ExecutionLogData log;
            using (var reader = XmlReader.Create(file.FullName))
            {
                log = (ExecutionLogData)ExecutionLogData.ReadFromXmlDocument(reader);
            }
            Assert.Equal(Path.Combine(directory, "CDS1_S1.log"), file.FullName);
            // The return value comes back as a boxed double 3.5, and HasErrors is set by the Error
            // call.
            Assert.Equal((SampleState.Error, (object)3.5, true), (log.FinalState, log.ReturnValue, log.HasErrors));
            Assert.Equal((TimeSpan.FromSeconds(90), TimeSpan.FromSeconds(30)), (log.GetTime("Load1"), log.GetTime("Load2")));
            ILocalizableError error = Assert.Single(log.Errors);
            Assert.Equal((42, MessagesKeys.Scheduler_FakeInjection_WaitForChromatograph, "GC1"), (error.Code, error.LocalizationKey, (string)error.LocalizationArguments.Single()));
            // The closed log puts summary lines first and then the whole log, including "Info
            // start", which the first delta read had already returned.
            Assert.Equal(new[] { "Summary   injected", "Info    start", "Info      injected", "ERROR     42 Waiting for the chromatograph 'GC1' to be ready." }, Lines(log.ExecutionLog));
        }

        [Fact]
        public void SimulationLogIsWrittenAndReadBackWithItsStateTextAndReturnValue()
        {
            var text = new StringBuilder();
            using (var writer = new XmlTextWriter(new StringWriter(text)))
            {
                ExecutionLogData.CreateSimulationLog(SampleState.Done, "simulated", 2, false).WriteAsXmlDocument(writer);
            }
            var log = (ExecutionLogData)ExecutionLogData.ReadFromXmlDocument(XmlReader.Create(new StringReader(text.ToString())));

            // A simulation log carries only state, text and return value, with no errors and no
            // named times.
            Assert.Equal((SampleState.Done, "simulated", (object)2, false, false), (log.FinalState, log.ExecutionLog, log.ReturnValue, log.HasErrors, log.FakeInjectionPerformed));
            Assert.Empty(log.Errors);
            Assert.Empty(log.GetTimeNames());

            // As items of a list, each log leaves the reader past its own end tag.
            var serializer = new XmlSerializer(typeof(ExecutionLogData[]));
            var items = new StringWriter();
            serializer.Serialize(items, new[] { log, ExecutionLogData.CreateSimulationLog(SampleState.Error, "second", 3, true) });
            // If a log left the reader inside its own element, the second entry would not come
            // back with the text "second".
            var logs = (ExecutionLogData[])serializer.Deserialize(new StringReader(items.ToString()));
            Assert.Equal(new[] { "simulated", "second" }, logs.Select(l => l.ExecutionLog));
        }

        [Fact]
        public void DeltaLogGoesOnOnceTheFullBufferDropsLines()
        {
            // A capacity of 2 keeps at most two lines that have not yet been read.
            var logger = Logger(2);
            logger.Info("a");
            logger.Info("b");
            Assert.Equal(new[] { "Info    a", "Info    b" }, Lines(logger.GetDeltaLog()));
            // Once the buffer is full but already read, a new line is still delivered on its own.
            logger.Info("c");
            Assert.Equal(new[] { "Info    c" }, Lines(logger.GetDeltaLog()));
            // With capacity 2, d is dropped when f arrives unread, and only the two newest lines
            // come back.
            logger.Info("d");
            logger.Info("e");
            logger.Info("f");
            Assert.Equal(new[] { "Info    e", "Info    f" }, Lines(logger.GetDeltaLog()));
            // After lines have been dropped, delta reading carries on normally.
            logger.Info("g");
            Assert.Equal(new[] { "Info    g" }, Lines(logger.GetDeltaLog()));
        }

        /// <summary>
        /// Status is written one level lower, but never below level 0: "Status" plus 2 spaces sits
        /// at the Info column of level 0, and at level 2 "Status" plus 4 spaces sits at the level-1
        /// column.
        /// </summary>
        [Theory]
        [InlineData(0, "Status  s")]
        [InlineData(2, "Status    s")]
        public void StatusPrintsOneLevelLessAndKeepsTheLevel(int level, string status)
        {
            var logger = Logger(100);
            for (int i = 0; i < level; i++)
            {
                logger.IncreaseIndentationLevel();
            }
            logger.Info("a");
            logger.Status("s");
            logger.Info("b");
            string[] lines = Lines(logger.GetDeltaLog());

            Assert.Equal(status, lines[1]);
            // The Info line after Status matches the one before it, so Status does not change the
            // current level.
            Assert.Equal(lines[0].Replace('a', 'b'), lines[2]);
        }
    }
}
