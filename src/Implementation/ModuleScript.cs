/*
 * Wraps a script body into a named module and exposes it as a procedure carrying that script.
 */
namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    public class ModuleScript : IProcedure
    {
        public ModuleScript(string moduleName, string script)
        {
            this.ModuleName = moduleName;
            // The body is wrapped as module, name, body, then CR LF and end; e.g. name M and body
            // x give "module M x" with "end" on the next line, while Source keeps the unwrapped
            // body.
            this.Script = new ProcedureScript()
            {
                Source = new PlainTextScriptSource(script, moduleName),
                PlainTextScript = "module " + moduleName + " " + script + "\r\nend"
            }; 
        }

        public IProcedureContext Context { get; set; }
        public string ModuleName { get; private set; }
        public string Name { get; private set; }
        public IPalScript Script { get; private set; }
    }
}
