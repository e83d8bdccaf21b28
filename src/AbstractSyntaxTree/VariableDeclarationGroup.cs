using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// Variables of one type: <c>a, b : Type [:= Expression];</c>.
    /// </summary>
    public class VariableDeclarationGroup : Node
    {
        public ListNode<VariableDeclaration> VariableDeclarations { get; set; }

        public TypeDenoter TypeDenoter { get; set; }

        /// <summary>
        /// The initial value, or null.
        /// </summary>
        public Expression OptionalInitializer { get; set; }

        public override object Visit(IVisitor visitor, object argument)
        {
            return visitor.VisitVariableDeclarationGroup(this, argument);
        }
    }
}
