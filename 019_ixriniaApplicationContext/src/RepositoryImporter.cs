/*
 * Reads the folder layout written by the exporter back into the repository. For each section it
 * loads the summary XML from the import root and passes its root element to that repository
 * section's Import. Forms, Logic and Transactions also receive their subfolder path. Most sections
 * get ItemImportedCallback, which turns per-item actions into indented progress lines. ImportAll
 * counts the XML files in Forms and Logic to size the progress total, then imports the sections in
 * a fixed order.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using ixrinia.Repository;
using ixrinia.Resources;

namespace ixrinia.ApplicationContext
{
    public class RepositoryImporter
    {
        public delegate void ImportCallbackDelegate(int progress, string status);

        private SidRepository m_Repository;
        private String m_ImportPath;
        private String m_CurrentTopic;
        private int m_CurrentProgress;
        private int m_TotalProgress;
        /// <summary>
        /// Null unless ImportAll supplies one; with no callback, neither section topics nor item
        /// lines are reported.
        /// </summary>
        private ImportCallbackDelegate m_CallbackDelegate;


        public RepositoryImporter(SidRepository repository, String importPath)
        {
            m_Repository = repository;
            m_ImportPath = importPath;
        }

        public void ImportAll(ImportCallbackDelegate callbackDelegate)
        {
            m_CallbackDelegate = callbackDelegate;

            // Directory.GetFiles throws when a folder is missing, so ImportAll needs both Forms
            // and Logic to exist under the import path.
            var forms = Directory.GetFiles(Path.Combine(m_ImportPath, "Forms"), "*.xml");
            var logic = Directory.GetFiles(Path.Combine(m_ImportPath, "Logic"), "*.xml");
            m_CurrentProgress = 0;
            // Only the twelve section calls advance the counter; item lines are sent with -1
            // instead. With 3 form files and 7 logic files the total is 20, and the twelfth report
            // (current 11) shows 55.
            m_TotalProgress = 10 + forms.Length + logic.Length;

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
            var rootElement = ImportFromXml("Borders.xml");
            m_Repository.Borders.Import(rootElement, ItemImportedCallback);
        }

        public void ImportCheckFields()
        {
            ReportProgress(UIStrings.CheckFields);
            var rootElement = ImportFromXml("CheckFields.xml");
            m_Repository.CheckFields.Import(rootElement, ItemImportedCallback);
        }

        public void ImportComboFields()
        {
            ReportProgress(UIStrings.ComboFields);
            var rootElement = ImportFromXml("ComboFields.xml");
            // No item callback is passed here or for PromptButtons, so these sections produce no
            // item lines.
            m_Repository.ComboFields.Import(rootElement);
        }

        public void ImportConnections()
        {
            ReportProgress(UIStrings.Connections);
            var rootElement = ImportFromXml("Connections.xml");
            m_Repository.ConnectionManager.Import(rootElement, ItemImportedCallback);
        }

        public void ImportFilters()
        {
            ReportProgress(UIStrings.Filters);
            var rootElement = ImportFromXml("Filters.xml");
            m_Repository.Filters.Import(rootElement, ItemImportedCallback);
        }

        public void ImportForms()
        {
            var folder = Path.Combine(m_ImportPath, "Forms");
            ReportProgress(UIStrings.Forms);
            
            var rootElement = ImportFromXml("Forms.xml");
            // The folder is passed so the section can read its own per-item files, which the
            // exporter wrote under Forms.
            m_Repository.ScreenRecords.Import(rootElement, ItemImportedCallback, folder);
        }

        public void ImportPromptButtons()
        {
            ReportProgress(UIStrings.PromptButtons);
            var rootElement = ImportFromXml("PromptButtons.xml");
            m_Repository.PromptButtons.Import(rootElement);
        }

        public void ImportRules()
        {
            ReportProgress(UIStrings.GeneralRules);
            var rootElement = ImportFromXml("Rules.xml");
            m_Repository.General.Import(rootElement.Element("General"));
            m_Repository.Categories.Import(rootElement.Element("Categories"));
            m_Repository.Policies.Import(rootElement.Element("Policies"));
            m_Repository.ChangeManagementRules.Import(rootElement.Element("ChangeManagement"));
        }

        public void ImportRunnables()
        {
            var folder = Path.Combine(m_ImportPath, "Logic");
            ReportProgress(UIStrings.Macros);

            var rootElement = ImportFromXml("Logic.xml");
            m_Repository.RunnableManager.Import(rootElement, ItemImportedCallback, folder);
        }

        public void ImportSubfiles()
        {
            ReportProgress(UIStrings.Subfiles);
            var rootElement = ImportFromXml("Subfiles.xml");
            m_Repository.Subfiles.Import(rootElement, ItemImportedCallback);
        }

        public void ImportTransactions()
        {
            var folder = Path.Combine(m_ImportPath, "Transactions");
            ReportProgress(UIStrings.Transactions);

            var rootElement = ImportFromXml("Transactions.xml");
            m_Repository.Transactions.Import(rootElement, ItemImportedCallback, folder);
        }

        public void ImportWebServices()
        {
            ReportProgress(UIStrings.WebServices);
            var rootElement = ImportFromXml("WebServices.xml");
            m_Repository.WebServices.Import(rootElement, ItemImportedCallback);
        }

        private XElement ImportFromXml(String filename)
        {
            XDocument xDoc;
            using (StreamReader sr = new StreamReader(Path.Combine(m_ImportPath, filename)))
            using (XmlTextReader reader = new XmlTextReader(sr))
            {
                // A file containing a DTD raises an XmlException instead of being processed.
                reader.DtdProcessing = DtdProcessing.Prohibit;
                xDoc = XDocument.Load(reader);
                reader.Close();
            }

            XElement rootElement = xDoc.Root;

            if (rootElement != null)
            {
                // Every summary file's root must carry a version attribute. If it is absent,
                // Attribute returns null and reading Value throws.
                var version = rootElement.Attribute("version").Value;
            }

            return rootElement;
        }

        private void ReportProgress(String message)
        {
            if (m_CallbackDelegate != null)
            {
                var percentComplete = (m_CurrentProgress * 100) / m_TotalProgress;
                
                m_CallbackDelegate(percentComplete, message);
                ++m_CurrentProgress;
                // The topic is kept so the first item line of this section can repeat it.
                m_CurrentTopic = message;
            }
        }

        /// <summary>
        /// Translates one item action from a section's Import into an indented line sent with
        /// progress -1. An action not listed in the switch gets an empty label.
        /// </summary>
        private void ItemImportedCallback(ImportAction action, object item)
        {
            var actionstring = string.Empty;
            switch (action)
            {
                case ImportAction.Added:
                    actionstring = UIStrings.ImportAdded;
                    break;
                case ImportAction.Updated:
                    actionstring = UIStrings.ImportUpdated;
                    break;
                case ImportAction.Deleted:
                    actionstring = UIStrings.ImportDeleted;
                    break;
                case ImportAction.Combined:
                    actionstring = UIStrings.ImportCombined;
                    break;
                case ImportAction.Reordered:
                    actionstring = UIStrings.ImportReordered;
                    break;
            }

            if (m_CallbackDelegate != null)
            {
                // The topic is repeated at most once per section, just before that section's first
                // item line, and only when the section reports at least one item.
                if (!string.IsNullOrEmpty(m_CurrentTopic))
                {
                    m_CallbackDelegate(-1, m_CurrentTopic);
                    m_CurrentTopic = null;
                }
                // The action label is left-aligned in ten columns after four spaces, so a
                // five-character label is followed by five spaces of padding.
                m_CallbackDelegate(-1, string.Format("    {0,-10} {1}", actionstring, item.ToString()));
            }
        }
    }
}
