namespace ixrinia.Repository.Interfaces
{
    /// <summary>
    /// One identification string of a screen ID: the text expected at a row and column.
    /// </summary>
    public class IdString
    {
        public short Row { get; set; }

        public short Column { get; set; }

        public string Match { get; set; } = string.Empty;
    }
}
