using System.Collections.Generic;

namespace ixrinia.Repository.Interfaces
{
    /// <summary>
    /// A rule that applies to a list of locales (LCIDs).
    /// </summary>
    public interface ILocales
    {
        IList<uint> Locales { get; }

        bool SupportsLocale(uint lcid);

        /// <summary>
        /// The locales as display text.
        /// </summary>
        string ToString();
    }
}
