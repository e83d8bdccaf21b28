using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// The body of a method or sample script: <c>begin Call end</c>.
    /// </summary>
    public class SingleCallStatementBody : Node
    {
        public Call Call { get; set; }

        public override object Visit(IVisitor visitor, object argument)
        {
            return visitor.VisitSingleCallStatementBody(this, argument);
        }
    }
}
