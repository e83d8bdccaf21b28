// Stand-in for the product's base library (Telbezo.Palplus.Base): machine object references and
// paths, the thread-safe list, the robot resources, message translations and the XML helpers
// that the sample library calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using Telbezo.Palplus.Resources;

namespace Telbezo.Palplus.Base
{
    /// <summary>
    /// Reference to a machine object (or, without a name, to a kind of object), addressed as
    /// pal://localhost/{description}[/{name}[/{id}]].
    /// </summary>
    public sealed class MachineObjectReference : IComparable<MachineObjectReference>, IEquatable<MachineObjectReference>
    {
        private MachineObjectReference(string descriptionName, string objectName, Guid objectId)
        {
            DescriptionName = descriptionName;
            ObjectName = objectName;
            ObjectId = objectId;
        }

        public string DescriptionName { get; private set; }
        public string ObjectName { get; private set; }
        public Guid ObjectId { get; private set; }

        /// <summary>True when the reference names one object rather than a description.</summary>
        public bool IsObjectReference { get { return !string.IsNullOrEmpty(ObjectName) || ObjectId != Guid.Empty; } }

        public Uri Address
        {
            get
            {
                string path = Uri.EscapeDataString(DescriptionName ?? string.Empty);
                if (IsObjectReference)
                    path += "/" + Uri.EscapeDataString(ObjectName ?? string.Empty) + "/" + ObjectId.ToString();
                return new Uri("pal://localhost/" + path);
            }
        }

        public static MachineObjectReference FromDescription(string descriptionName)
        {
            return new MachineObjectReference(descriptionName, null, Guid.Empty);
        }

        public static MachineObjectReference FromObject(string objectName, string descriptionName, Guid objectId)
        {
            return new MachineObjectReference(descriptionName, objectName, objectId);
        }

        public static MachineObjectReference FromAddress(Uri address)
        {
            if (address == null)
                throw new ArgumentNullException("address");
            if (address.Scheme != "pal")
                throw new FormatException(string.Format(CultureInfo.InvariantCulture, "'{0}' is not a machine object address.", address));
            string[] parts = address.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
            if (parts.Length == 1)
                return FromDescription(parts[0]);
            Guid id = parts.Length > 2 ? Guid.Parse(parts[2]) : Guid.Empty;
            return FromObject(parts[1], parts[0], id);
        }

        public int CompareTo(MachineObjectReference other)
        {
            return other == null ? 1 : string.CompareOrdinal(Address.ToString(), other.Address.ToString());
        }

        public bool Equals(MachineObjectReference other)
        {
            if (other == null)
                return false;
            if (ObjectId != Guid.Empty || other.ObjectId != Guid.Empty)
                return ObjectId == other.ObjectId;
            return DescriptionName == other.DescriptionName && ObjectName == other.ObjectName;
        }

        public override bool Equals(object obj) { return Equals(obj as MachineObjectReference); }

        public override int GetHashCode()
        {
            return ObjectId != Guid.Empty ? ObjectId.GetHashCode() : (DescriptionName + "/" + ObjectName).GetHashCode();
        }

        public override string ToString() { return Address.ToString(); }
    }

    /// <summary>A path of object names through the machine, such as Tray1/Vial3.</summary>
    public sealed class MachineObjectPath
    {
        private readonly string[] names;

        public MachineObjectPath(params string[] names)
        {
            this.names = names ?? new string[0];
        }

        /// <summary>The names joined by '/', each with '/' and '\' escaped; null for an empty path.</summary>
        public string ToEscapedString()
        {
            if (names.Length == 0)
                return null;
            return string.Join("/", names.Select(n => n.Replace("\\", "\\\\").Replace("/", "\\/")));
        }
    }

    /// <summary>List whose callers share it between threads; they lock it themselves.</summary>
    public class SafeList<T> : List<T>
    {
        public SafeList() { }
        public SafeList(IEnumerable<T> items) : base(items) { }
    }

    /// <summary>The robot's resources an activity session can claim.</summary>
    public enum RobotResources
    {
        None,
        Robot
    }

    /// <summary>Turns a message key and its arguments into the message text.</summary>
    public static class ModelTranslations
    {
        public static string FormatMessage(string key, IEnumerable<object> arguments)
        {
            return FormatMessage(key, arguments, CultureInfo.CurrentCulture);
        }

        /// <summary>The formatted text of the key, or null for an unknown key.</summary>
        public static string FormatMessage(string key, IEnumerable<object> arguments, IFormatProvider provider)
        {
            string text = MessagesKeys.GetText(key);
            if (text == null)
                return null;
            return string.Format(provider, text, (arguments ?? Enumerable.Empty<object>()).ToArray());
        }
    }

    public static class XmlSerialization
    {
        public const string PalPlusApiNamespace = "http://telbezo.ch/pal3/api/v1/";

        /// <summary>The API schema: declares the types the DTOs name.</summary>
        public static XmlSchema PalPlusApiSchema
        {
            get
            {
                var schema = new XmlSchema { TargetNamespace = PalPlusApiNamespace };
                schema.Items.Add(new XmlSchemaComplexType { Name = "ExecutionLogType", IsMixed = true, AnyAttribute = new XmlSchemaAnyAttribute() });
                return schema;
            }
        }
    }

    public static class XmlReaderExtensions
    {
        /// <summary>Moves to the named attribute, or throws when the element has none.</summary>
        public static void MoveToRequiredAttribute(this XmlReader reader, string name)
        {
            if (!reader.MoveToAttribute(name))
                throw new XmlException(string.Format(CultureInfo.InvariantCulture, "missing {0} attribute", name));
        }
    }

    public static class AppEnvironment
    {
        public static CultureInfo CurrentUICulture { get { return CultureInfo.CurrentUICulture; } }
    }
}
