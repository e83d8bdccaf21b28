using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// A dotted name: <c>a.b.c</c>.
    /// </summary>
    public class QualifiedIdentifierExpression : Expression
    {
        public ListNode<Identifier> IdentifierList { get; set; }

        /// <summary>
        /// The declaration of the first name (set by validation).
        /// </summary>
        public StorageLocationDeclaration Declaration { get; set; }

        public override object Visit(IVisitor visitor, object argument)
        {
            return visitor.VisitQualifiedIdentifierExpression(this, argument);
        }
    }
}
