/*
 * Holds one release-notes group read from an XML element. The title is empty when the attribute is
 * missing, and the notes are the text of each Note child in document order, found through the ns
 * prefix of the given namespace manager.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

namespace ixrinia.Communications
{
    public struct ReleaseNotes
    {
        public ReleaseNotes(XElement releaseNotesElement, XmlNamespaceManager namespaceManager)
        {
            Title = string.Empty;
            var titleAttribute = releaseNotesElement.Attribute("title");
            if (titleAttribute != null)
            {
                Title = titleAttribute.Value;
            }

            var noteElements = releaseNotesElement.XPathSelectElements("ns:Note", namespaceManager);
            m_Notes = noteElements.Select(element => element.Value).ToList();
        }

        public string Title { get; }

        private readonly List<string> m_Notes;
        /// <summary>
        /// Returns null for a default-constructed value, which has no list.
        /// </summary>
        public IReadOnlyList<string> Notes => m_Notes?.AsReadOnly();
    }
}
