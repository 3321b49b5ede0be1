/*
 * Reads a folder written by RepositoryExporter back into a SidRepository. ImportAll stores the
 * callback and sizes the progress range from the XML files found in Forms and Logic. It then runs
 * each Import method in the exporter's order; each method reports its topic, loads the root
 * element of its file through ImportFromXml and passes it to the matching repository part, mostly
 * together with ItemImportedCallback. That callback turns each reported item action into an
 * indented status line and prints the current topic once before the first item under it. Forms are
 * merged here by Import, which adds, replaces, reorders and deletes screens to match the file.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Linq;
using Action = System.Action;
using ixrinia.Resources;
using ixrinia.Utilities;
using Math = System.Math;

namespace ixrinia.Repository
{
    public class RepositoryImporter
    {
        #region Types

        /// <summary>
        /// Receives a percentage, or -1 for per-item lines, and a status text.
        /// </summary>
        public delegate void ImportCallbackDelegate(int progress, string status);

        #endregion

        #region Fields

        private readonly SidRepository m_Repository;
        private readonly string m_ImportPath;

        /// <summary>
        /// Topic of the last ReportProgress call; it is kept until the first item line under it is
        /// reported and then cleared, so the heading appears only once.
        /// </summary>
        private string m_CurrentTopic;
        private int m_CurrentProgress;
        private int m_TotalProgress;

        private ImportCallbackDelegate m_CallbackDelegate;

        #endregion

        #region Construction

        public RepositoryImporter(SidRepository repository, string importPath)
        {
            m_Repository = repository;
            m_ImportPath = importPath;
        }

        #endregion

        #region Import Operations

        public void ImportAll(ImportCallbackDelegate callbackDelegate)
        {
            m_CallbackDelegate = callbackDelegate;

            // Load the repository array files
            string[] formFiles = Directory.GetFiles(Path.Combine(m_ImportPath, "Forms"), "*.xml");
            // Directory.GetFiles throws if the Forms or Logic folder is missing, so a folder
            // without them fails before any data is imported.
            string[] logicFiles = Directory.GetFiles(Path.Combine(m_ImportPath, "Logic"), "*.xml");

            // Work out the total number of progress increments by counting
            // the number of files we are about to import
            m_CurrentProgress = 0;
            // Ten steps plus one per XML file in Forms and Logic; GetFiles searches only the
            // folder itself, not its subfolders.
            m_TotalProgress = 10 + formFiles.Length + logicFiles.Length;

            // Import each repository data type
            ImportBorders();
            ImportCheckFields();
            ImportComboFields();
            ImportConnections();
            ImportFilters();
            ImportForms();
            ImportPromptButtons();
            ImportRules();
            ImportRunnables();
            ImportSubfiles();
            ImportTransactions();
            ImportWebServices();
        }

        public void ImportBorders()
        {
            ReportProgress(UIStrings.Borders);

            XElement bordersNode = ImportFromXml("Borders.xml");
            m_Repository.Borders.Import(bordersNode, ItemImportedCallback);
        }

        public void ImportCheckFields()
        {
            ReportProgress(UIStrings.CheckFields);

            XElement checkFieldsNode = ImportFromXml("CheckFields.xml");
            m_Repository.CheckFields.Import(checkFieldsNode, ItemImportedCallback);
        }

        public void ImportComboFields()
        {
            ReportProgress(UIStrings.ComboFields);

            XElement comboFieldsNode = ImportFromXml("ComboFields.xml");
            // ComboFields and PromptButtons are imported without ItemImportedCallback, so no
            // per-item lines appear for them.
            m_Repository.ComboFields.Import(comboFieldsNode);
        }

        public void ImportConnections()
        {
            ReportProgress(UIStrings.Connections);

            XElement connectionsNode = ImportFromXml("Connections.xml");
            m_Repository.ConnectionManager.Import(connectionsNode, ItemImportedCallback);
        }

        public void ImportFilters()
        {
            ReportProgress(UIStrings.Filters);

            XElement filtersNode = ImportFromXml("Filters.xml");
            m_Repository.Filters.Import(filtersNode, ItemImportedCallback);
        }

        public void ImportForms()
        {
            var importFolder = Path.Combine(m_ImportPath, "Forms");

            ReportProgress(UIStrings.Forms);

            var formsNode = ImportFromXml("Forms.xml");

            // Forms are merged by this class's own Import method rather than by a repository part,
            // and it reads each per-form file from the Forms folder.
            Import(formsNode, ItemImportedCallback, importFolder);
        }

        public void ImportPromptButtons()
        {
            ReportProgress(UIStrings.PromptButtons);

            XElement promptButtonsNode = ImportFromXml("PromptButtons.xml");
            m_Repository.PromptButtons.Import(promptButtonsNode);
        }

        public void ImportRules()
        {
            ReportProgress(UIStrings.GeneralRules);

            XElement rulesNode = ImportFromXml("Rules.xml");
            // The three sections are looked up by name under the Rules root that ExportRules
            // writes.
            m_Repository.General.Import(rulesNode.Element("General"));
            m_Repository.Categories.Import(rulesNode.Element("Categories"));
            m_Repository.Policies.Import(rulesNode.Element("Policies"));
        }

        public void ImportRunnables()
        {
            var importFolder = Path.Combine(m_ImportPath, "Logic");

            ReportProgress(UIStrings.Macros);

            XElement runnablesNode = ImportFromXml("Logic.xml");
            // Passes the Logic folder, where the exporter put one file per runnable plus the
            // Scripts subfolder.
            m_Repository.RunnableManager.Import(runnablesNode, ItemImportedCallback, importFolder);
        }

        public void ImportSubfiles()
        {
            ReportProgress(UIStrings.Subfiles);

            XElement subfilesNode = ImportFromXml("Subfiles.xml");
            m_Repository.Subfiles.Import(subfilesNode, ItemImportedCallback);
        }

        public void ImportTransactions()
        {
            var importFolder = Path.Combine(m_ImportPath, "Transactions");

            ReportProgress(UIStrings.Transactions);

            XElement transactionsNode = ImportFromXml("Transactions.xml");
            m_Repository.Transactions.Import(transactionsNode, ItemImportedCallback, importFolder);
        }

        public void ImportWebServices()
        {
            ReportProgress(UIStrings.WebServices);

            XElement webServicesNode = ImportFromXml("WebServices.xml");
            m_Repository.WebServices.Import(webServicesNode, ItemImportedCallback);
        }

        #endregion

        #region Xml

        /// <summary>
        /// Opens filename under the import root and returns its root element; a missing file throws
        /// from the StreamReader constructor.
        /// </summary>
        private XElement ImportFromXml(string filename)
        {
            XDocument doc;
            using (var reader = new StreamReader(Path.Combine(m_ImportPath, filename)))
            using (var xmlReader = new XmlTextReader(reader))
            {
                // A DTD makes loading fail with an XmlException instead of being processed, and
                // with a null resolver no external resource is fetched.
                xmlReader.DtdProcessing = DtdProcessing.Prohibit;
                xmlReader.XmlResolver = null;
                doc = XDocument.Load(xmlReader);
                xmlReader.Close();
            }


            XElement rootNode = doc.Root;

            if (rootNode != null)
            {
                var version = rootNode.Attribute("version")?.Value;
            }

            return rootNode;
        }

        #endregion

        #region Misc

        /// <summary>
        /// Uses the same rule as the exporter: progress is sent before the counter moves, e.g. 4
        /// steps done of 20 gives 20.
        /// </summary>
        private void ReportProgress(string message)
        {
            if (m_CallbackDelegate != null)
            {
                int progress = (m_CurrentProgress * 100) / m_TotalProgress;
                m_CallbackDelegate(progress, message);
                m_CurrentProgress++;

                m_CurrentTopic = message;
            }
        }

        /// <summary>
        /// Merges the forms listed in element into m_Repository.ScreenIDs so that order and content
        /// follow the file, with index as each Form's position in the file. A screen whose name
        /// already exists with the same DateModified is kept, moved up to that position if it sits
        /// later, and undeleted. One with a different date is deleted and re-added at that position
        /// as Updated, and a new name is added. Screens never matched are deleted at the end; e.g.
        /// existing [A, B, C] and file [B, A] move B to 0, leave A at 1 and delete C.
        /// </summary>
        public void Import(XElement element, ImportCallback callback, string importPath)
        {
            var index = -1;
            // A separate list, so removing matched screens leaves the repository's list alone;
            // whatever remains after the loop is the set to delete.
            var potentiallyMissingScreenIds = new List<ScreenID>(m_Repository.ScreenIDs);

            // Descendants finds Form elements at any depth, in document order.
            foreach (var node in element.Descendants("Form"))
            {
                index++;
                // Uses the same name-to-file mapping as the exporter; a Form with no name
                // attribute gives just ".xml".
                var formName = PathHelper.ValidFileName(node.Attribute("name")?.Value + ".xml");

                var doc = XDocument.Load(Path.Combine(importPath, formName));

                // The ScreenID is built from the file's root element against the shared database's
                // RuleScreen table, and the ScreenRecord from the same root.
                var screenId = new ScreenID(new DbTable(m_Repository.SharedDatabase, DbTableID.RuleScreen), doc.Root);

                var newScreenRecord = new ScreenRecord(screenId, doc.Root);

                var updated = false;

                var existingScreenRecord = m_Repository.FindByName(newScreenRecord.ScreenID.Name);

                if (existingScreenRecord != null)
                {
                    potentiallyMissingScreenIds.Remove(existingScreenRecord.ScreenID);

                    // Equal modification dates count as unchanged, so the stored record is kept
                    // and only its position and deleted flag are adjusted.
                    if (existingScreenRecord.ScreenID.DateModified == newScreenRecord.ScreenID.DateModified)
                    {
                        var oldIndex = m_Repository.ScreenIDs.IndexOf(existingScreenRecord.ScreenID);

                        // Positions below index already hold the screens matched so far, so a
                        // match sitting later is pulled up to index; one at or before index stays
                        // where it is.
                        if (oldIndex > index)
                        {
                            // Each change to ScreenIDs and each callback goes through the
                            // repository's Dispatcher, one Invoke per change.
                            m_Repository.Dispatcher.Invoke((Action) delegate
                            {
                                m_Repository.ScreenIDs.MoveItem(oldIndex, index);
                                callback(ImportAction.Reordered, existingScreenRecord);
                            });
                        }

                        // Clears the deleted flag, so a screen marked deleted in the repository
                        // but listed in the file becomes live again.
                        existingScreenRecord.ScreenID.IsDeleted = false;
                        continue;
                    }

                    // A changed screen is removed before the new record is added, and it is
                    // reported as Updated rather than Added.
                    m_Repository.Dispatcher.Invoke((Action) delegate
                    {
                        m_Repository.ScreenIDs.DeleteItem(existingScreenRecord.ScreenID);
                    });

                    updated = true;
                }

                m_Repository.Dispatcher.Invoke((Action) delegate
                {
                    // AddOrUpdate places the record at index, the form's position in the file.
                    m_Repository.AddOrUpdate(newScreenRecord, index);
                    callback(updated ? ImportAction.Updated : ImportAction.Added, newScreenRecord);
                });
            }

            // We don't want to be copying the entire repository, as it could be a huge amount of data.
            // Any items left over are missing from the new file, and therefore need to be removed.
            foreach (var screenId in potentiallyMissingScreenIds)
            {
                // Screens left in the list were not named in the file; each one is deleted and
                // reported with ImportAction.Deleted.
                m_Repository.Dispatcher.Invoke((Action) delegate
                {
                    m_Repository.ScreenIDs.DeleteItem(screenId);
                    callback(ImportAction.Deleted, screenId);
                });
            }
        }

        /// <summary>
        /// Turns an ImportAction into a status line, and None reports nothing. Before the first
        /// item line after a ReportProgress call, the topic is sent again with -1 and then cleared,
        /// so a log shows each topic once above its items.
        /// </summary>
        private void ItemImportedCallback(ImportAction action, object item)
        {
            var actionText = string.Empty;

            switch (action)
            {
                case ImportAction.None:
                    return;

                case ImportAction.Added:
                    actionText = UIStrings.ImportAdded;
                    break;

                case ImportAction.Updated:
                    actionText = UIStrings.ImportUpdated;
                    break;

                case ImportAction.Deleted:
                    actionText = UIStrings.ImportDeleted;
                    break;

                case ImportAction.Combined:
                    actionText = UIStrings.ImportCombined;
                    break;

                case ImportAction.Reordered:
                    actionText = UIStrings.ImportReordered;
                    break;
            }

            if (m_CallbackDelegate != null)
            {
                if (!string.IsNullOrEmpty(m_CurrentTopic))
                {
                    m_CallbackDelegate(-1, m_CurrentTopic);
                    m_CurrentTopic = null;
                }

                // -1 takes the place of the percentage on item lines. The action text is
                // left-aligned in ten characters after four spaces, e.g. an action text "Added"
                // and an item "Form1" give "    Added      Form1"; item is formatted through its
                // ToString.
                m_CallbackDelegate(-1, string.Format("    {0,-10} {1}", actionText, item));
            }
        }

        #endregion
    }
}
