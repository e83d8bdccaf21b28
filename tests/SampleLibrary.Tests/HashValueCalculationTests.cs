/*
 * Checks that ComputeHash is the Base64 of an MD5 over the parameters' names and values in order,
 * followed by the script bytes. The expected stream spells out the encoding: each name as UTF-8,
 * an integer as the 8 bytes of a double, a string as its UTF-8 text, and a quantity as its SI unit
 * text followed by its SI value as a double.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Telbezo.Palplus.Base.Units;
using Xunit;

namespace Telbezo.Palplus.SampleLibrary.Tests
{
    public class HashValueCalculationTests
    {
        private sealed class ScriptParameter : IScriptParameter
        {
            public ScriptParameter(string name, object value) { Name = name; Value = value; }
            public string Name { get; private set; }
            public object Value { get; private set; }
        }

        [Fact]
        public void ComputeHashIsTheMd5OfNamesValuesAndScript()
        {
            var parameters = new IScriptParameter[]
            {
                new ScriptParameter("Count", 3),
                new ScriptParameter("Name", "abc"),
                new ScriptParameter("Volume", new Quantity(10, "uL")),
            };
            byte[] script = Encoding.UTF8.GetBytes("program P; begin end");

            var expected = new List<byte>();
            expected.AddRange(Encoding.UTF8.GetBytes("Count"));
            // The integer 3 is hashed as the double 3.0, in BitConverter's byte order.
            expected.AddRange(BitConverter.GetBytes(3.0));
            expected.AddRange(Encoding.UTF8.GetBytes("Name"));
            expected.AddRange(Encoding.UTF8.GetBytes("abc"));
            expected.AddRange(Encoding.UTF8.GetBytes("Volume"));
            // 10 uL is 10 × 1e-9 = 1e-8 m³, so the unit text "m3" comes first and then that value.
            expected.AddRange(Encoding.UTF8.GetBytes("m3"));
            expected.AddRange(BitConverter.GetBytes(10 * 1e-9));
            expected.AddRange(script);

            Assert.Equal(Convert.ToBase64String(MD5.HashData(expected.ToArray())),
                HashValueCalculation.ComputeHash(parameters, script));
        }
    }
}
