using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// A formal parameter: <c>[mandatory] Name : TypeDenoter [= Expression]</c>.
    /// </summary>
    public class FormalParameterDeclaration : StorageLocationDeclaration
    {
        public bool IsMandatory { get; set; }

        /// <summary>
        /// The default value, or null.
        /// </summary>
        public Expression OptionalInitializer { get; set; }

        /// <summary>
        /// The range of the values, or null (at first the type denoter's).
        /// </summary>
        public Range OptionalRange { get; set; }

        /// <summary>
        /// The set of the values, or null (at first the type denoter's).
        /// </summary>
        public Set OptionalSet { get; set; }

        /// <summary>
        /// Gets the data type name of the parameter.
        /// </summary>
        public string DataType
        {
            get { return this.TypeDenoter.DataType; }
        }

        public override object Visit(IVisitor visitor, object argument)
        {
            return visitor.VisitFormalParameterDeclaration(this, argument);
        }
    }
}
