using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// The name of an enumeration literal or of a set element.
    /// </summary>
    public class EnumerationLiteral : Node
    {
        public Token Token { get; set; }

        public override string String
        {
            get { return this.Token.String; }
        }

        public override object Visit(IVisitor visitor, object argument)
        {
            return visitor.VisitEnumerationLiteral(this, argument);
        }
    }
}
