/*
 * Holds the outcome of one sample run (final state, optional return value, error list, named
 * durations, status flags and log text) and converts it to and from XML through IXmlSerializable.
 * The log text comes from one of two exclusive sources: a single string, given to the string
 * constructors or restored by ReadXml, or a line list that the list constructor builds from
 * summary and log lines. WriteXml writes the attributes, then the Times and Errors elements, then
 * the log text, and ReadXml expects that same order. WriteAsXmlDocument and ReadFromXmlDocument
 * wrap this in a standalone document. ToExecutionLogString returns whichever log source is filled.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.Base.ParameterFramework;

namespace Telbezo.Palplus.SampleLibrary.DtoImplementation
{
    /// <summary>
    /// GenerateSchema, named here, supplies the schema type for this class, and the root name and
    /// namespace match the qualified name it returns.
    /// </summary>
    [XmlSchemaProvider("GenerateSchema")]
    [XmlRoot("ExecutionLogType", Namespace = "http://telbezo.ch/pal3/api/v1/")]
    public sealed class ExecutionLogData : IExecutionLogData
    {
        /// <summary>
        /// Create log with only the State and the execution log set.
        /// </summary>
        /// <param name="finalstate">The <see cref="ExecutionLogData.FinalState"/> property.</param>
        /// <param name="executionLog">The execution log.</param>
        /// <param name="returnValue">The return value</param>
        /// <param name="hasError">If true, property HasErrors will return true also</param>
        /// <returns>Returns a new instance of ExecutionLogData.</returns>
        public static ExecutionLogData CreateSimulationLog(SampleState finalstate, string executionLog, object returnValue, bool hasError)
        {
            // Goes through the simulation constructor, so the result has an empty error list, no
            // times and the other flags false; only hasError can make HasErrors true.
            return new ExecutionLogData(finalstate, executionLog, returnValue, hasError);
        }

        /// <summary>
        /// Errors passed in or restored by ReadXml; any entry makes HasErrors true.
        /// </summary>
        readonly List<ILocalizableError> errors = new List<ILocalizableError>();
        /// <summary>
        /// Log lines built by the list constructor, which leaves executionLog empty; WriteXml
        /// refuses to write if both hold text.
        /// </summary>
        readonly List<string> executionLogList = new List<string>();
        /// <summary>
        /// Named durations; the main constructor replaces this with the caller's dictionary, while
        /// ReadXml adds to it.
        /// </summary>
        readonly IDictionary<string, TimeSpan> times = new Dictionary<string, TimeSpan>();

        #region Construction

        [Obsolete("Simulation only")]
        ExecutionLogData(SampleState finalstate, string executionLog, object returnValue, bool hasError)
        {
            if (executionLog == null)
                throw new ArgumentNullException("executionLog");
            if (errors == null)
                throw new ArgumentNullException("errors");
            if (times == null)
                throw new ArgumentNullException("times");

            this.finalstate = finalstate;
            this.executionLog = executionLog;
            this.hasErrors = hasError;
            errors.AddRange(errors);
            this.returnValue = returnValue;
            this.times = times;
            this.fakeInjectionPerformed = fakeInjectionPerformed;
            this.sampleSkipped = sampleSkipped;
            this.sequenceAborted = sequenceAborted;
        }

        /// <summary>
        /// Main constructor: rejects a null log string, error sequence or time dictionary, copies
        /// the errors into the own list and keeps the given dictionary itself.
        /// </summary>
        internal ExecutionLogData(SampleState finalstate, string executionLog, object returnValue, bool hasError, IEnumerable<ILocalizableError> errors, IDictionary<string, TimeSpan> times, bool fakeInjectionPerformed, bool sampleSkipped, bool sequenceAborted)
        {
            if (executionLog == null)
                throw new ArgumentNullException("executionLog");
            if (errors == null)
                throw new ArgumentNullException("errors");
            if (times == null)
                throw new ArgumentNullException("times");

            this.finalstate = finalstate;
            this.executionLog = executionLog;
            this.hasErrors = hasError;
            this.errors.AddRange(errors);
            this.returnValue = returnValue;
            this.times = times;
            this.fakeInjectionPerformed = fakeInjectionPerformed;
            this.sampleSkipped = sampleSkipped;
            this.sequenceAborted = sequenceAborted;
        }

        /// <summary>
        /// Builds the log as a line list instead of one string, so executionLog stays empty. The
        /// order is summary lines, a blank separator if there were any, a truncation marker if
        /// capacityReached, then the log lines; e.g. summary ["S"], capacityReached true and log
        /// ["a","b"] give S, blank, marker, a, b.
        /// </summary>
        internal ExecutionLogData(SampleState finalstate, IEnumerable<string> logList, bool capacityReached, IEnumerable<string> summaryList, bool hasErrors, IEnumerable<ILocalizableError> errors, object returnValue, IDictionary<string, TimeSpan> times, bool fakeInjectionPerformed, bool sampleSkipped, bool sequenceAborted)
            : this(finalstate, string.Empty, returnValue, hasErrors, errors, times, fakeInjectionPerformed, sampleSkipped, sequenceAborted)
        {
            executionLogList.AddRange(summaryList);
            if (summaryList.Any())
            {
                executionLogList.Add(string.Empty);
            }
            if (capacityReached)
            {
                executionLogList.Add("... (deleted previous lines)");
            }
            executionLogList.AddRange(logList);
        }

        /// <summary>
        /// Leaves all state at its defaults; ReadFromXmlDocument uses it and then fills the fields
        /// through ReadXml.
        /// </summary>
        internal ExecutionLogData()
        {
        }

        #endregion

        #region Properties

        SampleState finalstate;
        public SampleState FinalState { get { return finalstate; } }

        string executionLog;
        public string ExecutionLog { get { return executionLog; } }

        /// <summary>
        /// Derived from returnValue, which ReadXml sets to null when the returnValue attribute is
        /// absent.
        /// </summary>
        public bool HasReturnValue { get { return returnValue != null; } }

        object returnValue;
        public object ReturnValue { get { return returnValue; } }

        bool hasErrors;
        public bool HasErrors
        {
            get
            {
                // An Aborted, Refused or Error final state counts as having errors even with an
                // empty list and a false flag; other states depend on the list or the flag.
                if (finalstate == SampleState.Aborted || finalstate == SampleState.Refused || finalstate == SampleState.Error)
                    return true;
                return (errors.Count > 0) || hasErrors;
            }
        }

        public IEnumerable<ILocalizableError> Errors { get { return errors; } }

        public IEnumerable<string> GetTimeNames()
        {
            return times.Keys;
        }

        /// <summary>
        /// An unknown name yields a zero duration instead of throwing.
        /// </summary>
        public TimeSpan GetTime(string name)
        {
            if (times.ContainsKey(name))
                return times[name];
            return new TimeSpan(0, 0, 0);
        }

        bool fakeInjectionPerformed;
        public bool FakeInjectionPerformed { get { return fakeInjectionPerformed; } }
        /// <summary>
        /// Fixed values: no incubation temperature is reported, and minimum, maximum and average
        /// are all zero.
        /// </summary>
        public bool HasIncubationTemperature { get { return false; } }
        public int IncubationTemperatureMinimum { get { return 0; } }
        public int IncubationTemperatureMaximum { get { return 0; } }
        public int IncubationTemperatureAverage { get { return 0; } }

        bool sampleSkipped;
        public bool SkippedSample { get { return sampleSkipped; } }

        bool sequenceAborted;
        public bool SequenceAborted { get { return sequenceAborted; } }

        #endregion

        #region IXmlSerializable Members

        /// <summary>
        /// This method is referenced by the attribute XmlSchemaProvider.
        /// This method does nothing else than add the XML schema for the API (see PalPlusSchemas) 
        /// because the type XmlQualifiedName must be in that schema.
        /// </summary>
        public static XmlQualifiedName GenerateSchema(XmlSchemaSet schemaSet)
        {
            schemaSet.Add(Base.XmlSerialization.PalPlusApiSchema);
            // The name and namespace must match a type in the added API schema, and they mirror
            // the XmlRoot attribute above.
            return new XmlQualifiedName("ExecutionLogType", "http://telbezo.ch/pal3/api/v1/");
        }

        public XmlSchema GetSchema()
        {
            // Null because the schema comes from GenerateSchema via XmlSchemaProvider.
            return null;
        }

        /// <summary>
        /// Expects the reader on the element that WriteXml wrote, and reads in this order:
        /// attributes, then Times, then Errors, then the log text, ending after the element's
        /// closing tag. finalstate, fakeInjectionPerformed and hasErrors are required. returnValue
        /// is optional, but when present it needs returnValueType. skippedSample and
        /// sequenceAborted are optional and keep their current value when absent.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            if (!reader.MoveToAttribute("finalstate"))
                throw new XmlException("missing finalstate attribute");
            string finalState = reader.ReadContentAsString();
            try
            {
                // Enum.Parse is case-sensitive and also accepts numeric strings; its
                // ArgumentException is rewrapped with the offending text.
                finalstate = (SampleState)Enum.Parse(typeof(SampleState), finalState);
            }
            catch (ArgumentException ex)
            {
                throw new XmlException(string.Format(CultureInfo.InvariantCulture, "Cannot convert '{0}' to enum SampleState", finalState), ex);
            }

            if (reader.MoveToAttribute("returnValue"))
            {
                string retval = reader.ReadContentAsString();
                if (!reader.MoveToAttribute("returnValueType"))
                    throw new XmlException("missing returnValueType attribute");

                string retType = reader.ReadContentAsString();
                try
                {
                    // ScriptFactory turns the text written by ConvertToScriptText back into an
                    // object of the named type; the two exceptions caught below are rewrapped as
                    // XmlException.
                    returnValue = ScriptFactory.ConvertToObject(retval, retType);
                }
                catch (InvalidOperationException ex)
                {
                    throw new XmlException(string.Format(CultureInfo.InvariantCulture, "Unknown returnValueType '{0}'", retType), ex);
                }
                catch (FormatException ex)
                {
                    throw new XmlException(string.Format(CultureInfo.InvariantCulture, "Cannot convert number '{0}' to given type '{1}'", retval, retType), ex);
                }
            }
            else
            {
                returnValue = null;
            }

            if (!reader.MoveToAttribute("fakeInjectionPerformed"))
                throw new XmlException("missing fakeInjectionPerformed attribute");

            string fakeInjection = reader.ReadContentAsString();
            try
            {
                // Boolean.Parse accepts True and False in any case, while ReadContentAsBoolean
                // below takes the XML forms true, false, 1 and 0; the writer's true and false suit
                // both.
                fakeInjectionPerformed = Boolean.Parse(fakeInjection);
            }
            catch (FormatException ex)
            {
                throw new XmlException(string.Format(CultureInfo.InvariantCulture, "Cannot convert '{0}' to Boolean", fakeInjection), ex);
            }

            if (reader.MoveToAttribute("skippedSample"))
            {
                try
                {
                    sampleSkipped = reader.ReadContentAsBoolean();
                }
                catch (FormatException)
                {
                    throw new XmlException("Cannot convert 'skippedSample' attribute value to Boolean.");
                }
            }

            if (reader.MoveToAttribute("sequenceAborted"))
            {
                try
                {
                    sequenceAborted = reader.ReadContentAsBoolean();
                }
                catch (FormatException)
                {
                    throw new XmlException("Cannot convert 'sequenceAborted' attribute value to Boolean.");
                }
            }

            if (!reader.MoveToAttribute("hasErrors"))
                throw new XmlException("missing hasErrors attribute");

            hasErrors = reader.ReadContentAsBoolean();

            // Leaves the attributes for the element itself, which ReadToDescendant needs as its
            // starting point.
            reader.MoveToElement();
            // An empty Times element adds nothing; WriteXml always writes a Times element, even
            // with no entries.
            if (reader.ReadToDescendant("Times") && !reader.IsEmptyElement)
            {
                if (reader.ReadToDescendant("Time"))
                {
                    // Each pass reads one Time element. After the last one, ReadToNextSibling
                    // leaves the reader on the closing Times tag, which ends the loop.
                    while (reader.NodeType != XmlNodeType.EndElement)
                    {
                        if (!reader.MoveToAttribute("name"))
                            throw new XmlException("missing name attribute");

                        string name = reader.ReadContentAsString();

                        if (!reader.MoveToAttribute("value"))
                            throw new XmlException("missing value attribute");

                        // The text is what TimeSpan.ToString wrote, e.g. 90 seconds as 00:01:30; a
                        // repeated name makes the dictionary Add throw.
                        TimeSpan value = TimeSpan.Parse(reader.ReadContentAsString());
                        times.Add(new KeyValuePair<string, TimeSpan>(name, value));

                        reader.ReadToNextSibling("Time");
                    }
                }
            }

            // Errors follows Times as a sibling; as with Times, an empty element adds nothing.
            if (reader.ReadToNextSibling("Errors") && !reader.IsEmptyElement)
            {
                reader.ReadToDescendant("Error");
                // The do-while reads at least one Error, so a non-empty Errors element must
                // contain Error children.
                do
                {
                    reader.MoveToRequiredAttribute("code");
                    int code = reader.ReadContentAsInt();

                    reader.MoveToRequiredAttribute("key");
                    string key = reader.ReadContentAsString();

                    reader.MoveToRequiredAttribute("message");
                    string message = reader.ReadContentAsString();
                    reader.MoveToElement();

                    IList<object> errorArgs = new List<object>();

                    if (reader.ReadToDescendant("Arguments") && !reader.IsEmptyElement)
                    {
                        // A subtree reader keeps ParameterValueXmlSerializer inside the Arguments
                        // element. The loop relies on each ReadXml call consuming one argument and
                        // advancing, until the closing Arguments tag is reached.
                        XmlReader readSubTree = reader.ReadSubtree();
                        readSubTree.ReadToDescendant("Arguments");
                        readSubTree.Read();

                        while (readSubTree.NodeType != XmlNodeType.EndElement)
                        {
                            object argument = ParameterValueXmlSerializer.ReadXml(readSubTree);
                            errorArgs.Add(argument);
                        }
                    }
                    // Moves past the current node before the search for the next Error sibling.
                    reader.Skip();
                    errors.Add(new LocalizableError(code, key, errorArgs, message));
                } while (reader.ReadToNextSibling("Error"));
            }

            // Steps past Errors to the text node that holds the log. Trim removes the leading line
            // break that WriteXml puts before the lines, so a log written from a line list comes
            // back as one string in executionLog.
            reader.Read();
            reader.MoveToContent();
            executionLog = reader.ReadContentAsString().Trim();
            // Consumes the closing tag, so the caller's reader ends up after the element.
            reader.ReadEndElement();
        }

        /// <summary>
        /// Writes attributes first, since an XmlWriter accepts attributes only before child
        /// content. Then it writes the Times and Errors elements, which are always present even
        /// when empty, and finally the log text. The caller writes the enclosing element, as
        /// WriteAsXmlDocument does.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            writer.WriteAttributeString("finalstate", FinalState.ToString());
            if (returnValue != null)
            {
                // The type is stored by full name, e.g. System.Int32, for
                // ScriptFactory.ConvertToObject in ReadXml; no attributes are written for a null
                // value, and ReadXml reads that back as null.
                writer.WriteAttributeString("returnValue", ScriptFactory.ConvertToScriptText(returnValue));
                writer.WriteAttributeString("returnValueType", returnValue.GetType().ToString());
            }

            // WriteValue(bool) produces true or false, which the matching reads in ReadXml accept.
            writer.WriteStartAttribute("fakeInjectionPerformed");
            writer.WriteValue(fakeInjectionPerformed);
            writer.WriteEndAttribute();

            writer.WriteStartAttribute("hasErrors");
            writer.WriteValue(hasErrors);
            writer.WriteEndAttribute();

            writer.WriteStartAttribute("skippedSample");
            writer.WriteValue(sampleSkipped);
            writer.WriteEndAttribute();

            writer.WriteStartAttribute("sequenceAborted");
            writer.WriteValue(sequenceAborted);
            writer.WriteEndAttribute();

            writer.WriteStartElement("Times");
            foreach (KeyValuePair<string, TimeSpan> pair in times)
            {
                writer.WriteStartElement("Time");

                writer.WriteAttributeString("name", pair.Key);
                writer.WriteAttributeString("value", pair.Value.ToString());

                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteStartElement("Errors");
            foreach (ILocalizableError error in errors)
            {
                writer.WriteStartElement("Error");

                writer.WriteStartAttribute("code");
                writer.WriteValue(error.Code);
                writer.WriteEndAttribute();

                writer.WriteStartAttribute("key");
                writer.WriteValue(error.LocalizationKey);
                writer.WriteEndAttribute();

                writer.WriteStartAttribute("message");
                writer.WriteValue(error.Message);
                writer.WriteEndAttribute();

                writer.WriteStartElement("Arguments");
                foreach (object argument in error.LocalizationArguments)
                {
                    // A null argument is written as an empty string so that GetType has an object
                    // to work on.
                    object argumentValue = argument ?? string.Empty;
                    ParameterValueXmlSerializer.WriteXml(writer, argumentValue.GetType(), argumentValue);
                }
                writer.WriteEndElement();

                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            // Only one log source may carry text; the list constructor leaves executionLog empty
            // and the string constructors leave the list empty.
            if (executionLogList.Count > 0 && executionLog.Length > 0)
                throw new InvalidOperationException("executionLogList and executionLog are both not empty");

            // The text begins with a CR LF, and each list line is followed by one; e.g. lines A
            // and B give CR LF, A, CR LF, B, CR LF, then the string log.
            writer.WriteValue("\r\n");

            foreach (string summaryLine in executionLogList)
            {
                writer.WriteValue(summaryLine);
                writer.WriteValue("\r\n");
            }

            writer.WriteValue(executionLog);
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Nothing to release: the instance holds only managed lists and values.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion

        #region File Reading/Writing

        /// <summary>
        /// Wraps the WriteXml output in an ExecutionLogData root element preceded by an XML
        /// declaration, the layout ReadFromXmlDocument expects.
        /// </summary>
        public void WriteAsXmlDocument(XmlTextWriter writer)
        {
            writer.WriteStartDocument();
            writer.WriteStartElement("ExecutionLogData");
            WriteXml(writer);
            writer.WriteEndElement();
            writer.WriteEndDocument();
        }

        public static IExecutionLogData ReadFromXmlDocument(XmlReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            ExecutionLogData logdata = new ExecutionLogData();
            // The two Read calls step over the XML declaration onto the root element, so the input
            // must start the way WriteAsXmlDocument writes it.
            reader.Read();
            reader.Read();
            logdata.ReadXml(reader);
            return logdata;
        }

        #endregion

        /// <summary>
        /// Returns the single string if it is set. Otherwise it joins the list lines with line
        /// breaks and trims, which drops the final line break and any blank lines at either end;
        /// e.g. ["","A","B"] gives A and B on two lines.
        /// </summary>
        public string ToExecutionLogString()
        {
            if (string.IsNullOrEmpty(ExecutionLog))
            {
                StringBuilder sb = new StringBuilder();
                foreach (string line in executionLogList)
                {
                    sb.AppendLine(line);
                }                
                return sb.ToString().Trim();
            }
            return ExecutionLog;
        }
    }
}
