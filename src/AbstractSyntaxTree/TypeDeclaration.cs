/*
 * Declares a named type, pairing a name with its type denoter; Visit dispatches to the visitor's
 * VisitTypeDeclaration and returns that method's result.
 */
using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// A named type: <c>Name = TypeDenoter;</c>.
    /// </summary>
    public class TypeDeclaration : Node
    {
        public Identifier Name { get; set; }

        public TypeDenoter TypeDenoter { get; set; }

        public override object Visit(IVisitor visitor, object argument)
        {
            return visitor.VisitTypeDeclaration(this, argument);
        }
    }
}
