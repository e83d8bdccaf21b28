namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// The parser's errors; the value is the number in the error text (E005 and so on).
    /// </summary>
    public enum ParserErrorCode
    {
        InternalParserError = 1,
        GrammarTableNotLoaded = 2,
        LexicalError = 4,
        SyntaxError = 5,
        BlockCommentDelimiterMissing = 6
    }
}
