/*
 * Holds a unary minus or not together with its single operand; Visit passes the argument on to the
 * visitor's VisitUnaryExpression and returns its result.
 */
using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// <c>- Operand</c> or <c>not Operand</c>.
    /// </summary>
    public class UnaryExpression : Expression
    {
        public Operation Operation { get; set; }

        public string OperatorLiteral { get; set; }

        public Expression Operand { get; set; }

        public override object Visit(IVisitor visitor, object argument)
        {
            return visitor.VisitUnaryExpression(this, argument);
        }
    }
}
