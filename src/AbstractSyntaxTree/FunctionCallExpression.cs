using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// A call used as a value.
    /// </summary>
    public class FunctionCallExpression : Expression
    {
        public Call Call { get; set; }

        public override object Visit(IVisitor visitor, object argument)
        {
            return visitor.VisitFunctionCall(this, argument);
        }
    }
}
