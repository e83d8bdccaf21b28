// Stand-in for the product's base library (Telbezo.Palplus.Base.Units): units with their SI
// conversion and quantities (a value with a unit). The conversion is real arithmetic.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Telbezo.Palplus.Base.Units
{
    public interface IUnit
    {
        string Symbol { get; }
        IUnit SIUnit { get; }
        string SIUnitSymbol { get; }
        double ToSI(double value);
        double FromSI(double valueSI);
    }

    /// <summary>A unit as a linear map to its SI unit: SI = value * Factor + Offset.</summary>
    public sealed class Unit : IUnit
    {
        private readonly IUnit siUnit;

        public Unit(string symbol, double factor, double offset, IUnit siUnit)
        {
            Symbol = symbol;
            Factor = factor;
            Offset = offset;
            this.siUnit = siUnit;
        }

        public string Symbol { get; private set; }
        public double Factor { get; private set; }
        public double Offset { get; private set; }
        public IUnit SIUnit { get { return siUnit ?? this; } }
        public string SIUnitSymbol { get { return SIUnit.Symbol; } }
        public double ToSI(double value) { return value * Factor + Offset; }
        public double FromSI(double valueSI) { return (valueSI - Offset) / Factor; }
        public override string ToString() { return Symbol; }
    }

    /// <summary>The known units by symbol.</summary>
    public static class UnitPool
    {
        private static readonly Dictionary<string, IUnit> units = new Dictionary<string, IUnit>(StringComparer.Ordinal);

        static UnitPool()
        {
            var s = Add("s", 1, 0, null);
            Add("ms", 0.001, 0, s);
            Add("min", 60, 0, s);
            Add("h", 3600, 0, s);
            var m3 = Add("m3", 1, 0, null);
            Add("L", 1e-3, 0, m3);
            Add("mL", 1e-6, 0, m3);
            Add("uL", 1e-9, 0, m3);
            Add("nL", 1e-12, 0, m3);
            var m = Add("m", 1, 0, null);
            Add("mm", 1e-3, 0, m);
            Add("cm", 1e-2, 0, m);
            Add("um", 1e-6, 0, m);
            var k = Add("K", 1, 0, null);
            Add("C", 1, 273.15, k);
            var hz = Add("Hz", 1, 0, null);
            Add("rpm", 1.0 / 60.0, 0, hz);
            var mps = Add("m/s", 1, 0, null);
            Add("mm/s", 1e-3, 0, mps);
            var m3ps = Add("m3/s", 1, 0, null);
            Add("uL/s", 1e-9, 0, m3ps);
            Add("mL/min", 1e-6 / 60.0, 0, m3ps);
            var pa = Add("Pa", 1, 0, null);
            Add("kPa", 1e3, 0, pa);
            Add("bar", 1e5, 0, pa);
            var ratio = Add("1", 1, 0, null);
            Add("%", 0.01, 0, ratio);
        }

        private static IUnit Add(string symbol, double factor, double offset, IUnit siUnit)
        {
            var unit = new Unit(symbol, factor, offset, siUnit);
            units[symbol] = unit;
            return unit;
        }

        public static bool Contains(string symbol)
        {
            return symbol != null && units.ContainsKey(symbol);
        }

        public static IUnit GetUnit(string symbol)
        {
            IUnit unit;
            if (symbol == null || !units.TryGetValue(symbol, out unit))
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Unknown unit '{0}'.", symbol));
            return unit;
        }
    }

    /// <summary>A value in a unit.</summary>
    public sealed class Quantity : IComparable<Quantity>, IEquatable<Quantity>
    {
        public Quantity(double value, string unitSymbol) : this(value, UnitPool.GetUnit(unitSymbol)) { }

        public Quantity(double value, IUnit unit)
        {
            if (unit == null)
                throw new ArgumentNullException("unit");
            ValueUnit = value;
            Unit = unit;
        }

        public double ValueUnit { get; private set; }
        public IUnit Unit { get; private set; }
        public double ValueSI { get { return Unit.ToSI(ValueUnit); } }

        /// <summary>The same quantity expressed in another unit of the same SI unit.</summary>
        public Quantity ConvertTo(IUnit unit)
        {
            if (unit.SIUnitSymbol != Unit.SIUnitSymbol)
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Cannot convert '{0}' to '{1}'.", Unit.Symbol, unit.Symbol));
            return new Quantity(unit.FromSI(ValueSI), unit);
        }

        public int CompareTo(Quantity other) { return other == null ? 1 : ValueSI.CompareTo(other.ValueSI); }

        public bool Equals(Quantity other)
        {
            return other != null && Unit.SIUnitSymbol == other.Unit.SIUnitSymbol && ValueSI.Equals(other.ValueSI);
        }

        public override bool Equals(object obj) { return Equals(obj as Quantity); }
        public override int GetHashCode() { return ValueSI.GetHashCode() ^ Unit.SIUnitSymbol.GetHashCode(); }

        public override string ToString()
        {
            return ValueUnit.ToString("R", CultureInfo.InvariantCulture) + " " + Unit.Symbol;
        }
    }
}
