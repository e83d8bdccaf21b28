using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// <c>if Guard then statements [else statements] end</c>.
    /// </summary>
    public class IfStatement : Statement
    {
        public Expression GuardExpression { get; set; }

        public ListNode<Statement> ThenStatements { get; set; }

        /// <summary>
        /// The else part, or null.
        /// </summary>
        public ListNode<Statement> OptionalElseStatements { get; set; }

        public override object Visit(IVisitor visitor, object argument)
        {
            return visitor.VisitIfStatement(this, argument);
        }
    }
}
