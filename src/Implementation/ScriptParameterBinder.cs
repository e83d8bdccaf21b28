using System.Linq;
using Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree;

namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    /// <summary>
    /// Hands a sample's method and sample-list parameter values to the program's variables of the
    /// same name, before the validated script is timed or run. A parameter without a value leaves
    /// the variable's own initial value.
    /// </summary>
    internal static class ScriptParameterBinder
    {
        public static void Bind(SampleScript script, ISampleContext context)
        {
            var program = script.ParsedScript.SyntaxTree.Root as Program;
            if (program == null || program.DeclarationSection == null || program.DeclarationSection.VariableDeclarationSection == null)
            {
                return;
            }

            var parameters = script.MethodParameters.Concat(script.SampleListParameters).ToList();
            var declarations = program.DeclarationSection.VariableDeclarationSection.VariableDeclarationGroups.List
                .SelectMany(group => group.VariableDeclarations.List);
            foreach (var declaration in declarations)
            {
                var parameter = parameters.FirstOrDefault(p => p.Name == declaration.Name.String);
                if (parameter != null && parameter.Value != null)
                {
                    declaration.Value = parameter.Value;
                    context.Environment.SetValue(declaration.QualifiedName, parameter.Value);
                }
            }
        }
    }
}
