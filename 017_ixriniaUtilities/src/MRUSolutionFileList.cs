using System;
using System.Linq;
using System.Xml.Linq;

namespace ixrinia.Utilities
{
    /// <summary>
    /// Holds the list of files, persisted into the user settings file.
    /// </summary>
    public class MRUSolutionFileList : MRUFileList
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MRUSolutionFileList"/> class.
        /// </summary>
        /// <param name="solutionUserSettings"><see cref="IUserSettings"/> instance to access the user settings.</param>
        public MRUSolutionFileList(IUserSettings solutionUserSettings)
        {
            SolutionUserSettings = solutionUserSettings;
            // Runs in the constructor; SolutionUserSettings must be assigned first.
            LoadRecentFileList();
        }
        #endregion Constructors

        private IUserSettings SolutionUserSettings { get; }

        private string MRUFilePath => SolutionUserSettings.FileName;

        /// <summary>
        /// Load recently used files from xml.
        /// </summary>
        private void LoadRecentFileList()
        {
            try
            {
                var recentFiles = SolutionUserSettings.GetSection("RecentFiles");
                if (recentFiles != null)
                {
                    // Reads every descendant element; one without FullFilePath yields null, which
                    // Add ignores.
                    var fileEntries = from entry in recentFiles.Descendants()
                                      select (string)entry.Attribute("FullFilePath");

                    foreach (var fileEntry in fileEntries)
                    {
                        // Append keeps the file order; Add itself trims to MaximumEntries.
                        Add(fileEntry, append: true);
                    }
                }
            }
            catch(Exception e)
            {
                Console.WriteLine($"Failed to load from file '{this.MRUFilePath}'. {e.Message}");
            }
        }

        /// <summary>
        /// Saves the user settings.
        /// </summary>
        public override void Save()
        {
            //Save recently used files to recent files section.
            XElement recentFiles = new XElement("RecentFiles");

            int count = 0;
            foreach (MRUEntry entry in Files)
            {
                var fileEntry = entry.FullPath;

                recentFiles.Add(new XElement("Item",new XAttribute("FullFilePath", fileEntry)));
                count++;
                // Writes no more than MaximumEntries items.
                if (count >= MaximumEntries)
                    break;
            }

            // The whole section is replaced each time, so RemovedFiles is not needed here.
            SolutionUserSettings.SetSection("RecentFiles", recentFiles);

            try
            {
                // Only writing the file is guarded; a failure is logged and not rethrown.
                SolutionUserSettings.Save();
            }
            catch (Exception e)
            {
                Console.WriteLine($"Failed to save to file '{this.MRUFilePath}'. {e.Message}");
            }
        }
    }
}
