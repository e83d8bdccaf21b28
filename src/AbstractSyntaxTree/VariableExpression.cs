using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// A variable named as a storage place, not a value (the value of a scheduler declaration).
    /// </summary>
    public class VariableExpression : Expression
    {
        public Identifier Name { get; set; }

        /// <summary>
        /// The declaration it is bound to (set by validation).
        /// </summary>
        public StorageLocationDeclaration Declaration { get; set; }

        public override object Visit(IVisitor visitor, object argument)
        {
            return visitor.VisitVariableExpression(this, argument);
        }
    }
}
