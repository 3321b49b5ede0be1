namespace ixrinia.Utilities
{
    /// <summary>
    /// A class to validate versions
    /// </summary>
    public static class VersionHelper
    {
        /// <summary>
        /// Is the version later than 10.3?
        /// </summary>
        /// <param name="version">a version</param>
        /// <returns>True if later than 10.3; otherwise false</returns>
        public static bool IsLaterThanVersion103(System.Version version)
        {
            System.Version version103 = System.Version.Parse("10.3.0.0");
            // Versions whose text starts with "0.0" also count as later. Null throws here.
            return version >= version103 || version.ToString().StartsWith("0.0");
        }

        /// <summary>
        /// Is the version earlier than 10.3?
        /// </summary>
        /// <param name="version">a version</param>
        /// <returns>True if earlier than 10.3; otherwise false</returns>
        public static bool IsEarlierThanVersion103(System.Version version)
        {
            return !IsLaterThanVersion103(version);
        }
    }
}
