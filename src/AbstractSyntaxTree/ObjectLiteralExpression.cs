using Telbezo.Palplus.PalPlusApi;
using Telbezo.Palplus.Base.ParameterFramework;
using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// A machine object reference <c>@Name</c> or <c>@"Name"</c>, or <c>none</c> (no name).
    /// </summary>
    public class ObjectLiteralExpression : Expression
    {
        /// <summary>
        /// The object name, or null for <c>none</c>.
        /// </summary>
        public Token Name { get; set; }

        public bool IsObjectParameter { get; set; }

        public IParameterDescription ObjectParameterDescription { get; set; }

        public IMachineObjectData ObjectData { get; set; }

        public override object Visit(IVisitor visitor, object argument)
        {
            return visitor.VisitObjectLiteralExpression(this, argument);
        }
    }
}
