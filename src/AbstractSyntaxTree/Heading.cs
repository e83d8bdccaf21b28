using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// <c>procedure Name(parameters);</c> or <c>function Name(parameters) : Type;</c>.
    /// </summary>
    public class Heading : Node
    {
        public Identifier Name { get; set; }

        /// <summary>
        /// The parameters (never null, maybe empty).
        /// </summary>
        public FormalParameterSection FormalParameterSection { get; set; }

        /// <summary>
        /// The return type of a function, or null.
        /// </summary>
        public TypeDenoter OptionalReturnType { get; set; }

        /// <summary>
        /// Gets whether this is a function heading.
        /// </summary>
        public bool IsFunction
        {
            get { return this.OptionalReturnType != null; }
        }

        public override object Visit(IVisitor visitor, object argument)
        {
            return visitor.VisitHeading(this, argument);
        }
    }
}
