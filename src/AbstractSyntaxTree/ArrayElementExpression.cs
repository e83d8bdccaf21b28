using Telbezo.Palplus.PalPlusApi;
using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// An indexed element: <c>tray[3]</c> or <c>@Tray1[3]</c>.
    /// </summary>
    public class ArrayElementExpression : Expression
    {
        /// <summary>
        /// An <see cref="Identifier"/> or an <see cref="ObjectLiteralExpression"/>.
        /// </summary>
        public Node Array { get; set; }

        public Expression IndexExpression { get; set; }

        /// <summary>
        /// The declaration the identifier is bound to (set by validation).
        /// </summary>
        public StorageLocationDeclaration ArrayDeclaration { get; set; }

        public IMachineObjectData ValidVolatileVialParent { get; set; }

        public override object Visit(IVisitor visitor, object argument)
        {
            return visitor.VisitArrayElementExpression(this, argument);
        }
    }
}
