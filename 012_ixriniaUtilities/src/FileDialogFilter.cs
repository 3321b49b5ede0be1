namespace ixrinia.Utilities
{
    /// <summary>
    /// Represents a filter for a file dialog using <see cref="IFileDialogService"/>.
    /// </summary>
    public struct FileDialogFilter
    {
        #region Fields

        /// <summary>
        /// The filter specification.
        /// </summary>
        public string Extension {  get; }

        /// <summary>
        /// Display for the filtered file extension.
        /// </summary>
        public string Display { get; }

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Creates an instance of <see cref="FileDialogFilter"/>.
        /// </summary>
        /// <param name="display">Display for the filtered file extension.</param>
        /// <param name="extension">The filter specification.</param>
        public FileDialogFilter(string display, string extension)
        {
            // No validation is done. A default instance of this struct carries null for both
            // values.
            Display = display;
            Extension = extension;
        }

        #endregion Constructors
    }
}
