using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// <c>on Name, … do statements</c>, or the common <c>else statements</c> (no names).
    /// </summary>
    public class ExceptionHandler : Node
    {
        public ListNode<Identifier> Identifiers { get; set; }

        public ListNode<Statement> Statements { get; set; }

        public override object Visit(IVisitor visitor, object argument)
        {
            return visitor.VisitExceptionHandler(this, argument);
        }
    }
}
