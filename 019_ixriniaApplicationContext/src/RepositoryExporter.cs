/*
 * Writes the repository to a folder tree of indented XML files. Each section gets a summary file
 * at the export root. Forms, Logic and Transactions also get one file per item in subfolders, and
 * scripts get their source text under Logic\Scripts. ExportAll stores the progress callback, sizes
 * the progress total and runs the section exports in a fixed order, each reporting its topic
 * before writing. Every write goes through ExportToXml, which first makes sure the folder tree
 * exists, so a single section export can also be called on its own.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using ixrinia.Repository;
using ixrinia.Resources;
using ixrinia.Runtime;
using ixrinia.Utilities;

namespace ixrinia.ApplicationContext
{
    public class RepositoryExporter
    {
        public delegate void ExportCallbackDelegate(int progress, string status);

        private readonly SidRepository m_Repository;
        private readonly String m_ExportPath;
        private int m_CurrentProgress;
        private int m_TotalProgress;
        /// <summary>
        /// Stays null unless ExportAll supplies one; with no callback, ReportProgress neither
        /// reports nor counts.
        /// </summary>
        private ExportCallbackDelegate m_CallbackDelegate;

        public RepositoryExporter(SidRepository repository, String exportPath)
        {
            m_Repository = repository;
            m_ExportPath = exportPath;
        }

        public void ExportAll(ExportCallbackDelegate callbackDelegate)
        {
              m_CallbackDelegate = callbackDelegate;
              m_CurrentProgress = 0;
              // There are ten fixed steps plus one per screen record and runnable. Transactions
              // report no per-item progress, so they are not counted. With 5 screens and 5
              // runnables the total is 20.
              m_TotalProgress = 10 + m_Repository.ScreenRecords.Count + m_Repository.RunnableManager.Runnables.Count;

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
            var dataElement = m_Repository.Borders.Export();
            ExportToXml("Borders.xml", dataElement);
        }

        public void ExportCheckFields()
        {
            ReportProgress(UIStrings.CheckFields);
            var dataElement = m_Repository.CheckFields.Export();
            ExportToXml("CheckFields.xml", dataElement);
        }

        public void ExportComboFields()
        {
            ReportProgress(UIStrings.ComboFields);
            var dataElement = m_Repository.ComboFields.Export();
            ExportToXml("ComboFields.xml", dataElement);
        }

        public void ExportConnections()
        {
            ReportProgress(UIStrings.Connections);
            var dataElement = m_Repository.ConnectionManager.Export();
            ExportToXml("Connections.xml", dataElement);
        }

        public void ExportFilters()
        {
            ReportProgress(UIStrings.Filters);
            var dataElement = m_Repository.Filters.Export();
            ExportToXml("Filters.xml", dataElement);
        }

        public void ExportForms()
        {
            ReportProgress(UIStrings.Forms);
            var dataElement = m_Repository.ScreenRecords.Export();
            ExportToXml("Forms.xml", dataElement);

            // Each screen gets its own file named after its ScreenID, passed through
            // ValidFileName. File.CreateText overwrites, so names that map to the same file name
            // leave only the last screen's file.
            foreach (var screenRecord in m_Repository.ScreenRecords)
            {
                var screenID = screenRecord.ScreenID;
                ReportProgress(screenID.Name);
                dataElement = screenRecord.ToXElement();

                var filename = PathHelper.ValidFileName(screenID.Name + ".xml");
                ExportToXml("Forms", filename, dataElement);
            }
        }

        public void ExportPromptButtons()
        {
            ReportProgress(UIStrings.PromptButtons);
            var dataElement = m_Repository.PromptButtons.Export();
            ExportToXml("PromptButtons.xml", dataElement);
        }

        public void ExportRules()
        {
            ReportProgress(UIStrings.GeneralRules);

            // The importer looks up the children by the names General, Categories, Policies and
            // ChangeManagement, so each ToXElement root must carry that name.
            XElement rulesElement = new XElement("Rules", new XAttribute("version", "10.0"));
            rulesElement.Add(m_Repository.General.ToXElement());
            rulesElement.Add(m_Repository.Categories.ToXElement());
            rulesElement.Add(m_Repository.Policies.ToXElement());
            rulesElement.Add(m_Repository.ChangeManagementRules.ToXElement());
            ExportToXml("Rules.xml", rulesElement);
        }

        public void ExportRunnables()
        {
            ReportProgress(UIStrings.Macros);
            var dataElement = m_Repository.RunnableManager.Export();
            ExportToXml("Logic.xml", dataElement);

            // Local runnables are skipped here. They get neither a per-item file nor a progress
            // report.
            foreach (Runnable runnable in m_Repository.RunnableManager.Runnables)
            {
                if (runnable.IsLocal)
                    continue;

                ReportProgress(runnable.Name);
                dataElement = runnable.ToXElement();

                var filename = PathHelper.ValidFileName(runnable.Name + ".xml");
                ExportToXml("Logic", filename, dataElement);

                if (!runnable.IsScript)
                    continue;

                var script = (Script)runnable;
                // The lowercased language name becomes the extension, e.g. a language "Python"
                // gives ".python".
                var ext = "."+script.ScriptLanguage.ToLower();

                // The subfolder matches the one CreateDirectories makes, and it is created before
                // this point because ExportToXml has just run for this runnable.
                var path = Path.Combine("Logic\\Scripts", PathHelper.ValidFileName(script.Name+ext));
                // The script source is written as plain text rather than XML.
                using (StreamWriter writer = File.CreateText(Path.Combine(m_ExportPath, path)))
                {
                    writer.Write(script.Source);
                    writer.Close();
                }
            }
        }

        public void ExportSubfiles()
        {
            ReportProgress(UIStrings.Subfiles);
            var dataElement = m_Repository.Subfiles.Export();
            ExportToXml("Subfiles.xml", dataElement);
        }

        public void ExportTransactions()
        {
            ReportProgress(UIStrings.Transactions);
            var dataElement = m_Repository.Transactions.Export();
            ExportToXml("Transactions.xml", dataElement);

            // Unlike forms and runnables, each transaction is written without a progress report,
            // which matches the total set in ExportAll.
            foreach (Transaction transaction in m_Repository.Transactions.Transactions)
            {
                dataElement = transaction.ToXElement();

                var filename = PathHelper.ValidFileName(transaction.Name + ".xml");
                ExportToXml("Transactions", filename, dataElement);
            }
        }

        public void ExportWebServices()
        {
            ReportProgress(UIStrings.WebServices);
            var dataElement = m_Repository.WebServices.Export();
            ExportToXml("WebServices.xml", dataElement);
        }

        private void ExportToXml(String filename, XElement rootElement)
        {
            ExportToXml(null, filename, rootElement);
        }

        /// <summary>
        /// Shared by every export. It recreates any missing folders, then writes one element as a
        /// whole file, replacing any existing file at that path.
        /// </summary>
        private void ExportToXml(String subFolder, String filename, XElement rootElement)
        {
            CreateDirectories();

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = Encoding.UTF8;
            settings.Indent = true;
            settings.IndentChars = "    ";
            settings.NewLineChars = Environment.NewLine;
            // Line breaks inside text content are normalised to NewLineChars, so the output uses
            // the platform's line ending throughout.
            settings.NewLineHandling = NewLineHandling.Replace;

            string path;
            // A null or empty subfolder puts the file directly in the export root.
            if (!String.IsNullOrEmpty(subFolder))
                path = Path.Combine(m_ExportPath, Path.Combine(subFolder, filename));
            else
                path = Path.Combine(m_ExportPath, filename);

            using (StreamWriter writer = File.CreateText(path))
            using (XmlWriter xmlWriter = XmlWriter.Create(writer, settings))
            {
                rootElement.WriteTo(xmlWriter);
                xmlWriter.Close();
                writer.Close();
            }

        }

        /// <summary>
        /// Called before each write; the existence checks make repeated calls cheap and harmless.
        /// Directory.CreateDirectory also creates parents, so the export root may be several levels
        /// deep.
        /// </summary>
        private void CreateDirectories()
        {
            if (!Directory.Exists(m_ExportPath))
                Directory.CreateDirectory(m_ExportPath);

            var path = Path.Combine(m_ExportPath, "Forms");
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            path = Path.Combine(m_ExportPath, "Logic");
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            path = Path.Combine(m_ExportPath, "Logic\\Scripts");
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            path = Path.Combine(m_ExportPath, "Transactions");
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
        }

        private void ReportProgress(String topic)
        {
            if (m_CallbackDelegate != null)
            {
                // Integer division truncates. With a total of 20, the fourth report (current 3)
                // gives 300 / 20 = 15.
                var percentComplete = (m_CurrentProgress * 100) / m_TotalProgress;

                m_CallbackDelegate(percentComplete, topic);
                ++m_CurrentProgress;
            }
        }
    }
}
