/*
 * Holds the formal parameter declarations of a procedure or function heading in list order;
 * Heading never leaves it null, though it may be empty.
 */
using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// The formal parameters of a heading.
    /// </summary>
    public class FormalParameterSection : Node
    {
        public ListNode<FormalParameterDeclaration> FormalParameters { get; set; }

        public override object Visit(IVisitor visitor, object argument)
        {
            return visitor.VisitFormalParameterSection(this, argument);
        }
    }
}
