/*
 * Models an integer literal and keeps its token; Argument.GetIntValue later converts an argument's
 * Value to int using the invariant culture.
 */
using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// An integer literal.
    /// </summary>
    public class IntegerLiteralExpression : Expression
    {
        public Token Literal { get; set; }

        public override object Visit(IVisitor visitor, object argument)
        {
            return visitor.VisitIntegerLiteralExpression(this, argument);
        }
    }
}
