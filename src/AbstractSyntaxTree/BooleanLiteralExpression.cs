/*
 * Models a true or false literal and keeps its source token; the parser fills DataType and Value
 * for it.
 */
using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// <c>true</c> or <c>false</c>.
    /// </summary>
    public class BooleanLiteralExpression : Expression
    {
        public Token Literal { get; set; }

        public override object Visit(IVisitor visitor, object argument)
        {
            return visitor.VisitBooleanLiteralExpression(this, argument);
        }
    }
}
