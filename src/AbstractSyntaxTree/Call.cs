using Telbezo.Palplus.PalPlusApi;
using System.Linq;
using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// A call of an activity, procedure, function or built-in: <c>Name(arguments)</c>.
    /// </summary>
    public class Call : Statement
    {
        public Identifier Identifier { get; set; }

        public ListNode<Argument> Arguments { get; set; }

        /// <summary>
        /// Set when the name is one of the <see cref="OverlapToken"/> names, otherwise null.
        /// </summary>
        public OverlapInfo OverlapInfo { get; set; }

        /// <summary>
        /// What the call is bound to (set by validation).
        /// </summary>
        public CallType Type { get; set; }

        /// <summary>
        /// The called procedure or function (set by validation).
        /// </summary>
        public ProcedureDeclaration ProcedureDeclaration { get; set; }

        public object ReturnValue { get; set; }

        public string ReturnDataType { get; set; }

        public IActivityDescriptionData ActivityDescription { get; set; }

        /// <summary>
        /// The argument for the named parameter, or null.
        /// </summary>
        public Argument GetArgument(string parameterName)
        {
            return this.Arguments.List.FirstOrDefault(a => a.ParameterName != null && a.ParameterName.String == parameterName);
        }

        public override object Visit(IVisitor visitor, object argument)
        {
            return visitor.VisitCall(this, argument);
        }
    }
}
