namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Implements a thread safe cache for parsed scripts.
    /// </summary>
    public class ScriptCache : IScriptCache
    {
        /// <summary>
        /// Flag if instance is already in disposed state
        /// </summary>
        private bool isDisposed;

        /// <summary>
        /// The cache of parsed scripts.
        /// </summary>
        private readonly Dictionary<string, ICachedScript> cache = new Dictionary<string, ICachedScript>();

        /// <summary>
        /// Determines whether the specified script hash is created.
        /// </summary>
        /// <param name="scriptHash">The script hash.</param>
        /// <returns><c>True</c> if the script was cached; <c>false</c> otherwise.</returns>
        public bool Contains(string scriptHash)
        {
            // The lock object is static, so one lock serializes access across all cache instances.
            lock (syncObject)
            {
                return this.cache.ContainsKey(scriptHash);
            }
        }

        /// <summary>
        /// Gets a cached script by its hash.
        /// </summary>
        /// <param name="scriptHash">The hash.</param>
        /// <param name="entry">The cache entry [out].</param>
        /// <returns><c>True</c> if the script was already cached; <c>false</c> otherwise.</returns>
        public bool Get(string scriptHash, out CachedScript entry)
        {
            // Entries are cast to CachedScript, so an ICachedScript of another type added through
            // Add makes this throw InvalidCastException.
            lock (syncObject)
            {
                entry = null;

                if (this.cache.TryGetValue(scriptHash, out ICachedScript cachedEntry))
                {
                    entry = (CachedScript)cachedEntry;
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Adds a script-source instance to the cache.
        /// </summary>
        /// <param name="script">The script containing the source site information.</param>
        public void Add(ICachedScript script)
        {
            lock (syncObject)
            {
                // A hash that is already cached throws ArgumentException, and a null hash throws
                // ArgumentNullException.
                this.cache.Add(script.HashValue, script);
            }
        }

        /// <summary>
        /// Checks if the script is already cached and adds it if it was not yet represented.
        /// </summary>
        /// <param name="scriptHash">The hash of the script.</param>
        /// <param name="plaintextScript">The plain text representation of the script.</param>
        public void AddOrUpdate(string scriptHash, string plaintextScript)
        {
            // The lock is reentrant, so calling Get and Add while holding it does not deadlock.
            // Only the plain text is replaced, the entry's other fields are kept, and a new entry
            // holds just this field.
            lock (syncObject)
            {
                if (this.Get(scriptHash, out CachedScript entry))
                {
                    entry.PlainTextScript = plaintextScript;
                }
                else
                {
                    entry = new CachedScript(scriptHash)
                    {
                        PlainTextScript = plaintextScript
                    };

                    this.Add(entry);
                }
            }
        }

        /// <summary>
        /// Updates or adds a <see cref="IScriptSource"/> instance. The <paramref name="scriptSource"/>parameter will be stored
        /// in the cached script entry under the <paramref name="scriptHash"/>. If there is no entry corresponding to the hash,
        /// a new cache entry will be created containing only the <paramref name="scriptSource"/>.
        /// </summary>
        /// <param name="scriptHash">The script hash.</param>
        /// <param name="scriptSource">The script containing the source site information.</param>
        public void AddOrUpdate(string scriptHash, IScriptSource scriptSource)
        {
            // Only the script source is replaced. A new entry holds nothing else.
            lock (syncObject)
            {
                if (this.Get(scriptHash, out CachedScript entry))
                {
                    entry.ScriptSource = scriptSource;
                }
                else
                {
                    entry = new CachedScript(scriptHash)
                    {
                        ScriptSource = scriptSource
                    };

                    this.Add(entry);
                }
            }
        }

        /// <summary>
        /// Checks if the script with
        /// <paramref name="scriptHash" /> is already cached and adds it if not.
        /// </summary>
        /// <param name="scriptHash">The script hash.</param>
        /// <param name="ast">The ast of the script-source.</param>
        public void AddOrUpdate(string scriptHash, ParseData ast)
        {
            // Only the parse data is replaced. A new entry holds nothing else.
            lock (syncObject)
            {
                if (this.Get(scriptHash, out CachedScript entry))
                {
                    entry.Ast = ast;
                }
                else
                {
                    entry = new CachedScript(scriptHash)
                    {
                        Ast = ast
                    };

                    this.Add(entry);
                }
            }
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged resources and optionally managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        private void Dispose(bool disposing)
        {
            if (this.isDisposed)
            {
                return;
            }

            // The disposed flag is set in finally, so an exception during Clear still marks the
            // instance as disposed.
            try
            {
                if (disposing)
                {
                    this.cache?.Clear();
                }
            }
            finally
            {
                this.isDisposed = true;
            }
        }

        /// <summary>
        /// The sync object.
        /// </summary>
        private static readonly Object syncObject = new Object();
    }
}
