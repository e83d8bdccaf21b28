using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// The declarations in their order: constants, types, variables, scheduler declarations, procedures; each part may be null.
    /// </summary>
    public class DeclarationSection : Node
    {
        public ConstantDeclarationSection ConstantDeclarationSection { get; set; }

        public ListNode<TypeDeclaration> TypeDeclarations { get; set; }

        public VariableDeclarationSection VariableDeclarationSection { get; set; }

        public SchedulerDeclarationSection SchedulerDeclarationSection { get; set; }

        public ProcedureDeclarationSection ProcedureDeclarationSection { get; set; }

        public override object Visit(IVisitor visitor, object argument)
        {
            return visitor.VisitDeclarationSection(this, argument);
        }
    }
}
