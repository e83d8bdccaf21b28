/*
 * Holds the statements between begin and end, a list that may be empty, and hands itself to the
 * visitor's statement-body method.
 */
using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// <c>begin statements end</c>.
    /// </summary>
    public class StatementBody : Node
    {
        public ListNode<Statement> Statements { get; set; }

        public override object Visit(IVisitor visitor, object argument)
        {
            return visitor.VisitStatementBody(this, argument);
        }
    }
}
