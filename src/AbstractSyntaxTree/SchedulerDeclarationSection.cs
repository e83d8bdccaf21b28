/*
 * Holds the scheduler declarations after the scheduler keyword, of which the parser requires at
 * least one, and passes itself to the visitor's matching method.
 */
using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// <c>scheduler</c> followed by scheduler declarations.
    /// </summary>
    public class SchedulerDeclarationSection : Node
    {
        public ListNode<SchedulerDirectiveDeclaration> SchedulerDeclarations { get; set; }

        public override object Visit(IVisitor visitor, object argument)
        {
            return visitor.VisitSchedulerDeclarationSection(this, argument);
        }
    }
}
