namespace ixrinia.IDE
{
    /// <summary>
    /// A field (or function key) the user typed into or pressed on a screen, and how often. Two
    /// usages are the same field when their names match, or, for unnamed fields, their positions.
    /// </summary>
    public class FieldUsage
    {
        public int Row { get; set; }
        public int Column { get; set; }
        public string Name { get; set; }
        public int ID { get; set; }
        public int UsageCount { get; set; }

        public bool IsSameField(FieldUsage other)
        {
            if (!string.IsNullOrEmpty(Name) || !string.IsNullOrEmpty(other.Name))
                return Name == other.Name;
            return Row == other.Row && Column == other.Column;
        }
    }
}
