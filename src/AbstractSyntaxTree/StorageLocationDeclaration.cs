using Telbezo.Palplus.SampleLibrary.Implementation;
namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// A declared name that holds a value: constant, variable or formal parameter.
    /// </summary>
    public abstract class StorageLocationDeclaration : Node
    {
        private string qualifiedName;

        public Identifier Name { get; set; }

        /// <summary>
        /// The declared type, or null where the text gives none.
        /// </summary>
        public TypeDenoter TypeDenoter { get; set; }

        public object Value { get; set; }

        public IScriptParameterDescription Description { get; set; }

        /// <summary>
        /// The name the environment knows the value by; the declared name until set.
        /// </summary>
        public string QualifiedName
        {
            get { return this.qualifiedName ?? this.Name.String; }
            set { this.qualifiedName = value; }
        }
    }
}
