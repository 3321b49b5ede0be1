using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;

namespace ixrinia.Repository
{
    /// <summary>
    /// Combines the subfile options with the collection of markers, and saves the options through
    /// the repository view passed to the constructor.
    /// </summary>
    public class SubfileRules : SubfileOptions, ISubfileRules
    {
        private readonly RepositoryItemWrapper<SubfileOptions> m_SubfileOptionsWrapper;
        private readonly DbItemCollection<SubMarker> m_SubMarkers;
        private readonly IDispatcher m_Dispatcher;

        public SubfileRules(
            IRepositoryItemView<SubfileOptions> subfileOptionsView,
            IRepositoryView<SubMarker> submarkersView,
            IDispatcher dispatcher)
        {
            m_Dispatcher = dispatcher;

            // The wrapper saves this instance itself, so option changes made here reach the
            // repository view when Save is called.
            m_SubfileOptionsWrapper = new RepositoryItemWrapper<SubfileOptions>(this, subfileOptionsView);
            m_SubMarkers = new DbItemCollection<SubMarker>(submarkersView);
        }

        public DbItemCollection<SubMarker> SubMarkers
        {
            get
            {
                return m_SubMarkers;
            }
        }

        IEnumerable<ISubMarker> ISubfileRules.SubMarkers
        {
            get
            {
                // Cast per element so callers through the interface see the markers without
                // getting the concrete collection.
                return SubMarkers.Select(s => (ISubMarker)s);
            }
        }

        /// <summary>
        /// Exports the repository list as an <see cref="XElement"/>.
        /// </summary>
        /// <returns>The element.</returns>
        public XElement Export()
        {
            // Elements are written even for options the importer treats as optional, so exports
            // always carry every field.
            XElement subfilesElement = new XElement("Subfiles", new XAttribute("version", "10.0"));

            subfilesElement.Add(
                new XElement("DefaultOption", DefaultOption),
                new XElement("AddNewDatabaseFields", AddNewDatabaseFields),
                new XElement("AllowSortDefault", AllowSortDefault),
                new XElement("AutoDetectColumns", AutoDetectColumns),
                new XElement("AutoDetectAlignedFields", AutoDetectAlignedFields),
                new XElement("AutoFitColumns", AutoFitColumns),
                new XElement("AutoHideOptionColumn", AutoHideOptionColumn),
                new XElement("AutoHideVerticalScrollbar", AutoHideVerticalScrollbar),
                new XElement("LoadAllRecords", LoadAllRecords),
                new XElement("BlockSize", BlockSize)
            );

            // Export the SubMarkers collection.
            XElement subMarkersElement = new XElement("Markers");

            foreach (SubMarker subMarker in SubMarkers)
            {
                subMarkersElement.Add(subMarker.ToXElement());
            }
            subfilesElement.Add(subMarkersElement);

            return subfilesElement;
        }

        /// <summary>
        /// Imports subfile markers from an <see cref="XElement"/>.
        /// </summary>
        /// <param name="element">The <see cref="XElement"/>.</param>
        /// <param name="callback">The callback to invoke when duplicate markers are found (see <see cref="ImportCallback"/>).</param>
        public void Import(XElement element, ImportCallback callback)
        {
            // XName compares by namespace and local name, so an element in any namespace is
            // rejected.
            if (element.Name != "Subfiles")
            {
                throw new XmlException("Expecting <Subfiles> XML tag");
            }

            /*
             * Importing subfile options here means that the subfile options might be left in an inconsistent
             * state in the event of an import failure. This isn't a big problem because the configuration 
             * will be reloaded from DB at the next runtime.
             */
            DefaultOption = element.Element("DefaultOption")?.Value;
            // Missing or unparsable values for these four keep the current setting instead of
            // throwing.
            if (bool.TryParse(element.Element("AutoDetectColumns")?.Value ?? string.Empty, out var autoDetect))
            {
                AutoDetectColumns = autoDetect;
            }
            if (bool.TryParse(element.Element("AutoFitColumns")?.Value ?? string.Empty, out var autoFit))
            {
                AutoFitColumns = autoFit;
            }
            if (bool.TryParse(element.Element("LoadAllRecords")?.Value ?? string.Empty, out var loadAll))
            {
                LoadAllRecords = loadAll;
            }
            // Unlike binary deserialisation, zero or negative block sizes are accepted here.
            if (int.TryParse(element.Element("BlockSize")?.Value ?? string.Empty, out var blockSize))
            {
                BlockSize = blockSize;
            }

            // Backwards compatibility for versions prior to 11.1.5
            {
                XElement autoDetectAlignedFieldsElement = element.Element("AutoDetectAlignedFields");
                if (autoDetectAlignedFieldsElement != null)
                {
                    // bool.Parse throws on a present but unparsable value, leaving the options
                    // partly imported.
                    AutoDetectAlignedFields = bool.Parse(autoDetectAlignedFieldsElement.Value);
                }
            }
            {
                XElement autoHideOptionColumnElement = element.Element("AutoHideOptionColumn");
                if (autoHideOptionColumnElement != null)
                {
                    AutoHideOptionColumn = bool.Parse(autoHideOptionColumnElement.Value);
                }
            }

            // Backwards compatibility for versions prior to 11.1.6
            {
                XElement addNewDatabaseFieldsElement = element.Element("AddNewDatabaseFields");
                if (addNewDatabaseFieldsElement != null)
                {
                    AddNewDatabaseFields = bool.Parse(addNewDatabaseFieldsElement.Value);
                }
            }
            {
                XElement allowSortDefaultElement = element.Element("AllowSortDefault");
                if (allowSortDefaultElement != null)
                {
                    AllowSortDefault = bool.Parse(allowSortDefaultElement.Value);
                }
            }
            {
                XElement autoHideVerticalScrollbarElement = element.Element("AutoHideVerticalScrollbar");
                if (autoHideVerticalScrollbarElement != null)
                {
                    AutoHideVerticalScrollbar = bool.Parse(autoHideVerticalScrollbarElement.Value);
                }
            }

            // Legacy for versions prior to 11.1.6 (1.[x].2001.[x])
            {
                XElement markersElement = element.Element("Markers");
                if (markersElement != null)
                {
                    // Searches the whole element, not just markersElement, so Marker elements
                    // anywhere below Subfiles are imported.
                    IEnumerable<SubMarker> subMarkers = element
                        .Descendants("Marker")
                        .Select(x => new SubMarker(x));
                    // Each SubMarker is built lazily as the importer enumerates, so a malformed
                    // marker throws partway through and earlier markers may already be imported.
                    Importer.Import(m_SubMarkers.RepositoryView, subMarkers, callback, m_Dispatcher);
                }
            }

            // Since we might not end up actually importing markers, save the subfile options here.
            // UI-wise, this is not the ideal solution because it will hijack the SubfileOptions view
            // on the UI thread for a while.
            m_Dispatcher.Invoke(() =>
			{
                m_SubfileOptionsWrapper.Save();
            });
        }

        public void Save()
        {
            m_SubfileOptionsWrapper.Save();
            m_SubMarkers.SaveItems();
        }

        /// <summary>
        /// Whether the rules hold changes not yet saved.
        /// </summary>
        public bool IsChanged { get; set; }

        public bool IsLockedByUs => m_SubfileOptionsWrapper.IsLockedByUs;

        public void Unlock() => m_SubfileOptionsWrapper.Unlock();

        /// <summary>
        /// Reads the options again from the repository, dropping edits that were not saved.
        /// </summary>
        public void Load() => m_SubfileOptionsWrapper.Load();

        public override string ToString()
        {
            return "Subfiles";
        }
    }
}
