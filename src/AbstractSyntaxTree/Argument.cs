using System;
using System.Globalization;
using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// An argument of a call: <c>Name = Expression</c> or a positional <c>Expression</c>.
    /// </summary>
    public class Argument : Node
    {
        private readonly bool isNamed;

        public Argument(Identifier parameterName, Expression argumentExpression)
        {
            this.isNamed = parameterName != null;
            this.ParameterName = parameterName;
            this.ArgumentExpression = argumentExpression;
        }

        /// <summary>
        /// The parameter's name: as written, or for a positional argument set by validation.
        /// </summary>
        public Identifier ParameterName { get; set; }

        public Expression ArgumentExpression { get; set; }

        /// <summary>
        /// The procedure parameter the argument is bound to (set by validation).
        /// </summary>
        public FormalParameterDeclaration Parameter { get; set; }

        /// <summary>
        /// Whether the text names the parameter.
        /// </summary>
        public bool IsNamedArgument()
        {
            return this.isNamed;
        }

        public int GetIntValue()
        {
            return Convert.ToInt32(this.ArgumentExpression.Value, CultureInfo.InvariantCulture);
        }

        public override object Visit(IVisitor visitor, object argument)
        {
            return visitor.VisitArgument(this, argument);
        }
    }
}
