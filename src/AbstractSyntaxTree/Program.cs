using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// A program script: <c>program Name [: Type]; declarations begin … end</c>.
    /// </summary>
    public class Program : Node
    {
        public Identifier Name { get; set; }

        /// <summary>
        /// The declared return type, or null.
        /// </summary>
        public TypeDenoter TypeDenoter { get; set; }

        /// <summary>
        /// The declarations, or null.
        /// </summary>
        public DeclarationSection DeclarationSection { get; set; }

        public StatementBody StatementBody { get; set; }

        /// <summary>
        /// Gets whether the program declares a return type and so must end with a return statement.
        /// </summary>
        public bool IsFunctionProcedure
        {
            get { return this.TypeDenoter != null; }
        }

        public override object Visit(IVisitor visitor, object argument)
        {
            return visitor.VisitProgram(this, argument);
        }
    }
}
