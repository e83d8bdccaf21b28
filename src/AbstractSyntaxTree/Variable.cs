using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// The target of an assignment.
    /// </summary>
    public class Variable : Node
    {
        public Identifier Name { get; set; }

        /// <summary>
        /// The declaration it is bound to (set by validation).
        /// </summary>
        public StorageLocationDeclaration Declaration { get; set; }

        public override object Visit(IVisitor visitor, object argument)
        {
            return visitor.VisitVariable(this, argument);
        }
    }
}
