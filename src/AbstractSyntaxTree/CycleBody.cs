using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// The declarations and statements of a cycle.
    /// </summary>
    public class CycleBody : Node
    {
        /// <summary>
        /// The declarations, or null.
        /// </summary>
        public DeclarationSection DeclarationSection { get; set; }

        public StatementBody StatementBody { get; set; }

        public override object Visit(IVisitor visitor, object argument)
        {
            return visitor.VisitCycleBody(this, argument);
        }
    }
}
