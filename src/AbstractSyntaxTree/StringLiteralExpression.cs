using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// A string literal; the token holds the text without quotes.
    /// </summary>
    public class StringLiteralExpression : Expression
    {
        public Token Literal { get; set; }

        public override object Visit(IVisitor visitor, object argument)
        {
            return visitor.VisitStringLiteralExpression(this, argument);
        }
    }
}
