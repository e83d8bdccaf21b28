using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// One variable of a group; type and initializer are the group's.
    /// </summary>
    public class VariableDeclaration : StorageLocationDeclaration
    {
        /// <summary>
        /// The initial value, or null.
        /// </summary>
        public Expression OptionalInitializer { get; set; }

        public override object Visit(IVisitor visitor, object argument)
        {
            return visitor.VisitVariableDeclaration(this, argument);
        }
    }
}
