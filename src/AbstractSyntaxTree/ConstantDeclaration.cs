using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// A constant: <c>Name [: Type] = Expression;</c> (TypeDenoter may be null).
    /// </summary>
    public class ConstantDeclaration : StorageLocationDeclaration
    {
        public Expression Initializer { get; set; }

        public override object Visit(IVisitor visitor, object argument)
        {
            return visitor.VisitConstantDeclaration(this, argument);
        }
    }
}
