/*
 * Reads one product's entry from an update document: its latest version, build date, release notes
 * and two links. It also compares the latest version with the caller's current one. The
 * constructor throws when the product is missing or its build date does not parse.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using ixrinia.Version;

namespace ixrinia.Communications
{
    public struct ProductUpdate
    {
        public ProductUpdate(XDocument document, string productName, string currentVersion)
        {
            var namespaceManager = new XmlNamespaceManager(new NameTable());
            namespaceManager.AddNamespace("ns", ProductUpdateHelper.XmlNamespace.NamespaceName);
            // The ns prefix is mapped to the update namespace so the XPath matches namespaced
            // elements; the first Product whose name attribute equals productName is used.
            var productElement = document.XPathSelectElements(@"/ns:ProductUpdates/ns:Product", namespaceManager).FirstOrDefault(element => (string)element.Attribute("name") == productName);
            if (productElement == null)
            {
                throw new ApplicationException("Cannot find product updates for '" + productName + "'.");
            }

            CurrentVersion = currentVersion;
            LatestVersion = productElement.Attribute("version").Value;

            DateTime latestBuildDate;
            // The parsed date is adjusted to UTC, and only its date part is kept, marked as UTC.
            if (DateTime.TryParse(productElement.Attribute("buildDate").Value, null, DateTimeStyles.AdjustToUniversal, out latestBuildDate))
            {
                LatestBuildDate = DateTime.SpecifyKind(latestBuildDate.Date, DateTimeKind.Utc);
            }
            else
            {
                throw new ApplicationException("Product update contains invalid date.");
            }

            var releaseNotesElements = productElement.XPathSelectElements("ns:ReleaseNotes", namespaceManager);
            m_ReleaseNotes = releaseNotesElements.Select(element => new ReleaseNotes(element, namespaceManager)).ToList();

            DownloadUrl = productElement.Attribute("downloadUrl").Value;
            ReleaseNotesUrl = productElement.Attribute("releaseNotesUrl").Value;
        }

        public string CurrentVersion { get; }

        public string LatestVersion { get; }

        public DateTime LatestBuildDate { get; }

        private readonly List<ReleaseNotes> m_ReleaseNotes;
        /// <summary>
        /// A default-constructed value has no list, so this returns null rather than an empty list.
        /// </summary>
        public IReadOnlyList<ReleaseNotes> ReleaseNotes => m_ReleaseNotes?.AsReadOnly();

        public string DownloadUrl { get; private set; }

        public string ReleaseNotesUrl { get; private set; }

        /// <summary>
        /// True only when the comparer ranks LatestVersion above CurrentVersion; equal versions
        /// give false.
        /// </summary>
        public bool IsNewer => new VersionComparer(false, false).Compare(LatestVersion, CurrentVersion) > 0;
    }
}
