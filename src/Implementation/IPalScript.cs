namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    /// <summary>A script's text and, once parsed, its syntax tree.</summary>
    public interface IPalScript
    {
        string PlainTextScript { get; set; }
        ParseData ParsedScript { get; }
        bool IsParsed { get; }
        string InvalidReason { set; }
    }
}
