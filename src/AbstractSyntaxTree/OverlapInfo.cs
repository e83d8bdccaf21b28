namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// Marks a call of one of the <see cref="OverlapToken"/> names.
    /// </summary>
    public class OverlapInfo
    {
        public OverlapInfo(OverlapToken overlapToken)
        {
            this.OverlapToken = overlapToken;
        }

        public OverlapToken OverlapToken { get; private set; }
    }
}
