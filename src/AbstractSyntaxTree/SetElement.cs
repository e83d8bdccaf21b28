using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// An element of a set: <c>[Name:] Expression</c>.
    /// </summary>
    public class SetElement : Node
    {
        public Expression Expression { get; set; }

        /// <summary>
        /// The element's name as an <see cref="EnumerationLiteralExpression"/>, or null.
        /// </summary>
        public Expression OptionalName { get; set; }

        public override object Visit(IVisitor visitor, object argument)
        {
            return visitor.VisitSetElement(this, argument);
        }
    }
}
