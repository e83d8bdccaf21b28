namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    /// <summary>What a script returns: nothing, or a value of a script type.</summary>
    public sealed class ScriptReturnValueType
    {
        /// <summary>The script returns nothing.</summary>
        public static readonly ScriptReturnValueType None = new ScriptReturnValueType(null);

        private ScriptReturnValueType(string baseType)
        {
            BaseType = baseType;
        }

        /// <summary>The script type name of the returned value; null for <see cref="None"/>.</summary>
        public string BaseType { get; private set; }

        public static ScriptReturnValueType Create(string baseType)
        {
            return new ScriptReturnValueType(baseType);
        }
    }
}
