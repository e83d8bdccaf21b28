/*
 * Holds a var section's declaration groups in one list node; Visit dispatches to
 * VisitVariableDeclarationSection, and the node never visits its groups itself.
 */
using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// <c>var</c> followed by variable declaration groups.
    /// </summary>
    public class VariableDeclarationSection : Node
    {
        public ListNode<VariableDeclarationGroup> VariableDeclarationGroups { get; set; }

        public override object Visit(IVisitor visitor, object argument)
        {
            return visitor.VisitVariableDeclarationSection(this, argument);
        }
    }
}
