using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// A number with a unit: <c>2.5 s</c>, <c>10 uL/s</c>.
    /// </summary>
    public class QuantityLiteralExpression : Expression
    {
        public Token Number { get; set; }

        public PhysicalUnit Unit { get; set; }

        public override object Visit(IVisitor visitor, object argument)
        {
            return visitor.VisitQuantityLiteralExpression(this, argument);
        }
    }
}
