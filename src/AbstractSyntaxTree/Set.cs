using System;
using System.Collections.Generic;
using System.Globalization;
using Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree.Helper;
using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// <c>set (elements)</c> of a type denoter; the elements' values are set by validation.
    /// </summary>
    public class Set : Node
    {
        public ListNode<SetElement> Elements { get; set; }

        /// <summary>
        /// The elements whose value equals the expression's value (integers and floats compare as
        /// numbers), or, for an enumeration literal, whose name is that literal.
        /// </summary>
        public List<SetElement> FindAll(Expression expression)
        {
            object value = expression.Value;
            return this.Elements.List.FindAll(
                e => expression.DataType == Data.Enumeration
                         ? e.OptionalName != null && Equals(e.OptionalName.Value, value)
                         : Equals(e.Expression.Value, value) || (IsNumber(value) && IsNumber(e.Expression.Value) &&
                                                                  Convert.ToDouble(value, CultureInfo.InvariantCulture) == Convert.ToDouble(e.Expression.Value, CultureInfo.InvariantCulture)));
        }

        private static bool IsNumber(object value)
        {
            return value is int || value is double;
        }

        public override object Visit(IVisitor visitor, object argument)
        {
            return visitor.VisitSet(this, argument);
        }
    }
}
