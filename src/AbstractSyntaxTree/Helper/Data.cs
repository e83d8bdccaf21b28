/*
 * Defines the data type names that expressions carry in their DataType string; type rules such as
 * HelperMethods.IsAssignable compare them by plain string equality.
 */
namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree.Helper
{
    /// <summary>
    /// The data type names of script values.
    /// </summary>
    public static class Data
    {
        public const string Boolean = "Boolean";
        public const string DataType = "DataType";
        public const string Enumeration = "Enumeration";
        public const string Error = "Error";
        public const string Float = "Float";
        /// <summary>
        /// IsAssignable lets an Integer go into a Float or Percentage target, so these names must
        /// match exactly.
        /// </summary>
        public const string Integer = "Integer";
        /// <summary>
        /// IsAssignable accepts a None source for any object type target.
        /// </summary>
        public const string None = "None";
        public const string Percentage = "Percentage";
        public const string Quantity = "Quantity";
        public const string Set = "Set";
        public const string String = "String";
        public const string Unknown = "Unknown";
        public const string Vector = "Vector";
    }
}
