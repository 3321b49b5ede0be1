/*
 * An immutable record of the last update notification: when it was shown, for which version, and
 * whether the user chose to skip that version. It is read from and written to a "ProductUpdates"
 * element with "date", "version" and "skip" attributes. A missing element or attribute leaves the
 * defaults: the minimum date, an empty version and no skip.
 */
using ixrinia.Resources;
using ixrinia.Utilities;
using System;
using System.Xml.Linq;
using DateTime = System.DateTime;

namespace ixrinia.IDE
{
    public struct ProductUpdaterSettings
    {
        public ProductUpdaterSettings(XElement productUpdates)
        {
            // A struct constructor must assign every property before it returns, and that includes
            // the early return for a null element.
            DateNotified = new DateTime();
            NotifiedVersion = string.Empty;
            SkipThisVersion = false;

            if(productUpdates == null)
            {
                return;
            }

            var dateAttribute = productUpdates.Attribute("date")?.Value;

            if (!string.IsNullOrWhiteSpace(dateAttribute))
            {
                // DateTime.Parse uses the current culture and throws on text it cannot read.
                DateNotified = DateTime.Parse(dateAttribute);
            }

            var versionAttribute = productUpdates.Attribute("version")?.Value;

            if(versionAttribute != null)
            {
                NotifiedVersion = versionAttribute;
            }

            var skipAttribute = productUpdates.Attribute("skip")?.Value;

            if(skipAttribute != null)
            {
                // bool.Parse accepts "true" or "false" in any letter case and throws on anything
                // else.
                SkipThisVersion = bool.Parse(skipAttribute);
            }
        }

        public ProductUpdaterSettings(DateTime dateNotified, string notifiedVersion, bool skip)
        {
            DateNotified = dateNotified;
            NotifiedVersion = notifiedVersion;
            SkipThisVersion = skip;
        }

        public DateTime DateNotified { get; }
        public string NotifiedVersion { get; }
        public bool SkipThisVersion { get; }

        public static ProductUpdaterSettings FromUserSettings(IUserSettings userSettings)
        {
            var productUpdates = userSettings.GetSection("ProductUpdates");
            return new ProductUpdaterSettings(productUpdates);
        }

        /// <summary>
        /// XAttribute writes the bool as lowercase "true" or "false" and the DateTime in XML
        /// round-trip form; the parsing constructor can read both back.
        /// </summary>
        public XElement ToXElement()
        {
            var productUpdatesElement = new XElement(
                "ProductUpdates",
                new XAttribute("date", DateTime.Now),
                new XAttribute("version", NotifiedVersion),
                new XAttribute("skip", SkipThisVersion)
                );

            return productUpdatesElement;
        }
    }
}
