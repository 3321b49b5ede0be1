namespace ixrinia.Utilities
{
    using System.Linq;
    using System.Windows;
    using System.Xaml;
    using System.Xml.Schema;

    /// <summary>
    /// Extension methods for <see cref="ISupportsTitlePrefix"/>.
    /// </summary>
    public static class SupportsTitlePrefixExtensions
    {
        #region Methods

        /// <summary>
        /// Derive a title for a window from a title prefix.
        /// </summary>
        /// <param name="supportsTitlePrefix">The <see cref="ISupportsTitlePrefix"/> to derive the title from.</param>
        /// <param name="originalTitle">The original window title.</param>
        /// <returns>The original title with <paramref name="supportsTitlePrefix"/> prepended to it.</returns>
        public static string DeriveTitleWithPrefix(this ISupportsTitlePrefix supportsTitlePrefix,
                                                   string originalTitle)
        {
            // The prefix and title are joined by one space, e.g. prefix "[Test]" and title
            // "Orders" give "[Test] Orders". A null or empty prefix returns the title unchanged.
            return string.IsNullOrEmpty(supportsTitlePrefix.TitlePrefix)
                ? originalTitle
                : $"{supportsTitlePrefix.TitlePrefix} {originalTitle}";
        }

        #endregion Methods
    }
}
