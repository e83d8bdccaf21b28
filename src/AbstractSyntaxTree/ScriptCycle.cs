using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// A cycle script: <c>cycle Name; declarations begin … end</c>.
    /// </summary>
    public class ScriptCycle : Node
    {
        public Identifier Name { get; set; }

        public CycleBody CycleBody { get; set; }

        public override object Visit(IVisitor visitor, object argument)
        {
            return visitor.VisitScriptCycle(this, argument);
        }
    }
}
