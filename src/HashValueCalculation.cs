/*
 * Derives a Base64 MD5 digest from a set of named parameter values and, optionally, a script's
 * bytes, so equal inputs yield an equal string. Every overload funnels into BeginParamsHash, which
 * feeds each name and a type-specific encoding of its value into one MD5 instance in enumeration
 * order. The caller then finishes it with the script bytes or an empty block. The digest for an
 * empty parameter list is computed once, when the type is initialized.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.Base.Units;
using System.Security.Cryptography;
using System.Text;
using NLog;

namespace Telbezo.Palplus.SampleLibrary
{
    public static class HashValueCalculation
    {
        /// <summary>
        /// Static initializers run in textual order, so this runs while logger is still null; it
        /// works only because an empty list never reaches the logging branch.
        /// </summary>
        private static readonly string emptyParamListHash =
            ComputeHash(new Dictionary<string, object>());

        private static readonly Logger logger = LogManager.GetLogger(typeof(HashValueCalculation).FullName);

        #region Hash value calculation for script parameters

        public static string EmptyParamListHash
        {
            get { return emptyParamListHash; }
        }

        /// <summary>
        /// Parameter names must be unique: Dictionary.Add throws ArgumentException on a repeated
        /// name.
        /// </summary>
        public static string ComputeHash(this IEnumerable<IScriptParameter> parameters)
        {
            var parameterValues = new Dictionary<string, object>();
            foreach (var parameter in parameters)
            {
                parameterValues.Add(parameter.Name, parameter.Value);
            }
            return ComputeHash(parameterValues);
        }

        /// <summary>
        /// Computes the hash.
        /// </summary>
        /// <param name="scriptData">The script data.</param>
        /// <returns>The resulting hash code as base64 string.</returns>
        public static string ComputeHash(this byte[] scriptData)
        {
            // Hashes only the script bytes, with no parameter bytes before them.
            return ComputeHash(new Dictionary<string, object>(), scriptData);
        }

        /// <summary>
        /// Computes the hash.
        /// </summary>
        /// <param name="parameters">The script parameters.</param>
        /// <param name="scriptData">The script data.</param>
        /// <returns>The resulting hash code as base64 string.</returns>
        public static string ComputeHash(IEnumerable<IScriptParameter> parameters, byte[] scriptData)
        {
            var parameterValues = new Dictionary<string, object>();
            foreach (var parameter in parameters)
            {
                parameterValues.Add(parameter.Name, parameter.Value);
            }
            return ComputeHash(parameterValues, scriptData);
        }

        /// <summary>
        /// Computes the hash.
        /// </summary>
        /// <param name="parameters">The script parameters.</param>
        /// <param name="scriptData">The script data.</param>
        /// <returns>The resulting hash code as base64 string.</returns>
        public static string ComputeHash(IEnumerable<KeyValuePair<string, object>> parameters,
            byte[] scriptData)
        {
            using var hash = BeginParamsHash(parameters);

            // scriptData must not be null; its bytes are hashed after all parameter bytes.
            hash.TransformFinalBlock(scriptData, 0, scriptData.Length);
            return Convert.ToBase64String(hash.Hash);
        }

        /// <summary>
        /// Computes the hash.
        /// </summary>
        /// <param name="parameters">The script parameters.</param>
        /// <returns>The resulting hash code as base64 string.</returns>
        public static string ComputeHash(IEnumerable<KeyValuePair<string, object>> parameters)
        {
            using var hash = BeginParamsHash(parameters);
            // An empty final block gives the same digest as the overload given a zero-length
            // script.
            hash.TransformFinalBlock(new byte[0], 0, 0);
            return Convert.ToBase64String(hash.Hash);
        }

        /// <summary>
        /// Returns the algorithm unfinished: the caller must call TransformFinalBlock before
        /// reading Hash, and owns its disposal.
        /// </summary>
        private static HashAlgorithm BeginParamsHash(IEnumerable<KeyValuePair<string, object>> parameters)
        {
            var hash = new MD5CryptoServiceProvider();

            foreach (var parameter in parameters)
            {
                // the name of the parameter
                var nameBuffer = Encoding.UTF8.GetBytes(parameter.Key);
                // Each name's UTF-8 bytes go in straight before its value bytes, so the digest
                // also depends on parameter order.
                hash.TransformBlock(nameBuffer, 0, nameBuffer.Length, nameBuffer, 0);
                    
                // the value of the parameter
                var value = parameter.Value;
                var valueType = value != null ? value.GetType() : null;

                byte[] valueBuffer = null;
                if (valueType == null)
                {
                    // save something like NULL = 0x 00 00
                    valueBuffer = new byte[2];
                }
                else if (valueType == typeof(bool))
                {
                    // A bool becomes a single byte.
                    valueBuffer = BitConverter.GetBytes((bool)value);
                }
                else if (valueType == typeof(int))
                {
                    // int, float and double are all widened to an 8-byte double, so an int 3 and a
                    // double 3.0 hash the same; BitConverter writes bytes in the platform's byte
                    // order.
                    valueBuffer = BitConverter.GetBytes(Convert.ToDouble(value));
                }
                else if (valueType == typeof(float))
                {
                    valueBuffer = BitConverter.GetBytes(Convert.ToDouble(value));
                }
                else if (valueType == typeof(double))
                {
                    valueBuffer = BitConverter.GetBytes(Convert.ToDouble(value));
                }
                else if (valueType == typeof(string))
                {
                    valueBuffer = Encoding.UTF8.GetBytes((string)value);
                }
                else if (valueType == typeof(MachineObjectPath))
                {
                    // A path whose escaped string is null is hashed as the text None.
                    valueBuffer = Encoding.UTF8.GetBytes(((MachineObjectPath)value).ToEscapedString() ?? "None");
                }
                else if (valueType == typeof(MachineObjectReference))
                {
                    var reference = (MachineObjectReference)value;
                    // Hashed as DescriptionName|ObjectName|ObjectId, each turned into text by the
                    // concatenation.
                    valueBuffer = Encoding.UTF8.GetBytes(reference.DescriptionName + "|" +
                                                         reference.ObjectName + "|" +
                                                         reference.ObjectId);
                }
                else if (valueType == typeof(Quantity))
                {
                    var quantity = (Quantity)value;
                    // Hashed as the UTF-8 SI unit symbol followed by the bytes of ValueSI.
                    var unitBuffer = Encoding.UTF8.GetBytes(quantity.Unit.SIUnitSymbol);
                    var valueBytes = BitConverter.GetBytes(quantity.ValueSI);
                    valueBuffer = unitBuffer.Concat(valueBytes).ToArray();
                }
                else
                {
                    // Other types are logged and skipped; their name bytes were already hashed
                    // above, so only the value is left out.
                    logger.Info(
                        CultureInfo.InvariantCulture, "Creation of hash-code from type '{0}' is not yet supported!",
                        valueType.Name);
                    continue;
                }

                // TransformBlock copies the input to the output buffer; passing the same array as
                // both leaves its contents unchanged.
                hash.TransformBlock(valueBuffer, 0, valueBuffer.Length, valueBuffer, 0);
            }
            return hash;
        }
        #endregion Hash value calculation for script parameters
    }
}
