namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    /// <summary>A parameter value as a script receives it.</summary>
    internal sealed class ScriptParameter : IScriptParameter
    {
        public ScriptParameter(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public object Value { get; private set; }
    }
}
