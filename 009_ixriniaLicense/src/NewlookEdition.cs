namespace ixrinia.License
{
    /// <summary>
    /// Edition labels shown with the version; an OEM build sets its label here.
    /// </summary>
    public static class NewlookEdition
    {
        /// <summary>
        /// Empty for the standard build, so VersionInformation writes no OEM label.
        /// </summary>
        public static string NewlookOEM { get; set; } = string.Empty;
    }
}
