/*
 * Models a name as a node wrapping its token; String returns the token text directly instead of
 * printing through PrinterVisitor as Node does.
 */
using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// A name.
    /// </summary>
    public class Identifier : Node
    {
        public Token Token { get; set; }

        public override string String
        {
            get { return this.Token.String; }
        }

        public override object Visit(IVisitor visitor, object argument)
        {
            return visitor.VisitIdentifier(this, argument);
        }
    }
}
