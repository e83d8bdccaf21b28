using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// The unit symbol of a quantity literal, e.g. <c>uL/s</c>.
    /// </summary>
    public class PhysicalUnit : Node
    {
        public string Symbol { get; set; }

        public override string String
        {
            get { return this.Symbol; }
        }

        public override object Visit(IVisitor visitor, object argument)
        {
            return visitor.VisitPhysicalUnit(this, argument);
        }
    }
}
