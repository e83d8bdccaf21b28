/*
 * Checks that ScriptCache keeps one entry per hash. Each AddOrUpdate overload fills its own field
 * of that entry: text, source or parse data. A later text replaces the earlier one, and Add
 * rejects a hash that is already present.
 */
using System;
using Telbezo.Palplus.SampleLibrary.Implementation;
using Xunit;

namespace Telbezo.Palplus.SampleLibrary.Tests
{
    public class ScriptCacheTests
    {
        [Fact]
        public void AddOrUpdateFillsTheOneEntryOfAHash()
        {
            var cache = new ScriptCache();
            var source = new PlainTextScriptSource("program P; begin end", "P");
            var ast = new ParseData();

            cache.AddOrUpdate("h1", "program P; begin end");
            cache.AddOrUpdate("h1", source);
            cache.AddOrUpdate("h1", ast);
            // This replaces only the text. The tuple assertion below shows that the source and the
            // parse data stored earlier stay in place.
            cache.AddOrUpdate("h1", "program Q; begin end");

            Assert.True(cache.Contains("h1"));
            Assert.False(cache.Contains("h2"));
            Assert.False(cache.Get("h2", out _));
            Assert.True(cache.Get("h1", out CachedScript entry));
            Assert.Equal(("program Q; begin end", source, ast), (entry.PlainTextScript, entry.ScriptSource, entry.Ast));
            Assert.Throws<ArgumentException>(() => cache.Add(new CachedScript("h1")));
        }
    }
}
