/*
 * Holds a vector literal's three component expressions, which stay unevaluated until a visitor
 * reaches them through VisitVectorLiteralExpression, whose result Visit returns.
 */
using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// A vector: <c>(X, Y, Z)</c>.
    /// </summary>
    public class VectorLiteralExpression : Expression
    {
        public Expression X { get; set; }

        public Expression Y { get; set; }

        public Expression Z { get; set; }

        public override object Visit(IVisitor visitor, object argument)
        {
            return visitor.VisitVectorLiteralExpression(this, argument);
        }
    }
}
