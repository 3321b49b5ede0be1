namespace ixrinia.Utilities
{
    /// <summary>
    /// Represents information about a codepage, specifically an IBM EBCDIC codepage.
    /// </summary>
    public class Codepage
    {
        /// <summary>
        /// Initializes an instance of the Codepage class.
        /// </summary>
        public Codepage(string displayName, int id)
        {
            // CodePageList builds these from the GetECPDesc text and the CCSID. ToString returns
            // the name, so controls that show the object display it.
            DisplayName = displayName;
            Id = id;
        }

        /// <summary>
        /// Gets the display name for the codepage.
        /// </summary>
        public string DisplayName { get; private set; }

        /// <summary>
        /// Gets the codepage ID (e.g., 37 for CCSID-37).
        /// </summary>
        public int Id { get; private set; }

        /// <summary>
        /// Gets the string representation of this instance.
        /// </summary>
        /// <remarks>This is the same as the DisplayName.</remarks>
        /// <returns></returns>
        public override string ToString()
        {
            return DisplayName;
        }
    }
}
