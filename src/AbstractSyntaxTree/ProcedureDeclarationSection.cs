using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// The procedures and functions of a declaration section.
    /// </summary>
    public class ProcedureDeclarationSection : Node
    {
        public ListNode<ProcedureDeclaration> ProcedureDeclarations { get; set; }

        public override object Visit(IVisitor visitor, object argument)
        {
            return visitor.VisitProcedureDeclarationSection(this, argument);
        }
    }
}
