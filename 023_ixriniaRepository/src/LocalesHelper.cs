using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ixrinia.Repository
{
    /// <summary>
    /// Locale IDs (LCIDs) of the repository's rules and forms, built as Windows builds them: the
    /// low 16 bits are the language ID, whose low 10 bits are the primary language and whose top
    /// 6 bits are the sublanguage. A neutral (zero) primary language or sublanguage stands for all
    /// of them.
    /// </summary>
    public static class LocalesHelper
    {
        public const ushort LANG_ALL = 0;
        public const ushort SUBLANG_ALL = 0;
        public const uint LOCALE_ALL = 0;

        public static ushort PrimaryLanguageID(ushort languageID) => (ushort)(languageID & 0x3ff);

        public static ushort SubLanguageID(ushort languageID) => (ushort)(languageID >> 10);

        public static ushort MakeLanguageID(ushort primaryLanguage, ushort subLanguage) => (ushort)((subLanguage << 10) | primaryLanguage);

        /// <summary>
        /// The locale of a language ID, with the default sort order.
        /// </summary>
        public static uint MakeLCIDFromLanguageID(ushort languageID) => languageID;

        /// <summary>
        /// The locale of the current user, which new rules and forms start with.
        /// </summary>
        public static uint MakeLCID() => MakeLCIDFromLanguageID((ushort)CultureInfo.CurrentCulture.LCID);

        /// <summary>
        /// True when a rule set up for the locale setupLCID applies to lcid: the languages are
        /// compared, and a neutral part on either side matches any.
        /// </summary>
        public static bool SupportsLocale(uint lcid, uint setupLCID)
        {
            var primary = PrimaryLanguageID((ushort)lcid);
            var sub = SubLanguageID((ushort)lcid);
            var setupPrimary = PrimaryLanguageID((ushort)setupLCID);
            var setupSub = SubLanguageID((ushort)setupLCID);

            return (primary == LANG_ALL || setupPrimary == LANG_ALL || primary == setupPrimary) &&
                   (sub == SUBLANG_ALL || setupSub == SUBLANG_ALL || sub == setupSub);
        }

        /// <summary>
        /// True when any of the locales a rule is set up for applies to lcid.
        /// </summary>
        public static bool SupportsLocale(this uint lcid, IEnumerable<uint> locales)
        {
            return locales.Any(setupLCID => SupportsLocale(lcid, setupLCID));
        }
    }
}
