// Stand-in for the GOLD parser engine (GoldParser.Parser) that ErrorLogger names. Its compiled
// grammar tables do not exist, so this is the scanner and token driver only: it splits the script
// text into tokens (the caller's keywords and punctuation, identifiers, integer, float and string
// literals; // line comments and (* *) block comments are skipped), tells the current token's
// text and place (lines and columns count from 1), and collects the symbols that the caller's
// grammar tried at the current token, which a syntax error reports as the expected tokens.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GoldParser
{
    public sealed class Parser
    {
        private readonly List<Token> tokens = new List<Token>();
        private readonly List<Symbol> expected = new List<Symbol>();
        private int index;

        public Parser(TextReader source, IEnumerable<string> keywords, IEnumerable<string> punctuation)
        {
            this.Scan(source.ReadToEnd(),
                      new HashSet<string>(keywords, StringComparer.OrdinalIgnoreCase),
                      punctuation.OrderByDescending(p => p.Length).ToArray());
        }

        public Symbol TokenSymbol
        {
            get { return this.tokens[this.index].Symbol; }
        }

        public string TokenText
        {
            get { return this.tokens[this.index].Text; }
        }

        public int TokenLineNumber
        {
            get { return this.tokens[this.index].Line; }
        }

        public int TokenLinePosition
        {
            get { return this.tokens[this.index].Column; }
        }

        public int TokenLength
        {
            get { return this.tokens[this.index].Symbol == Symbol.End ? 0 : this.tokens[this.index].Text.Length; }
        }

        /// <summary>
        /// The symbol of the token the given count after the current one (the last token past the end).
        /// </summary>
        public Symbol PeekSymbol(int ahead)
        {
            return this.tokens[Math.Min(this.index + ahead, this.tokens.Count - 1)].Symbol;
        }

        /// <summary>
        /// Whether the current token is the symbol; if not, the symbol counts as expected here.
        /// </summary>
        public bool Check(Symbol symbol)
        {
            if (this.TokenSymbol == symbol)
            {
                return true;
            }
            if (!this.expected.Contains(symbol))
            {
                this.expected.Add(symbol);
            }
            return false;
        }

        /// <summary>
        /// Moves to the next token; the last token (end of text or a scan error) is never left.
        /// </summary>
        public void Advance()
        {
            if (this.index < this.tokens.Count - 1)
            {
                this.index++;
            }
            this.expected.Clear();
        }

        public Symbol[] GetExpectedTokens()
        {
            return this.expected.ToArray();
        }

        private void Scan(string text, HashSet<string> keywords, string[] punctuation)
        {
            int line = 1, lineStart = 0, i = 0;
            while (true)
            {
                if (i < text.Length && char.IsWhiteSpace(text[i]))
                {
                    if (text[i] == '\n')
                    {
                        line++;
                        lineStart = i + 1;
                    }
                    i++;
                    continue;
                }
                // The comment forms are fixed here as // and (* *), unlike the GOLD engine, where
                // the grammar defines its comment syntax and the compiled tables carry it.
                if (string.CompareOrdinal(text, i, "//", 0, 2) == 0)
                {
                    while (i < text.Length && text[i] != '\n')
                    {
                        i++;
                    }
                    continue;
                }
                int start = i;
                if (string.CompareOrdinal(text, i, "(*", 0, 2) == 0)
                {
                    int end = text.IndexOf("*)", i + 2, StringComparison.Ordinal);
                    if (end < 0)
                    {
                        this.tokens.Add(new Token(Symbol.CommentError, "(*", line, start - lineStart + 1));
                        return;
                    }
                    for (; i < end + 2; i++)
                    {
                        if (text[i] == '\n')
                        {
                            line++;
                            lineStart = i + 1;
                        }
                    }
                    continue;
                }
                if (i >= text.Length)
                {
                    this.tokens.Add(new Token(Symbol.End, "(EOF)", line, i - lineStart + 1));
                    return;
                }

                Symbol symbol;
                char c = text[i];
                if (char.IsLetter(c) || c == '_')
                {
                    while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_'))
                    {
                        i++;
                    }
                    string word = text.Substring(start, i - start);
                    symbol = keywords.Contains(word) ? Symbol.Of(word) : Symbol.Identifier;
                }
                else if (IsDigit(text, i))
                {
                    symbol = Symbol.IntegerLiteral;
                    i = SkipDigits(text, i);
                    if (i < text.Length && text[i] == '.' && IsDigit(text, i + 1))
                    {
                        symbol = Symbol.FloatLiteral;
                        i = SkipDigits(text, i + 1);
                    }
                    if (i < text.Length && (text[i] == 'e' || text[i] == 'E'))
                    {
                        int exponent = i + 1 < text.Length && (text[i + 1] == '+' || text[i + 1] == '-') ? i + 2 : i + 1;
                        if (IsDigit(text, exponent))
                        {
                            symbol = Symbol.FloatLiteral;
                            i = SkipDigits(text, exponent);
                        }
                    }
                }
                else if (c == '"')
                {
                    i++;
                    while (i < text.Length && text[i] != '"' && text[i] != '\n' && text[i] != '\r')
                    {
                        i++;
                    }
                    symbol = i < text.Length && text[i++] == '"' ? Symbol.StringLiteral : Symbol.Error;
                }
                else
                {
                    string match = punctuation.FirstOrDefault(p => string.CompareOrdinal(text, i, p, 0, p.Length) == 0);
                    i += match == null ? 1 : match.Length;
                    symbol = match == null ? Symbol.Error : Symbol.Of(match);
                }

                this.tokens.Add(new Token(symbol, text.Substring(start, i - start).TrimEnd('\r', '\n'), line, start - lineStart + 1));
                if (symbol == Symbol.Error)
                {
                    return;
                }
            }
        }

        private static bool IsDigit(string text, int i)
        {
            return i < text.Length && text[i] >= '0' && text[i] <= '9';
        }

        private static int SkipDigits(string text, int i)
        {
            while (IsDigit(text, i))
            {
                i++;
            }
            return i;
        }

        private sealed class Token
        {
            public Token(Symbol symbol, string text, int line, int column)
            {
                this.Symbol = symbol;
                this.Text = text;
                this.Line = line;
                this.Column = column;
            }

            public Symbol Symbol { get; private set; }
            public string Text { get; private set; }
            public int Line { get; private set; }
            public int Column { get; private set; }
        }
    }
}
