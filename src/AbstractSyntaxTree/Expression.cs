namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// An expression with its data type name and value (literals get both when parsed, the other
    /// expressions during validation and execution).
    /// </summary>
    public abstract class Expression : Node
    {
        public string DataType { get; set; }

        public object Value { get; set; }

        /// <summary>
        /// The value as script text, <c>none</c> for no value.
        /// </summary>
        public string ValueToString()
        {
            return this.Value == null ? "none" : ScriptFactory.ConvertToScriptText(this.Value);
        }
    }
}
