namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree.Helper
{
    /// <summary>
    /// Type rules shared by validation and execution.
    /// </summary>
    public static class HelperMethods
    {
        /// <summary>
        /// Whether the expression's type may be assigned to the variable's type: the same type, an
        /// integer to a float or percentage, a float to a percentage, a plain quantity to a
        /// quantity type, an object or none to an object type.
        /// </summary>
        public static bool AreAssignmentMembersCompatible(Assignment assignment)
        {
            string target = assignment.Variable.Declaration.TypeDenoter.DataType;
            string source = assignment.Expression.DataType;
            return target == source
                   || (source == Data.Integer && (target == Data.Float || target == Data.Percentage))
                   || (source == Data.Float && target == Data.Percentage)
                   || (source == Data.Quantity && Type.IsQuantityType(target))
                   || (Type.IsObjectType(target) && (source == Data.None || Type.IsObjectType(source)));
        }
    }
}
