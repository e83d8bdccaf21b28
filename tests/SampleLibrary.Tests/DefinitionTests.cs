/*
 * Checks how script and method definitions and the two container helpers hold parameter
 * descriptions and values. It covers defaults, type checks, units, exact-name and qualified-name
 * lookup, and the exception raised for each bad access. Every case builds its descriptions afresh
 * from Descriptions. Definitions get a bare Builder whose properties are never set here. Method
 * fills a definition through PropagateParameterDefinition, while other cases only assign
 * ParameterDescriptions, and the two give different results for a missing value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telbezo.Palplus.Base.Exceptions;
using Telbezo.Palplus.Base.ParameterFramework;
using Telbezo.Palplus.Base.Units;
using Telbezo.Palplus.SampleLibrary.Implementation;
using Telbezo.Palplus.SampleLibrary.Implementation.ScriptDefinition;
using Xunit;

namespace Telbezo.Palplus.SampleLibrary.Tests
{
    public class DefinitionTests
    {
        /// <summary>
        /// A bare IJobBuilder with auto-properties, needed only as a constructor argument.
        /// </summary>
        private sealed class Builder : IJobBuilder
        {
            public IScriptDefinition ScriptDefinition { get; set; }
            public IMethodDefinition MethodDefinition { get; set; }
            public ISampleDefinition SampleDefinition { get; set; }
        }

        /// <summary>
        /// Count is a mandatory int with default 2 and bounds 1 to 10. Volume is a double in SI
        /// with unit uL and default 1e-9, that is 1 uL. Solvent is a string limited to Water and
        /// Methanol with default Water. Vial is an int with no default.
        /// </summary>
        private static IScriptParameterDescription[] Descriptions()
        {
            var count = new ScriptParameterFactory<int> { Name = "Count", DefaultValue = 2, MinValue = 1, MaxValue = 10, HasBounds = true, HasDefault = true, Attributes = ParameterAttributes.Mandatory };
            var volume = new ScriptParameterFactory<double> { Name = "Volume", DefaultValue = 1e-9, MinValue = 0, MaxValue = 1e-7, HasBounds = true, HasDefault = true, Unit = UnitPool.GetUnit("uL") };
            var solvent = new ScriptParameterFactory<string> { Name = "Solvent", DefaultValue = "Water", HasDefault = true };
            solvent.Enumeration = Enumeration<string>.FromPairs(new[] { new KeyValuePair<string, string>("Water", "Water"), new KeyValuePair<string, string>("Methanol", "Methanol") });
            var vial = new ScriptParameterFactory<int> { Name = "Vial" };
            return new[] { count.Create(), volume.Create(), solvent.Create(), vial.Create() };
        }

        private static MethodDefinition Method()
        {
            // Comparing with the case that only assigns ParameterDescriptions: after propagation
            // Vial reads 0 instead of throwing, so propagation stores a value for each
            // description.
            var method = new MethodDefinition(new Builder());
            foreach (var description in Descriptions())
                method.PropagateParameterDefinition(description);
            return method;
        }

        [Fact]
        public void MethodDefinitionHoldsDescriptionsDefaultsAndValues()
        {
            var method = Method();
            IMethodDefinition container = method;

            Assert.Equal(new[] { "Count", "Volume", "Solvent", "Vial" }, method.ParameterDescriptions.Select(d => d.Name));
            Assert.Equal(2, method.GetValue<int>("Count"));
            Assert.Equal(0, method.GetValue<int>("Vial"));
            Assert.True(method.GetParameterDescription("Count").IsMandatory);
            // Asking for Count under the wrong type gives null on this path, whereas the interface
            // call on ScriptDefinition further down throws InvalidCastException.
            Assert.Null(method.GetParameterDescription<double>("Count"));

            method.SetValue("Count", 7);
            method.SetValue<string>("Solvent", "Methanol");
            method.SetQuantity("Volume", new Quantity(20, "uL"));
            Assert.Equal(7, container.GetParameter("Count").Value);
            Assert.Equal("Methanol", method.GetValue("Solvent"));
            // 20 uL is stored in SI as 20 × 1e-9 = 2e-8, compared to 15 decimal places.
            Assert.Equal(2e-8, (double)method.GetValue("Volume"), 15);
            Quantity volume;
            Assert.True(container.TryGetQuantity("Volume", out volume));
            // TryGetQuantity gives the quantity back in uL, the description's unit, while
            // ToScriptParameter gives it in m3.
            Assert.Equal(new Quantity(20, "uL"), volume);
            double wrongType;
            // Reading the int Count as a double fails softly with false, whereas GetValue<double>
            // throws, as the next case shows.
            Assert.False(container.TryGetValue("Count", out wrongType));

            var scriptParameter = container.GetParameter("Volume").ToScriptParameter();
            Assert.Equal(new Quantity(2e-8, "m3"), scriptParameter.Value);
            Assert.Equal("MethodDefinition", ((IParameterDescriptionContainer)method).DescriptionName);
        }

        /// <summary>
        /// Each row picks one access by index: an unknown name gives resource-not-available, while
        /// a wrong type or a quantity of a unitless int gives invalid-resource.
        /// </summary>
        [Theory]
        [InlineData(0, typeof(PalResourceNotAvailableException))]
        [InlineData(1, typeof(PalInvalidResourceException))]
        [InlineData(2, typeof(PalInvalidResourceException))]
        public void MethodDefinitionRefusesBadAccess(int access, Type expected)
        {
            var method = Method();
            var accesses = new Action[]
            {
                () => method.GetValue("Nope"),
                () => method.GetValue<double>("Count"),
                () => method.GetQuantity("Count"),
            };
            // Record.Exception returns the thrown exception, and IsType requires that exact type,
            // not a subtype.
            Assert.IsType(expected, Record.Exception(accesses[access]));
        }

        [Fact]
        public void ScriptDefinitionKeepsFirstOfEqualNames()
        {
            var script = new ScriptDefinition(new Builder());
            var descriptions = Descriptions();
            var duplicate = new ScriptParameterFactory<double> { Name = "Count" }.Create();
            // A fifth description reuses the name Count with type double, but only four are kept
            // and the first one wins.
            script.ParameterDescriptions = descriptions.Concat(new[] { duplicate });

            Assert.Equal(4, script.ParameterCount);
            Assert.Same(descriptions[0], script.GetParameterDescription("Count"));
            // Names are matched case-sensitively.
            Assert.False(script.HasParameter("count"));
            IParameterDescriptionContainer container = script;
            Assert.Throws<InvalidCastException>(() => container.GetParameterDescription<double>("Count"));
        }

        [Fact]
        public void DefinitionWithoutStoredParameterFallsBackToDefaultOrRefuses()
        {
            // Only descriptions are assigned and no values are stored. Solvent falls back to its
            // default, Vial has none and throws, and GetParameter refuses even Solvent.
            var method = new MethodDefinition(new Builder()) { ParameterDescriptions = Descriptions() };

            Assert.Equal("Water", method.GetValue("Solvent"));
            Assert.Throws<PalResourceNotAvailableException>(() => method.GetValue("Vial"));
            Assert.Throws<PalResourceNotAvailableException>(() => ((IParameterContainer)method).GetParameter("Solvent"));
        }

        [Fact]
        public void ParameterContainerHelperReadsAndWritesThroughTheDescriptions()
        {
            var script = new ScriptDefinition(new Builder()) { ParameterDescriptions = Descriptions() };
            var parameters = new List<IParameter>();
            // The helper writes into the given list, so the list shows which parameter objects it
            // creates and in what order.
            var helper = new ParameterContainerHelper(parameters, script);

            // Reading before any write gives the default 2 and adds nothing to the list.
            Assert.Equal(2, helper.GetValue("Count", typeof(int)));
            helper.SetQuantity("Volume", new Quantity(5, "uL"));
            helper.SetValue("Count", 4);
            // Parameter objects are created on first write, in write order.
            Assert.Equal(new[] { "Volume", "Count" }, parameters.Select(p => p.Name));
            Assert.Equal(new Quantity(5, "uL"), helper.GetQuantity("Volume"));
            // A parameter never written gives null here, unlike GetParameter through
            // IParameterContainer on a definition, which throws.
            Assert.Null(helper.GetParameter("Solvent"));

            Assert.Throws<PalResourceNotAvailableException>(() => helper.GetValue("Vial"));
            Assert.Throws<PalResourceNotAvailableException>(() => helper.GetValue("Nope"));
            Assert.Throws<PalInvalidResourceException>(() => helper.GetQuantity("Count"));
            Assert.Throws<PalInvalidResourceException>(() => helper.SetValue("Solvent", typeof(int), 1));
            // 0 is below Count's minimum of 1, so bounds are checked on write.
            Assert.Throws<ArgumentOutOfRangeException>(() => helper.SetValue("Count", 0));
        }

        [Fact]
        public void ParameterDescriptionContainerHelperFindsByQualifiedName()
        {
            // The qualified name P.x differs from the plain name x.
            var local = new ScriptParameterDescription<int>("x") { QualifiedName = "P.x" };
            var helper = new ParameterDescriptionContainerHelper(new List<IParameterDescription>(Descriptions()) { local });

            Assert.Same(local, helper.GetParameterDescription("P.x", typeof(int)));
            Assert.Same(local, helper.GetParameterDescription("P.x", typeof(object)));
            // Lookup goes by qualified name, so the plain x is not found while P.x is found under
            // its own type or object.
            Assert.False(helper.HasParameter("x"));
            // Four descriptions plus the local one.
            Assert.Equal(5, helper.ParameterCount);
            Assert.Throws<PalResourceNotAvailableException>(() => helper.GetParameterDescription("x"));
            // Volume is described as a double, so asking for it as Quantity is refused even though
            // it has a unit.
            Assert.Throws<PalInvalidResourceException>(() => helper.GetParameterDescription("Volume", typeof(Quantity)));
        }
    }
}
