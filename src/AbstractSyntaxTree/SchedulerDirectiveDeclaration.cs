using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// A scheduler declaration: <c>ConditionalWash = true;</c> or <c>ExecuteOverlapped = Variable;</c>.
    /// </summary>
    public class SchedulerDirectiveDeclaration : Node
    {
        public Identifier Name { get; set; }

        /// <summary>
        /// The value: a literal, or a <see cref="VariableExpression"/>.
        /// </summary>
        public Expression Expression { get; set; }

        public override object Visit(IVisitor visitor, object argument)
        {
            return visitor.VisitSchedulerDeclaration(this, argument);
        }
    }
}
