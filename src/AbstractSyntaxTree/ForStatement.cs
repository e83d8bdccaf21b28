using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// <c>for Variable := Start to High [step Step] do statements end</c>.
    /// </summary>
    public class ForStatement : Statement
    {
        public Assignment Assignement { get; set; }

        public Expression HighExpression { get; set; }

        /// <summary>
        /// The step, or null.
        /// </summary>
        public Expression OptionalStepExpression { get; set; }

        public ListNode<Statement> Statements { get; set; }

        public override object Visit(IVisitor visitor, object argument)
        {
            return visitor.VisitForStatement(this, argument);
        }
    }
}
