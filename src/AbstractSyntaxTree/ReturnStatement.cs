/*
 * Holds the expression that follows return, which the parser requires, and hands the node to the
 * visitor's return-statement method.
 */
using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// <c>return Expression</c>.
    /// </summary>
    public class ReturnStatement : Statement
    {
        public Expression Expression { get; set; }

        public override object Visit(IVisitor visitor, object argument)
        {
            return visitor.VisitReturnStatement(this, argument);
        }
    }
}
