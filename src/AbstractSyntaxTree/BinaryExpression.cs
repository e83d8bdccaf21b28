/*
 * Models a binary operation as two operand expressions, the Operation enum value and the operator
 * text as written.
 */
using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// <c>Left operator Right</c>.
    /// </summary>
    public class BinaryExpression : Expression
    {
        public Expression LeftOperand { get; set; }

        public Operation Operation { get; set; }

        public string OperatorLiteral { get; set; }

        public Expression RightOperand { get; set; }

        public override object Visit(IVisitor visitor, object argument)
        {
            // Double dispatch: hands this node to the visitor's VisitBinaryExpression and returns
            // that method's result.
            return visitor.VisitBinaryExpression(this, argument);
        }
    }
}
