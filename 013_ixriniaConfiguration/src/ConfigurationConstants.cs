namespace ixrinia.Configuration
{
    public static class ConfigurationConstants
    {
        /// <summary>
        /// Emulator font as size.name[.bold][.italic][.underline].
        /// </summary>
        public const string FontDefault = "10.Courier New";
    }
}
