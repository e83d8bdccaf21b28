/*
 * Models an assignment statement as a target variable and the expression whose value is stored in
 * it.
 */
using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// <c>Variable := Expression</c>.
    /// </summary>
    public class Assignment : Statement
    {
        public Variable Variable { get; set; }

        /// <summary>
        /// HelperMethods.IsAssignable checks its DataType against the variable's declared type.
        /// </summary>
        public Expression Expression { get; set; }

        public override object Visit(IVisitor visitor, object argument)
        {
            return visitor.VisitAssignement(this, argument);
        }
    }
}
