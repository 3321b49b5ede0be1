/*
 * Reads and writes the compatibility record as an element whose "date" and "version" attributes
 * hold the verification time and version. FromUserSettings feeds the user-settings section to the
 * XElement constructor, and ToXElement builds the element that constructor reads back.
 */
using System;
using System.Globalization;
using System.Xml.Linq;
using ixrinia.Utilities;
using DateTime = System.DateTime;

namespace ixrinia.IDE
{
    /// <summary>
    /// When the solution was last verified for compatibility, and with which product version; kept
    /// in the solution's user settings, section "CompatibilityReport". A missing section gives
    /// DateTime.MinValue and an empty version, so the reminder shows.
    /// </summary>
    public struct CompatibilityReportSettings
    {
        public CompatibilityReportSettings(DateTime dateVerified, string versionVerified)
        {
            DateVerified = dateVerified;
            // A null version is stored as an empty string.
            VersionVerified = versionVerified ?? string.Empty;
        }

        public CompatibilityReportSettings(XElement compatibilityReport)
        {
            // Both properties are given their defaults first because a struct constructor must
            // assign them all before the early return.
            DateVerified = DateTime.MinValue;
            VersionVerified = string.Empty;

            if (compatibilityReport == null)
            {
                return;
            }

            var dateAttribute = compatibilityReport.Attribute("date")?.Value;
            // A missing, blank or unparsable date leaves DateTime.MinValue, so such a record
            // counts as never verified.
            if (!string.IsNullOrWhiteSpace(dateAttribute)
                && DateTime.TryParse(dateAttribute, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
            {
                DateVerified = date;
            }

            VersionVerified = compatibilityReport.Attribute("version")?.Value ?? string.Empty;
        }

        public DateTime DateVerified { get; }

        public string VersionVerified { get; }

        public static CompatibilityReportSettings FromUserSettings(IUserSettings userSettings)
        {
            // A null userSettings or a missing section passes null, which yields the defaults.
            return new CompatibilityReportSettings(userSettings?.GetSection("CompatibilityReport"));
        }

        public XElement ToXElement()
        {
            // The date is written in the invariant round-trip "o" format, which the
            // invariant-culture TryParse in the XElement constructor parses back.
            return new XElement("CompatibilityReport",
                new XAttribute("date", DateVerified.ToString("o", CultureInfo.InvariantCulture)),
                new XAttribute("version", VersionVerified));
        }
    }
}
