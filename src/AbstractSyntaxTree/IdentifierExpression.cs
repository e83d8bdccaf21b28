using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// A name used as a value.
    /// </summary>
    public class IdentifierExpression : Expression
    {
        public Identifier Identifier { get; set; }

        /// <summary>
        /// The declaration it is bound to (set by validation).
        /// </summary>
        public StorageLocationDeclaration Declaration { get; set; }

        public override object Visit(IVisitor visitor, object argument)
        {
            return visitor.VisitIdentifierExpression(this, argument);
        }
    }
}
