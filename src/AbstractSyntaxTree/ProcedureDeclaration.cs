using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// A procedure or function: heading, declarations and body.
    /// </summary>
    public class ProcedureDeclaration : Node
    {
        public Heading Heading { get; set; }

        /// <summary>
        /// The declarations, or null.
        /// </summary>
        public DeclarationSection DeclarationSection { get; set; }

        public StatementBody StatementBody { get; set; }

        public override object Visit(IVisitor visitor, object argument)
        {
            return visitor.VisitProcedureDeclaration(this, argument);
        }
    }
}
