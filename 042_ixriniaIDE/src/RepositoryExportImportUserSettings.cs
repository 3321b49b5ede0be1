using System.Xml.Linq;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;

namespace ixrinia.IDE
{
    /// <summary>
    /// Reads and persists the export/import default path in the user settings store.
    /// </summary>
    public class RepositoryExportImportUserSettings
    {
        private string m_DefaultPath;

        /// <summary>
        /// User Settings
        /// </summary>
        public IUserSettings UserSettings { get; private set; }

        /// <summary>
        /// The default path to use for import\export
        /// </summary>
        public string DefaultPath
        {
            get { return m_DefaultPath; }
            // Every assignment rewrites the whole ExportImport section and saves it at once, even
            // when the value is unchanged.
            set
            {
                m_DefaultPath = value;

                // Save out
                UserSettings.SetSection("ExportImport", new XElement("ExportImport",
                    new XElement("DefaultPath", value)));

                UserSettings.Save();
            }
        }

        /// <summary>
        /// Constructor that reads the saved DefaultPath, or falls back to a ".Source" folder beside the repository file
        /// </summary>
        public RepositoryExportImportUserSettings(IUserSettings settings, IRepository repository)
        {
            UserSettings = settings;
            XElement exportImportElement = settings.GetSection("ExportImport");
            XElement defaultPathElement = exportImportElement?.Element("DefaultPath");

            // A missing section or element leaves the path null, which the fallback below then
            // replaces.
            if (defaultPathElement != null)
                m_DefaultPath = defaultPathElement.Value;

            // A saved but empty path also falls back, so an empty value never reaches the dialogs.
            if (string.IsNullOrEmpty(m_DefaultPath))
            {
                var repositoryFolder = System.IO.Path.GetDirectoryName(repository.SharedFileName);
                var repositoryName = System.IO.Path.GetFileNameWithoutExtension(repository.SharedFileName);
                // For a repository file "C:\Data\Main.rep" this gives "C:\Data\Main.Source".
                m_DefaultPath = System.IO.Path.Combine(repositoryFolder, repositoryName + ".Source");
            }
        }
    }
}
