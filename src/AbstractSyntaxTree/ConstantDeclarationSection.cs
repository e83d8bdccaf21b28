/*
 * Groups the constant declarations that follow one const keyword; a DeclarationSection holds at
 * most one such section, which may be null.
 */
using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// <c>const</c> followed by constant declarations.
    /// </summary>
    public class ConstantDeclarationSection : Node
    {
        public ListNode<ConstantDeclaration> ConstantDeclarations { get; set; }

        public override object Visit(IVisitor visitor, object argument)
        {
            return visitor.VisitConstantDeclarationSection(this, argument);
        }
    }
}
