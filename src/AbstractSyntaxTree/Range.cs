using System;
using System.Globalization;
using Telbezo.Palplus.Base.Units;
using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// <c>range Low .. High</c> of a type denoter; the bounds' values are set by validation.
    /// </summary>
    public class Range : Node
    {
        public Expression LowExpression { get; set; }

        public Expression HighExpression { get; set; }

        /// <summary>
        /// Whether the number or quantity lies within both bounds (quantities compare in SI units).
        /// </summary>
        public bool IsInRange(object value)
        {
            double number = ToNumber(value);
            return ToNumber(this.LowExpression.Value) <= number && number <= ToNumber(this.HighExpression.Value);
        }

        private static double ToNumber(object value)
        {
            var quantity = value as Quantity;
            return quantity != null ? quantity.ValueSI : Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        public override object Visit(IVisitor visitor, object argument)
        {
            return visitor.VisitRange(this, argument);
        }
    }
}
