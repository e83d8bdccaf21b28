using System.Collections.Generic;
using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// A scheduler directive: <c>$WashIsRequired</c>.
    /// </summary>
    public class SchedulerDirectiveLiteralExpression : Expression
    {
        /// <summary>
        /// The dotted names after <c>$</c>.
        /// </summary>
        public IList<Identifier> Literal { get; set; }

        public override object Visit(IVisitor visitor, object argument)
        {
            return visitor.VisitSchedulerDirectiveLiteralExpression(this, argument);
        }
    }
}
