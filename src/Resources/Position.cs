/*
 * Pairs a reserved position index with the scope that reserved it. The index is fixed once
 * constructed, while the scope can be reassigned.
 */
namespace Telbezo.Palplus.SampleLibrary.Resources
{
    public class Position
    {
        public Position(string scope, int index)
        {
            this.Scope = scope;
            this.Index = index;
        }

        public string Scope { get; set; }

        public int Index { get; private set; }
    }
}
