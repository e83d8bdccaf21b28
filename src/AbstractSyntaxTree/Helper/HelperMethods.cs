namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree.Helper
{
    /// <summary>
    /// Type rules shared by validation and execution.
    /// </summary>
    public static class HelperMethods
    {
        /// <summary>
        /// Whether the expression's type may be assigned to the variable's type (see IsAssignable).
        /// </summary>
        public static bool AreAssignmentMembersCompatible(Assignment assignment)
        {
            return IsAssignable(assignment.Variable.Declaration.TypeDenoter.DataType, assignment.Expression.DataType);
        }

        /// <summary>
        /// Whether a value of the source type may be stored in the target type: the same type, an
        /// integer to a float or percentage, a float to a percentage, a plain quantity to a
        /// quantity type and back, an object or none to an object type.
        /// </summary>
        public static bool IsAssignable(string target, string source)
        {
            return target == source
                   || (source == Data.Integer && (target == Data.Float || target == Data.Percentage))
                   || (source == Data.Float && target == Data.Percentage)
                   || (source == Data.Quantity && Type.IsQuantityType(target))
                   || (target == Data.Quantity && Type.IsQuantityType(source))
                   || (Type.IsObjectType(target) && (source == Data.None || Type.IsObjectType(source)));
        }
    }
}
