/*
 * Models a float literal and keeps its token, so the text as written stays next to the Value the
 * parser sets.
 */
using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// A float literal.
    /// </summary>
    public class FloatLiteralExpression : Expression
    {
        public Token Literal { get; set; }

        public override object Visit(IVisitor visitor, object argument)
        {
            return visitor.VisitFloatLiteralExpression(this, argument);
        }
    }
}
