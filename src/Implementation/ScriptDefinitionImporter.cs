/*
 * Parses an XML cycle definition string into a SampleDescription builder, a resource dictionary
 * and the loaded XDocument, and returns the three together as a ScriptDefinitionImportResult. Load
 * wraps the text in a reader and hands it to Read, which finds the single Cycle element in the
 * integration namespace and checks its version. Read then copies the name, script version, return
 * value, sample and method parameters, metadata flags, description, script source and resources
 * onto the builder. ToParameterDescription turns each typed parameter element into a description
 * through a generic factory, and LoadResources picks the best matching culture's ResourceSet. XML,
 * format and IO failures leave Load as InvalidOperationException.
 */
using Telbezo.Palplus.Base;
using Telbezo.Palplus.Base.ParameterFramework;
using Telbezo.Palplus.Base.Units;
using NLog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    /// <summary>
    /// Class to import a sample or module definition.
    /// </summary>
    internal class ScriptDefinitionImporter
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(ScriptDefinitionImporter).FullName);
        /// <summary>
        /// Minimum accepted definition version; lower versions are rejected in Read and any higher
        /// version is accepted.
        /// </summary>
        private static readonly Version schemaVersion = new Version(1, 0, 0);
        /// <summary>
        /// Every element lookup is qualified with this namespace, while attributes are always read
        /// unqualified.
        /// </summary>
        private const string Ns = @"http://telbezo.ch/pal3/integration/v1/";

        /// <summary>
        /// Loads the ScriptDefinition into the specified result from the definition document.
        /// </summary>
        /// <param name="definitionDocument">The definition document.</param>
        /// <param name="includeResources">Unused; resources are always included.</param>
        /// <returns>The import result.</returns>
        public static ScriptDefinitionImportResult Load(string definitionDocument, bool includeResources)
        {
            try
            {
                using (TextReader textReader = new StringReader(definitionDocument))
                {
                    var builder = new SampleDescription();
                    var resources = new Dictionary<string, string>();
                    // Read fills the builder and the resource dictionary in place and returns the
                    // parsed document, so all three are complete before the result object is
                    // built.
                    var xmlDocument = Read(builder, resources, textReader);

                    return new ScriptDefinitionImportResult { JobBuilder = builder, Resources = resources, Document = xmlDocument };
                }
            }
            catch (Exception ex)
            {
                // XmlException from parsing or from Read's own checks, FormatException from bad
                // numbers or base64, and reader errors are rewrapped with their message and inner
                // exception kept.
                if (ex is XmlException || ex is FormatException || ex is IOException)
                    throw new InvalidOperationException(ex.Message, ex);

                // Anything else escapes unchanged with its stack trace: for example an
                // ArgumentNullException from a missing required attribute cast, or an
                // InvalidOperationException from SingleOrDefault when an element appears twice.
                throw;
            }
        }

        /// <summary>
        /// Reads the ScriptDefinition from the passed text reader.
        /// </summary>
        /// <param name="builder">The builder.</param>
        /// <param name="resources">The resources.</param>
        /// <param name="textReader">The text reader.</param>
        /// <returns>XDocument.</returns>
        private static XDocument Read(ISampleBuilder builder, IDictionary<string, string> resources, TextReader textReader)
        {
            XDocument document = XDocument.Load(textReader);


            // Descendants searches the whole document, so the Cycle element need not be the root.
            var definitions = from cycle in document.Descendants(XName.Get("Cycle", Ns))
                              select cycle;

            // Throws InvalidOperationException, which Load does not rewrap, when more than one
            // Cycle exists; none at all gives the XmlException below.
            var definition = definitions.SingleOrDefault();
            if (definition == null)
                throw new XmlException("Invalid method definition.");

            // Version comparison counts an omitted build number as lower than zero, so "1.0" is
            // rejected while "1.0.0" and "1.2" pass; a missing attribute throws
            // ArgumentNullException from the Version constructor.
            if (new Version((string)definition.Attribute("version")) < schemaVersion)
                throw new XmlException("Unsupported method definition.");

            // The method name and the sample display name are the same value
            if (definition.Attribute("name") != null)
            {
                builder.MethodDefinition.MethodName = (string)definition.Attribute("name");
                builder.ScriptDefinition.DisplayName = (string)definition.Attribute("name");
            }
            else
                throw new XmlException("Attribute 'name' is missing");

            // When the attribute is absent the builder's existing script version is left
            // untouched.
            if (definition.Attribute("scriptVersion") != null)
                builder.ScriptDefinition.ScriptVersion = (string)definition.Attribute("scriptVersion");

            // Takes the first child element found under ReturnValue; any further children are
            // ignored.
            var returnValueElement = definition.Elements(XName.Get("ReturnValue", Ns)).Elements().FirstOrDefault();
            if (returnValueElement != null)
                builder.ScriptDefinition.ReturnValue = ToParameterDescription(returnValueElement);

            // Descendants lets SampleParameters sit at any depth below Cycle, and every child
            // element becomes one description.
            var sampleParameters = from parameterElement in definition.Descendants(XName.Get("SampleParameters", Ns)).Elements()
                                   select ToParameterDescription(parameterElement);

            var methodParameters = from parameterElement in definition.Descendants(XName.Get("MethodParameters", Ns)).Elements()
                                   select ToParameterDescription(parameterElement);

            // The queries are deferred, so materializing them here converts each element once and
            // shares the same description objects between the union and the propagation loops.
            var sampleParametersArray = sampleParameters.ToArray();
            var methodParametersArray = methodParameters.ToArray();

            // Union yields method parameters first, then sample parameters, dropping any that
            // compare equal under the descriptions' own equality.
            builder.ScriptDefinition.ParameterDescriptions = methodParametersArray.Union(sampleParametersArray);

            // Method parameters go only to the method definition and sample parameters only to the
            // sample definition, even though both appear in the combined list.
            foreach (var parameterDescription in methodParametersArray)
                builder.MethodDefinition.PropagateParameterDefinition(parameterDescription);

            foreach (var parameterDescription in sampleParametersArray)
            {
                builder.SampleDefinition.PropagateParameterDefinition(parameterDescription);
            }

            // process metadata
            // WaitForChromatographBeforeStart
            // WaitForCdsBeforeStart
            // Overlappable
            foreach (var metadataElement in definition.Descendants(XName.Get("Metadata", Ns)).Elements())
            {
                // A missing name attribute or an unknown name falls through to the default branch
                // and is ignored.
                switch ((string)metadataElement.Attribute(XName.Get("name")))
                {
                    case "WaitForChromatographBeforeStart":
                        // The value attribute is required here and parsed as an XML boolean; flags
                        // are only OR-ed in, so "false" leaves whatever the builder already had.
                        if ((bool)metadataElement.Attribute(XName.Get("value"))) builder.ScriptDefinition.ProcessingInstruction |= JobProcessingInstruction.HasToWaitForChromatographBeforeStart;
                        break;
                    case "WaitForCdsBeforeStart":
                        if ((bool)metadataElement.Attribute(XName.Get("value"))) builder.ScriptDefinition.ProcessingInstruction |= JobProcessingInstruction.HasToWaitForCdsBeforeStart;
                        break;
                    case "Overlappable":
                        if ((bool)metadataElement.Attribute(XName.Get("value"))) builder.ScriptDefinition.ProcessingInstruction |= JobProcessingInstruction.Overlappable;
                        break;
                    default:
                        break;
                }
            }

            // A missing Description yields null through the string cast; two of them throw from
            // SingleOrDefault.
            var descriptionElement = definition.Elements(XName.Get("Description", Ns)).SingleOrDefault();
            builder.ScriptDefinition.Description = (string)descriptionElement;

            // The entry point is read from the Cycle element, not from the Script element, and may
            // be null.
            var scriptElement = definition.Elements(XName.Get("Script", Ns)).SingleOrDefault();
            if (scriptElement != null)
                builder.ScriptDefinition.ScriptSource = new PlainTextScriptSource((string)scriptElement, (string)definition.Attribute("entryPoint"));

            // Assigned after the plain script, so when both elements exist the encrypted source
            // wins.
            var encryptedScriptElement = definition.Elements(XName.Get("EncryptedScript", Ns)).SingleOrDefault();
            // Each base64 field is decoded here, so malformed text fails as FormatException, and
            // each numeric attribute is required.
            if (encryptedScriptElement != null)
                builder.ScriptDefinition.ScriptSource = new EncryptedScriptSource((uint)encryptedScriptElement.Attribute("keyId"),
                    (int)encryptedScriptElement.Attribute("encryptionKeyType"), (uint)encryptedScriptElement.Attribute("encryptionKeyVersion"), (uint)encryptedScriptElement.Attribute("signatureKeyVersion"),
                    Convert.FromBase64String((string)encryptedScriptElement), Convert.FromBase64String((string)encryptedScriptElement.Attribute("dataSignature")),
                    Convert.FromBase64String((string)encryptedScriptElement.Attribute("encryptedHash")), Convert.FromBase64String((string)encryptedScriptElement.Attribute("encryptedHashSignature")),
                    Convert.FromBase64String((string)encryptedScriptElement.Attribute("encryptedSessionKey")), Convert.FromBase64String((string)encryptedScriptElement.Attribute("sessionKeySignature")),
                    (string)definition.Attribute("entryPoint"));

            // Only the first Resources child of Cycle is read.
            var resourcesRoot = definition.Element(XName.Get("Resources", Ns));
            if (resources != null && resourcesRoot != null)
            {
                LoadResources(resources, resourcesRoot);
            }

            return document;
        }

        /// <summary>
        /// Loads the resources into the specified resource dictionary.
        /// </summary>
        /// <param name="resources">The resource dictionary.</param>
        /// <param name="resourcesRoot">The resources root elements.</param>
        private static void LoadResources(IDictionary<string, string> resources, XElement resourcesRoot)
        {
            Func<string, XElement> tryGetResources = (name) =>
            {
                // Matches the culture attribute by exact, case-sensitive string equality and takes
                // the first ResourceSet that matches.
                return resourcesRoot.Elements(XName.Get("ResourceSet", Ns)).FirstOrDefault(element => (string)element.Attribute("culture") == name);
            };

            var currentCulture = CultureInfo.CurrentUICulture;
            // Tries the full UI culture such as "de-CH" first, then its parent "de", then the
            // invariant culture; only one set is used, with no merging across levels.
            var resourceSetElement =
                (tryGetResources(CultureInfo.CurrentUICulture.Name)) ??
                (tryGetResources(currentCulture.Parent.Name)) ??
                (tryGetResources(CultureInfo.InvariantCulture.Name));

            if (resourceSetElement != null)
            {
                foreach (var textElement in resourceSetElement.Elements(XName.Get("Text", Ns)))
                {
                    string key = (string)textElement.Attribute("key");
                    string value = (string)textElement;
                    // Text entries lacking a key or content are skipped; a repeated key makes
                    // Dictionary.Add throw ArgumentException, which Load passes through unwrapped.
                    if (key != null && value != null)
                        resources.Add(key, value);
                }
            }
        }

        /// <summary>
        /// Converts the specified element.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>System.Object.</returns>
        /// <exception cref="System.Xml.XmlException">thrown if Unsupported parameter type</exception>
        private static IScriptParameterDescription ToParameterDescription(XElement element)
        {
            // Applies the attributes shared by every parameter type; an absent optional attribute
            // leaves the factory's own default in place.
            Action<IScriptParameterFactory> fillFactory = (parameterFactory) =>
                {
                    parameterFactory.Name = (string)element.Attribute("name");

                    var hasBoundsAttribute = element.Attribute("hasBounds");
                    if (hasBoundsAttribute != null)
                        parameterFactory.HasBounds = (bool)hasBoundsAttribute;

                    var hasDefaultAttribute = element.Attribute("hasDefault");
                    if (hasDefaultAttribute != null)
                        parameterFactory.HasDefault = (bool)hasDefaultAttribute;

                    var unitFamilyAttribute = element.Attribute("unitFamily");
                    if (unitFamilyAttribute != null)
                        parameterFactory.UnitFamily = (string)unitFamilyAttribute;

                    var typeName = element.Attribute("typeName");
                    if (typeName != null)
                        parameterFactory.BaseType = (string)typeName;

                    var mandatory = element.Attribute("mandatory");
                    // Mandatory is only ever added, so "false" and a missing attribute have the
                    // same effect.
                    if (mandatory != null && (bool)mandatory)
                        parameterFactory.Attributes |= ParameterAttributes.Mandatory;

                    string unitName = (string)element.Attribute("displayUnit");
                    // A missing or empty displayUnit gives no unit; otherwise the name is resolved
                    // through UnitPool.
                    parameterFactory.Unit = !string.IsNullOrEmpty(unitName) ? UnitPool.GetUnit(unitName) : null;
                };

            // Dispatch uses only the local name, so the element's namespace is not checked.
            var elementName = element.Name.LocalName;
            if (elementName == "IntParameterDescription")
            {
                // For numeric types defaultValue, minValue and maxValue are all required: a
                // missing one throws ArgumentNullException and non-numeric text throws
                // FormatException.
                var factory = new ScriptParameterFactory<int>
                {
                    DefaultValue = (int)element.Attribute("defaultValue"),
                    MinValue = (int)element.Attribute("minValue"),
                    MaxValue = (int)element.Attribute("maxValue"),
                };

                // Common attributes are applied after the typed default and bounds, which are set
                // in the initializer.
                fillFactory(factory);

                // Each Option supplies its value from a typed child element, Int here, and its
                // label from the name attribute.
                if (element.Element(XName.Get("Enumeration", Ns)) != null)
                    factory.Enumeration = Enumeration<int>.FromPairs(
                        from option in element.Elements(XName.Get("Enumeration", Ns)).Elements(XName.Get("Option", Ns))
                        select new KeyValuePair<int, string>((int)option.Element(XName.Get("Int", Ns)), (string)option.Attribute("name"))
                        );

                return factory.Create();
            }
            else if (elementName == "FloatParameterDescription")
            {
                var factory = new ScriptParameterFactory<float>
                {
                    DefaultValue = (float)element.Attribute("defaultValue"),
                    MinValue = (float)element.Attribute("minValue"),
                    MaxValue = (float)element.Attribute("maxValue"),
                };

                fillFactory(factory);

                if (element.Element(XName.Get("Enumeration", Ns)) != null)
                    factory.Enumeration = Enumeration<float>.FromPairs(
                        from option in element.Elements(XName.Get("Enumeration", Ns)).Elements(XName.Get("Option", Ns))
                        select new KeyValuePair<float, string>((float)option.Element(XName.Get("Float", Ns)), (string)option.Attribute("name"))
                        );

                return factory.Create();
            }
            else if (elementName == "DoubleParameterDescription")
            {
                var factory = new ScriptParameterFactory<double>
                {
                    DefaultValue = (double)element.Attribute("defaultValue"),
                    MinValue = (double)element.Attribute("minValue"),
                    MaxValue = (double)element.Attribute("maxValue"),
                };

                fillFactory(factory);

                if (element.Element(XName.Get("Enumeration", Ns)) != null)
                    factory.Enumeration = Enumeration<double>.FromPairs(
                        from option in element.Elements(XName.Get("Enumeration", Ns)).Elements(XName.Get("Option", Ns))
                        select new KeyValuePair<double, string>((double)option.Element(XName.Get("Double", Ns)), (string)option.Attribute("name"))
                        );

                return factory.Create();
            }
            else if (elementName == "BooleanParameterDescription")
            {
                // Boolean parameters still require minValue and maxValue attributes, since the
                // casts throw when they are absent.
                var factory = new ScriptParameterFactory<bool>
                {
                    DefaultValue = (bool)element.Attribute("defaultValue"),
                    MinValue = (bool)element.Attribute("minValue"),
                    MaxValue = (bool)element.Attribute("maxValue"),
                };

                fillFactory(factory);

                if (element.Element(XName.Get("Enumeration", Ns)) != null)
                    factory.Enumeration = Enumeration<bool>.FromPairs(
                        from option in element.Elements(XName.Get("Enumeration", Ns)).Elements(XName.Get("Option", Ns))
                        select new KeyValuePair<bool, string>((bool)option.Element(XName.Get("Boolean", Ns)), (string)option.Attribute("name"))
                        );

                return factory.Create();
            }
            else if (elementName == "StringParameterDescription")
            {
                // String casts tolerate missing attributes, so default and bounds simply become
                // null.
                var factory = new ScriptParameterFactory<string>
                {
                    DefaultValue = (string)element.Attribute("defaultValue"),
                    MinValue = (string)element.Attribute("minValue"),
                    MaxValue = (string)element.Attribute("maxValue"),
                };

                fillFactory(factory);

                if (element.Element(XName.Get("Enumeration", Ns)) != null)
                    factory.Enumeration = Enumeration<string>.FromPairs(
                        from option in element.Elements(XName.Get("Enumeration", Ns)).Elements(XName.Get("Option", Ns))
                        select new KeyValuePair<string, string>((string)option.Element(XName.Get("String", Ns)), (string)option.Attribute("name"))
                        );

                return factory.Create();
            }
            else if (elementName == "ReferenceParameterDescription")
            {
                // Reference parameters carry no default or bounds, only the common attributes and
                // an optional enumeration.
                var factory = new ScriptParameterFactory<MachineObjectReference>();

                fillFactory(factory);

                if (element.Element(XName.Get("Enumeration", Ns)) != null)
                    factory.Enumeration =
                             Enumeration<MachineObjectReference>.FromPairs(
                                 from option in element.Elements(XName.Get("Enumeration", Ns)).Elements(XName.Get("Option", Ns))
                                 select new KeyValuePair<MachineObjectReference, string>(MachineObjectReference.FromAddress(ToUri((string)option.Element(XName.Get("Reference", Ns)))), (string)option.Attribute("name"))
                                 );
                return factory.Create();
            }
            else throw new XmlException("Unsupported parameter type: " + elementName);
        }

        /// <summary>
        /// Creates a new System.Uri.
        /// </summary>
        /// <param name="uriString">The URI string.</param>
        /// <returns>System.Uri.</returns>
        private static Uri ToUri(string uriString)
        {
            // An empty or missing Reference element yields a null address instead of throwing.
            if (string.IsNullOrEmpty(uriString))
                return null;
            return new Uri(new Uri("pal://localhost"), uriString);
        }

    }
}
