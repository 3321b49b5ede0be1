/*
 * Writes a SidRepository out as a folder of indented XML files: one root file per data kind, plus
 * one file per item under Forms, Logic and Transactions, and script source files under
 * Logic\Scripts. ExportAll stores the progress callback and optionally empties the target folder.
 * It then sizes the progress range and runs every Export method in the same order
 * RepositoryImporter.ImportAll uses. Each Export method reports its topic, builds an XElement and
 * hands it to ExportToXml, which recreates the folder layout before every write. The file names
 * and folders chosen here are the ones RepositoryImporter reads back, so the two classes must
 * change together.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Linq;
using ixrinia.Resources;
using ixrinia.Runtime;
using ixrinia.Utilities;

namespace ixrinia.Repository
{
    public class RepositoryExporter
    {
        #region Types

        /// <summary>
        /// Receives a whole-number percentage and a status text, here the data kind or item name
        /// about to be written.
        /// </summary>
        public delegate void ExportCallbackDelegate(int progress, string status);

        #endregion

        #region Fields

        private readonly SidRepository m_Repository;
        private readonly string m_ExportPath;
        /// <summary>
        /// When true, ExportAll empties the export folder before writing, so files for items no
        /// longer in the repository do not stay behind.
        /// </summary>
        private readonly bool m_ClearFolderContents;

        /// <summary>
        /// Count of ReportProgress calls made so far; with m_TotalProgress it gives the percentage
        /// passed to the callback.
        /// </summary>
        private int m_CurrentProgress;
        private int m_TotalProgress;

        private ExportCallbackDelegate m_CallbackDelegate;

        #endregion

        #region Static Functions

        /// <summary>
        /// Deletes every file and, recursively, every subfolder inside exportPath but keeps the
        /// folder itself; a path that does not exist is left alone.
        /// </summary>
        public static void ClearSourceFolder(string exportPath)
        {
            if (Directory.Exists(exportPath))
            {
                var directory = new DirectoryInfo(exportPath);

                foreach (FileInfo fileInfo in directory.GetFiles())
                    fileInfo.Delete();

                foreach (DirectoryInfo subDirectory in directory.GetDirectories())
                    subDirectory.Delete(true);
            }
        }

        #endregion

        public RepositoryExporter(SidRepository repository, string exportPath,
                                  bool clearFolderContents = false)
        {
            m_Repository = repository;
            m_ExportPath = exportPath;
            m_ClearFolderContents = clearFolderContents;
        }

        #region Export Operations

        /// <summary>
        /// Stores the callback first because each Export method reports through ReportProgress;
        /// when an Export method is called on its own before any ExportAll, m_CallbackDelegate is
        /// null and the method writes without reporting.
        /// </summary>
        public void ExportAll(ExportCallbackDelegate callbackDelegate)
        {
            m_CallbackDelegate = callbackDelegate;

            if (m_ClearFolderContents)
            {
                ClearSourceFolder(m_ExportPath);
            }

            // Work out the total number of progress increments by counting
            // the number of files we are about to export
            m_CurrentProgress = 0;
            // Ten steps for the fixed data kinds plus one per screen ID and one per runnable,
            // since ExportForms and ExportRunnables report per item; e.g. 5 screens and 3
            // runnables give 18, so the first report is 0% and the eighth is 7*100/18 = 38%.
            m_TotalProgress = 10 + m_Repository.ScreenIDs.Count + m_Repository.RunnableManager.Runnables.Count;

            // Export each repository data type
            ExportBorders();
            ExportCheckFields();
            ExportComboFields();
            ExportConnections();
            ExportFilters();
            ExportForms();
            ExportPromptButtons();
            ExportRules();
            ExportRunnables();
            ExportSubfiles();
            ExportTransactions();
            ExportWebServices();
        }

        public void ExportBorders()
        {
            ReportProgress(UIStrings.Borders);

            // Each repository part serializes itself through Export(); this class only chooses the
            // file name.
            XElement bordersNode = m_Repository.Borders.Export();
            ExportToXml("Borders.xml", bordersNode);
        }

        public void ExportCheckFields()
        {
            ReportProgress(UIStrings.CheckFields);

            XElement checkFieldsNode = m_Repository.CheckFields.Export();
            ExportToXml("CheckFields.xml", checkFieldsNode);
        }

        public void ExportComboFields()
        {
            ReportProgress(UIStrings.ComboFields);

            XElement comboFieldsNode = m_Repository.ComboFields.Export();
            ExportToXml("ComboFields.xml", comboFieldsNode);
        }

        public void ExportConnections()
        {
            ReportProgress(UIStrings.Connections);

            XElement connectionsNode = m_Repository.ConnectionManager.Export();
            ExportToXml("Connections.xml", connectionsNode);
        }

        public void ExportFilters()
        {
            ReportProgress(UIStrings.Filters);

            XElement filtersNode = m_Repository.Filters.Export();
            ExportToXml("Filters.xml", filtersNode);
        }

        public void ExportForms()
        {
            ReportProgress(UIStrings.Forms);

            // Build the Forms.xml file which is the list of form IDs to export
            XElement formsNode = new XElement("Forms",
                                              new XAttribute("version", "10.0"));

            // Forms.xml lists by name only the screens not flagged IsDeleted;
            // RepositoryImporter.Import walks these Form elements and uses each name to find the
            // per-form file.
            foreach (ScreenID screenID in m_Repository.ScreenIDs.Where(x => !x.IsDeleted))
            {
                formsNode.Add(new XElement("Form", new XAttribute("name", screenID.Name)));
            }

            ExportToXml("Forms.xml", formsNode);

            // Export each form to it's own XML file
            foreach (ScreenID screenId in m_Repository.ScreenIDs)
            {
                ReportProgress(screenId.Name);

                // formsNode is reused to hold each form's own element, taken from the screen
                // record that FindByScreenID returns.
                formsNode = m_Repository.FindByScreenID(screenId).ToXElement();
                // ValidFileName is applied to the whole "name.xml" string, and the importer
                // derives its file name the same way, so both sides map a form name to the same
                // file.
                string xmlFile = PathHelper.ValidFileName(screenId.Name + ".xml");
                ExportToXml("Forms", xmlFile, formsNode);
            }
        }

        public void ExportPromptButtons()
        {
            ReportProgress(UIStrings.PromptButtons);

            XElement promptButtonsNode = m_Repository.PromptButtons.Export();
            ExportToXml("PromptButtons.xml", promptButtonsNode);
        }

        public void ExportRules()
        {
            ReportProgress(UIStrings.GeneralRules);

            // Create the master Rules.xml file which contains general rules
            XElement rulesNode = new XElement("Rules",
                                              new XAttribute("version", "10.0"));

            // The importer looks these sections up by the element names General, Categories and
            // Policies, so these ToXElement calls must produce elements with those names.
            rulesNode.Add(m_Repository.General.ToXElement());
            rulesNode.Add(m_Repository.Categories.ToXElement());
            rulesNode.Add(m_Repository.Policies.ToXElement());

            ExportToXml("Rules.xml", rulesNode);
        }

        public void ExportRunnables()
        {
            ReportProgress(UIStrings.Macros);

            // Create the Logic.xml file
            XElement runnablesNode = m_Repository.RunnableManager.Export();
            ExportToXml("Logic.xml", runnablesNode);

            // Export each Runnable to it's own XML file
            foreach (Runnable runnable in m_Repository.RunnableManager.Runnables)
            {
                // Don't export locals, they are available all other repositories
                if (!runnable.IsLocal)
                {
                    ReportProgress(runnable.Name);

                    // Each non-local runnable goes to its own file in Logic; the importer hands
                    // that folder to RunnableManager.Import.
                    runnablesNode = runnable.ToXElement();
                    string xmlFile = PathHelper.ValidFileName(runnable.Name + ".xml");
                    ExportToXml("Logic", xmlFile, runnablesNode);

                    // Export source code for scripts to their own file
                    if (runnable.IsScript)
                    {
                        // The cast assumes every runnable with IsScript set is a Script; any other
                        // runnable would throw InvalidCastException here.
                        var script = (Script)runnable;
                        // The extension is the lower-cased language name, e.g. a ScriptLanguage of
                        // "Python" gives ".python", so the script's XML file and its source file
                        // share a base name.
                        string ext = "." + script.ScriptLanguage.ToLower();
                        string filename = Path.Combine("Logic\\Scripts", PathHelper.ValidFileName(script.Name + ext));

                        // Logic\Scripts exists at this point because the ExportToXml call just
                        // above ran CreateDirectories; File.CreateText replaces any existing file.
                        using (StreamWriter scriptWriter = File.CreateText(Path.Combine(m_ExportPath, filename)))
                        {
                            scriptWriter.Write(script.Source);
                            scriptWriter.Close();
                        }
                    }
                }
            }
        }

        public void ExportSubfiles()
        {
            ReportProgress(UIStrings.Subfiles);

            XElement subfilesNode = m_Repository.Subfiles.Export();
            ExportToXml("Subfiles.xml", subfilesNode);
        }

        public void ExportTransactions()
        {
            ReportProgress(UIStrings.Transactions);

            XElement transactionsNode = m_Repository.Transactions.Export();
            ExportToXml("Transactions.xml", transactionsNode);

            // Export each transaction to it's own file
            foreach (Transaction transaction in m_Repository.Transactions.Transactions)
            {
                // Each transaction gets its own file under Transactions, but unlike forms and
                // runnables there is no progress report per transaction.
                transactionsNode = transaction.ToXElement();
                string xmlFile = PathHelper.ValidFileName(transaction.Name + ".xml");
                ExportToXml("Transactions", xmlFile, transactionsNode);
            }
        }

        public void ExportWebServices()
        {
            ReportProgress(UIStrings.WebServices);

            XElement webServicesNode = m_Repository.WebServices.Export();
            ExportToXml("WebServices.xml", webServicesNode);
        }

        #endregion

        #region Xml    

        /// <summary>
        /// Writes to the export root by passing a null subfolder, which GetFullPath treats the same
        /// as an empty one.
        /// </summary>
        private void ExportToXml(string filename, XElement rootElement)
        {
            ExportToXml(null, filename, rootElement);
        }

        /// <summary>
        /// Every write first recreates the whole folder layout, so a folder removed earlier, for
        /// example by ClearSourceFolder, exists again before the file is opened.
        /// </summary>
        private void ExportToXml(string subFolder, string filename, XElement rootElement)
        {
            // Ensure directories exist
            CreateDirectories();

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = Encoding.UTF8;
            settings.Indent = true;
            settings.IndentChars = "    ";
            settings.NewLineChars = Environment.NewLine;
            // Replace makes line breaks inside text content come out as Environment.NewLine, the
            // same line break used for indentation.
            settings.NewLineHandling = NewLineHandling.Replace;

            // File.CreateText creates the target file or truncates an existing one.
            using (StreamWriter streamWriter = File.CreateText(GetFullPath(m_ExportPath, subFolder, filename)))
            {
                using (XmlWriter xmlWriter = XmlWriter.Create(streamWriter, settings))
                {
                    rootElement.WriteTo(xmlWriter);
                    xmlWriter.Close();
                    streamWriter.Close();
                }
            }
        }

        /// <summary>
        /// Creates the root folder and the Forms, Logic, Logic\Scripts and Transactions folders,
        /// checking each one first; folders that already exist are left untouched.
        /// </summary>
        private void CreateDirectories()
        {
            if (!Directory.Exists(m_ExportPath))
            {
                Directory.CreateDirectory(m_ExportPath);
            }

            string formsPath = Path.Combine(m_ExportPath, "Forms");

            if (!Directory.Exists(formsPath))
            {
                Directory.CreateDirectory(formsPath);
            }

            string logicPath = Path.Combine(m_ExportPath, "Logic");

            if (!Directory.Exists(logicPath))
            {
                Directory.CreateDirectory(logicPath);
            }

            // The backslash in "Logic\\Scripts" is part of the string, so it splits the path into
            // two folders only on platforms where backslash is a path separator.
            string scriptsPath = Path.Combine(m_ExportPath, "Logic\\Scripts");

            if (!Directory.Exists(scriptsPath))
            {
                Directory.CreateDirectory(scriptsPath);
            }

            string transactionsPath = Path.Combine(m_ExportPath, "Transactions");

            if (!Directory.Exists(transactionsPath))
            {
                Directory.CreateDirectory(transactionsPath);
            }
        }

        /// <summary>
        /// Joins the root, an optional subfolder and the file name; e.g. ("out", "Forms", "A.xml")
        /// gives out\Forms\A.xml on Windows, and a null or empty subfolder gives out\A.xml.
        /// </summary>
        private string GetFullPath(string exportPath, string subFolder, string filename)
        {
            string filePath;

            if (!string.IsNullOrEmpty(subFolder))
            {
                filePath = Path.Combine(exportPath, Path.Combine(subFolder, filename));
            }
            else
            {
                filePath = Path.Combine(exportPath, filename);
            }

            return filePath;
        }

        #endregion

        #region Misc

        /// <summary>
        /// Sends the percentage done before the step starts, then counts the step; with
        /// m_TotalProgress 18, the first call sends 0 and the tenth sends 9*100/18 = 50, because
        /// integer division truncates.
        /// </summary>
        private void ReportProgress(string topic)
        {
            if (m_CallbackDelegate != null)
            {
                int progress = (m_CurrentProgress*100)/m_TotalProgress;
                m_CallbackDelegate(progress, topic);
                m_CurrentProgress++;
            }
        }

        #endregion
    }
}
