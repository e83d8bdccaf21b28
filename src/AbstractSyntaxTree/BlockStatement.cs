using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// <c>[critical] begin statements [except handlers] end</c>.
    /// </summary>
    public class BlockStatement : Statement
    {
        public bool Critical { get; set; }

        public ListNode<Statement> Statements { get; set; }

        /// <summary>
        /// The <c>on</c> handlers (never null, maybe empty).
        /// </summary>
        public ListNode<ExceptionHandler> ExceptionHandlers { get; set; }

        /// <summary>
        /// The <c>else</c> handler, or null.
        /// </summary>
        public ExceptionHandler CommonExceptionHandler { get; set; }

        public override object Visit(IVisitor visitor, object argument)
        {
            return visitor.VisitBlockStatement(this, argument);
        }
    }
}
