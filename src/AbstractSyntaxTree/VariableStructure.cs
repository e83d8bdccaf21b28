using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// The variables of a method or sample script: <c>var</c> groups.
    /// </summary>
    public class VariableStructure : Node
    {
        public ListNode<VariableDeclarationGroup> VariableDeclarationGroups { get; set; }

        public override object Visit(IVisitor visitor, object argument)
        {
            return visitor.VisitVariableStructure(this, argument);
        }
    }
}
