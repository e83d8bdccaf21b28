/*
 * Models a module script as a name plus a list of procedure declarations; unlike CycleBody, it
 * holds no statement body.
 */
using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// A module script: <c>module Name procedures… end</c>.
    /// </summary>
    public class Module : Node
    {
        public Identifier Name { get; set; }

        public ListNode<ProcedureDeclaration> ProcedureDeclarationList { get; set; }

        public override object Visit(IVisitor visitor, object argument)
        {
            return visitor.VisitModule(this, argument);
        }
    }
}
