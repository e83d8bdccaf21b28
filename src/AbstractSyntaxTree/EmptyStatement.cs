using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// The empty statement: a lone <c>;</c>.
    /// </summary>
    public class EmptyStatement : Statement
    {
        public override object Visit(IVisitor visitor, object argument)
        {
            return visitor.VisitEmptyStatement(this, argument);
        }
    }
}
