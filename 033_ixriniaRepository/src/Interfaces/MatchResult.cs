namespace ixrinia.Repository.Interfaces
{
    /// <summary>
    /// Result of matching a screen ID against a presentation space; Offset is the cell offset
    /// of the match, -1 when nothing matched.
    /// </summary>
    public struct MatchResult
    {
        public MatchResult(bool matched, int offset)
        {
            Matched = matched;
            Offset = offset;
        }

        public bool Matched { get; }

        public int Offset { get; }
    }
}
