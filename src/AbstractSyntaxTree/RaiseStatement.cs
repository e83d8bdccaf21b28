using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// <c>raise ExceptionName ["message"]</c>.
    /// </summary>
    public class RaiseStatement : Statement
    {
        public Identifier Identifier { get; set; }

        /// <summary>
        /// The message, or null.
        /// </summary>
        public Token Message { get; set; }

        public override object Visit(IVisitor visitor, object argument)
        {
            return visitor.VisitRaiseStatement(this, argument);
        }
    }
}
