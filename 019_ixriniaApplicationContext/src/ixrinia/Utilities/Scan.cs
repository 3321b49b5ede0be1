namespace ixrinia.Utilities
{
    /// <summary>
    /// Reads entries of a list written as text with ';' between the entries, such as the Choices
    /// "Y;N;?" of a check box.
    /// </summary>
    public static class Scan
    {
        /// <summary>
        /// The entry at the zero-based index, or an empty string when the list is shorter.
        /// </summary>
        public static string ForValue(string list, int index)
        {
            var entries = (list ?? string.Empty).Split(';');
            return index >= 0 && index < entries.Length ? entries[index] : string.Empty;
        }
    }
}
