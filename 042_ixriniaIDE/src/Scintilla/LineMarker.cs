namespace ixrinia.Scintilla
{
    /// <summary>
    /// An instruction pointer mark on a script line: TopLevel marks the line executing now, the
    /// others the calls it was reached through.
    /// </summary>
    public class LineMarker
    {
        public LineMarker(int lineNumber, bool topLevel)
        {
            LineNumber = lineNumber;
            TopLevel = topLevel;
        }

        public int LineNumber { get; }

        public bool TopLevel { get; }
    }
}
