/*
 * Wraps an EnumerationLiteral as an expression so that #Name can stand as a value; the literal's
 * String returns its token text.
 */
using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// An enumeration literal: <c>#Name</c>.
    /// </summary>
    public class EnumerationLiteralExpression : Expression
    {
        public EnumerationLiteral Literal { get; set; }

        public override object Visit(IVisitor visitor, object argument)
        {
            return visitor.VisitEnumerationLiteralExpression(this, argument);
        }
    }
}
