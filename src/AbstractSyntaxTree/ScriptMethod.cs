using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// A method script: <c>method Name; [var …] begin Call end</c>.
    /// </summary>
    public class ScriptMethod : Node
    {
        public Identifier Name { get; set; }

        /// <summary>
        /// The variables, or null.
        /// </summary>
        public VariableStructure VariableStructure { get; set; }

        public SingleCallStatementBody Body { get; set; }

        public override object Visit(IVisitor visitor, object argument)
        {
            return visitor.VisitScriptMethod(this, argument);
        }
    }
}
