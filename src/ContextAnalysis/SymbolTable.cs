using System;
using System.Collections.Generic;
using Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree;

namespace Telbezo.Palplus.SampleLibrary.ContextAnalysis
{
    /// <summary>
    /// The nested scopes of a script: each declaration node under its name. A name is found in
    /// the innermost scope that declares it; names are case sensitive.
    /// </summary>
    public class SymbolTable
    {
        private readonly List<Dictionary<string, Node>> scopes = new List<Dictionary<string, Node>>();

        public void Open()
        {
            this.scopes.Add(new Dictionary<string, Node>(StringComparer.Ordinal));
        }

        public void Close()
        {
            this.scopes.RemoveAt(this.scopes.Count - 1);
        }

        /// <summary>Declares the name in the innermost scope; false when that scope has it already.</summary>
        public bool Declare(string name, Node declaration)
        {
            Dictionary<string, Node> scope = this.scopes[this.scopes.Count - 1];
            if (scope.ContainsKey(name))
            {
                return false;
            }
            scope.Add(name, declaration);
            return true;
        }

        /// <summary>The declaration the name refers to, or null.</summary>
        public Node Lookup(string name)
        {
            for (int i = this.scopes.Count - 1; i >= 0; i--)
            {
                Node declaration;
                if (this.scopes[i].TryGetValue(name, out declaration))
                {
                    return declaration;
                }
            }
            return null;
        }
    }
}
