namespace ixrinia.Database
{
    /// <summary>
    /// Move targets. These equal the DBMOVE_ constants.
    /// </summary>
    public enum DBMoveOption
    {
        BOF = 1,
        EOF,
        FIRST = 3,
        LAST,
        NEXT,
        PREVIOUS = 6
    }
}
