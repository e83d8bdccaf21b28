using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// A type: <c>Name [range Low .. High] [set (elements)]</c>.
    /// </summary>
    public class TypeDenoter : Node
    {
        public Identifier Name { get; set; }

        /// <summary>
        /// The data type name (at first the written name; a validator may resolve it).
        /// </summary>
        public string DataType { get; set; }

        public Range OptionalRange { get; set; }

        public Set OptionalSet { get; set; }

        public override object Visit(IVisitor visitor, object argument)
        {
            return visitor.VisitTypeDenoter(this, argument);
        }
    }
}
