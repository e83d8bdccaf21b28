/*
 * Models a bracketed expression by wrapping the inner Expression, so the brackets stay in the tree
 * as their own node.
 */
using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// An expression in brackets.
    /// </summary>
    public class PrimaryExpression : Expression
    {
        public Expression Expression { get; set; }

        public override object Visit(IVisitor visitor, object argument)
        {
            return visitor.VisitPrimaryExpression(this, argument);
        }
    }
}
