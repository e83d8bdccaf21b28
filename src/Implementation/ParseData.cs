/*
 * Holds a parsed syntax tree together with parse and validation flags, and owns the tree: the
 * first Dispose disposes it and blocks further access.
 */
using Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree;
using System;

namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    public class ParseData : IDisposable
    {
        private ISyntaxTree syntaxTree;
        private bool isDisposed;

        public ISyntaxTree SyntaxTree
        {
            get
            {
                if (isDisposed)
                {
                    // Access after Dispose throws, so a replaced instance must not be used any
                    // longer.
                    throw new ObjectDisposedException("syntaxTree");
                }
                return syntaxTree;
            }
            internal set
            {
                syntaxTree = value;
            }
        }
        
        public bool IsParsed { get; internal set;} 
        
        public bool IsValidated { get; set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Repeated calls do nothing; the tree is disposed only on the first call.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                if (disposing && syntaxTree != null)
                {
                    syntaxTree.Dispose();
                    syntaxTree = null;
                }

                isDisposed = true;
            }
        }
    }
}
