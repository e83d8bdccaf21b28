// Stand-in for the GOLD parser engine's grammar symbol (GoldParser.Symbol): a terminal of the
// script language, either a fixed text (keyword or punctuation) or a token class.
using System;
using System.Collections.Generic;

namespace GoldParser
{
    public sealed class Symbol
    {
        private static readonly Dictionary<string, Symbol> fixedTexts = new Dictionary<string, Symbol>(StringComparer.OrdinalIgnoreCase);

        public static readonly Symbol Identifier = new Symbol("Identifier", false);
        public static readonly Symbol IntegerLiteral = new Symbol("IntegerLiteral", false);
        public static readonly Symbol FloatLiteral = new Symbol("FloatLiteral", false);
        public static readonly Symbol StringLiteral = new Symbol("StringLiteral", false);
        public static readonly Symbol End = new Symbol("(EOF)", false);
        public static readonly Symbol Error = new Symbol("(Error)", false);
        public static readonly Symbol CommentError = new Symbol("(Comment Error)", false);

        private readonly bool isFixedText;

        private Symbol(string name, bool isFixedText)
        {
            this.Name = name;
            this.isFixedText = isFixedText;
        }

        public string Name { get; private set; }

        /// <summary>
        /// The symbol of a keyword or punctuation text; keywords are matched ignoring case.
        /// </summary>
        public static Symbol Of(string text)
        {
            lock (fixedTexts)
            {
                Symbol symbol;
                if (!fixedTexts.TryGetValue(text, out symbol))
                {
                    symbol = new Symbol(text.ToLowerInvariant(), true);
                    fixedTexts.Add(text, symbol);
                }
                return symbol;
            }
        }

        public override string ToString()
        {
            return this.isFixedText ? "'" + this.Name + "'" : this.Name;
        }
    }
}
