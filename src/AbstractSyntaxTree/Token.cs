namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// The text of a token (a string literal's text without its quotes).
    /// </summary>
    public class Token
    {
        public Token(string text)
        {
            this.String = text;
        }

        public string String { get; private set; }
    }
}
