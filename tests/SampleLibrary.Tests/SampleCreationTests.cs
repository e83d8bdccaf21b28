/*
 * Loads the Method.xml test data with ScriptDefinitionImporter.Load and checks three things: the
 * job builder it yields, its refusal of altered documents, and the sample created from that
 * builder. MethodXml rereads the file on every access. Each refusal case edits the text by plain
 * string replacement before loading it.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using Telbezo.Palplus.Base.Units;
using Telbezo.Palplus.SampleLibrary.Implementation;
using Xunit;

namespace Telbezo.Palplus.SampleLibrary.Tests
{
    public class SampleCreationTests
    {
        internal static string MethodXml
        {
            // Resolved against AppContext.BaseDirectory, so the file must sit in a Data folder of
            // the test output.
            get { return File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "Method.xml")); }
        }

        [Fact]
        public void LoadGivesTheDefinitionsParametersFlagsAndTexts()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
            Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo("de-CH");
            ScriptDefinitionImportResult result;
            try
            {
                result = ScriptDefinitionImporter.Load(MethodXml, true);
            }
            finally
            {
                // Restored in finally, so even if Load throws, later tests on this thread keep the
                // original culture.
                Thread.CurrentThread.CurrentUICulture = culture;
            }

            var builder = result.JobBuilder;
            Assert.Equal("InjectSample", builder.MethodDefinition.MethodName);
            // Both flags are expected together, as one combined value.
            Assert.Equal(JobProcessingInstruction.HasToWaitForChromatographBeforeStart | JobProcessingInstruction.Overlappable,
                builder.ScriptDefinition.ProcessingInstruction);
            Assert.Equal(new[] { "Count", "Volume", "WaitTime", "Rinse", "Solvent", "Injector" },
                builder.MethodDefinition.ParameterDescriptions.Select(d => d.Name));
            // Count's default value from the document is 2.
            Assert.Equal(2, builder.MethodDefinition.GetParameter("Count").Value);
            Assert.Equal(new[] { "Vial", "Speed", "SampleName" }, builder.SampleDefinition.ParameterDescriptions.Select(d => d.Name));
            Assert.Equal("Injektion {0} von {1}", result.Resources["Injecting"]);
            Assert.StartsWith("program InjectSample", ((PlainTextScriptSource)builder.ScriptDefinition.ScriptSource).Script);
        }

        /// <summary>
        /// Each row replaces one fragment of the document: it drops the name attribute, lowers the
        /// version, or renames the parameter element. Load reports each case as an
        /// InvalidOperationException that wraps an XmlException and carries the given message.
        /// </summary>
        [Theory]
        [InlineData("name=\"InjectSample\"", "", "Attribute 'name' is missing")]
        [InlineData("version=\"1.0.0\"", "version=\"0.9\"", "Unsupported method definition.")]
        [InlineData("<IntParameterDescription name=\"Count\"", "<LongParameterDescription name=\"Count\"", "Unsupported parameter type: LongParameterDescription")]
        public void LoadRefusesABadDocument(string text, string replacement, string message)
        {
            var exception = Assert.Throws<InvalidOperationException>(() => ScriptDefinitionImporter.Load(MethodXml.Replace(text, replacement), true));
            Assert.IsType<XmlException>(exception.InnerException);
            Assert.Equal(message, exception.Message);
        }

        [Fact]
        public void CreateGivesASampleWithTheHashOfItsMethodParametersAndScript()
        {
            var builder = (SampleDescription)ScriptDefinitionImporter.Load(MethodXml, true).JobBuilder;

            var sample = (Sample)builder.Create("S1", "First");

            Assert.Equal(SampleState.Created, sample.State);
            var script = (SampleScript)sample.Script;
            // Quantities come back in SI units (m3 and s); Injector has no value.
            Assert.Equal(new object[] { 2, new Quantity(1e-9, "m3"), new Quantity(2, "s"), true, "Methanol", null },
                script.MethodParameters.Select(p => p.Value));
            // The hash is recomputed from the method parameters and the UTF-8 bytes of the script
            // text, and it must equal the hash stored on the script.
            Assert.Equal(HashValueCalculation.ComputeHash(script.MethodParameters,
                    Encoding.UTF8.GetBytes(((PlainTextScriptSource)builder.ScriptDefinition.ScriptSource).Script)),
                script.MethodHash);
            Assert.True(sample.Context.HasToWaitForChromatographBeforeStart);
            Assert.False(sample.Context.HasToWaitForCdsBeforeStart);
        }
    }
}
