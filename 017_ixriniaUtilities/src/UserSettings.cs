using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace ixrinia.Utilities
{
    /// <summary>
    /// User settings are saved per user, but since both UserScope and ApplicationScope require the assembly-qualified type name of the class preceding the settings instance, the path cannot be changed. 
    /// This class behaves similar to the system-defined settings classes, but is stored in a different location without using isolated storage and has a shorter fullname.
    /// <para>Settings can also be stored at the local user level, but as a separate application, and not as a SXS sharable component. Also, by keeping the full typename the same as
    /// displayed in the wireframe or RI window, the settings file will be identical to the one generated in the product, making it possible to import/export settings between the two.</para>
    /// </summary>
    public abstract class UserSettings : IUserSettings
    {
        protected readonly object s_Lock = new object();

        protected XDocument m_XmlDocument;
        public abstract string FileName { get; set; }

        public string RootNodeName { get; }

        protected UserSettings(string rootNodeName)
        {
            this.RootNodeName = rootNodeName;
        }

        protected void Load()
        {
            lock (this.s_Lock)
            {
                // The file is read at most once per instance. Later calls, including those from
                // Save, reuse the document already in memory.
                if (this.m_XmlDocument != null)
                {
                    return;
                }

                // A missing or zero-length file is treated the same: the result is a new document
                // containing only the root element.
                if (File.Exists(this.FileName) && new FileInfo(this.FileName).Length > 0)
                {
                    var settings = new XmlReaderSettings()
                    {
                        IgnoreWhitespace = true
                    };

                    using (XmlReader xmlReader = XmlReader.Create(this.FileName, settings))
                    {
                        try
                        {
                            this.m_XmlDocument = XDocument.Load(xmlReader);
                        }
                        catch (Exception e)
                        {
                            // A file that fails to parse is replaced by an empty document, and the
                            // next Save overwrites the file with it.
                            Console.WriteLine("Failed to load from file '" + this.FileName + "'. " + e.Message);
                        }
                    }
                }

                if (this.m_XmlDocument == null)
                {
                    this.m_XmlDocument = new XDocument();
                }

                // Guarantees a root element, so GetSection and SetSection can always reach Root
                // after Load.
                if (this.m_XmlDocument.Root == null)
                {
                    this.m_XmlDocument.Add(new XElement(this.RootNodeName));
                }
            }
        }

        public void Save()
        {
            // Save, GetSection and SetSection take the lock again when they call Load. This works
            // because the lock is reentrant for the same thread.
            lock (this.s_Lock)
            {
                try
                {
                    // Loads before saving to avoid any race conditions
                    this.Load();

                    if (m_XmlDocument == null || string.IsNullOrWhiteSpace(this.FileName))
                    {
                        return;
                    }

                    var settings = new XmlWriterSettings()
                    {
                        Encoding = Encoding.UTF8,
                        Indent = true,
                        IndentChars = "    "
                    };

                    using (XmlWriter xmlWriter = XmlWriter.Create(this.FileName, settings))
                    {
                        this.m_XmlDocument.Save(xmlWriter);
                    }
                }
                catch (Exception e)
                {
                    // Save errors are only written to the console. The caller is never told that
                    // the settings were not stored.
                    Console.WriteLine("Failed to save to file '" + this.FileName + "'. " + e.Message);
                }
            }
        }

        public XElement GetSection(string section)
        {
            lock (this.s_Lock)
            {
                this.Load();
                // Returns null when the section is absent.
                return this.m_XmlDocument?.Root?.Element(section);
            }
        }

        public void SetSection(string section, XElement element)
        {
            lock (this.s_Lock)
            {
                this.Load();

                XElement existingSection = this.m_XmlDocument?.Root?.Element(section);

                if (existingSection != null)
                {
                    // Only the first element with this name is replaced; any later duplicates stay
                    // in the document.
                    existingSection.ReplaceWith(element);
                }
                else
                {
                    this.m_XmlDocument?.Root?.Add(element);
                }
            }
        }
    }

    /// <summary>
    /// GlobalUserSettings are saved at the user level
    /// </summary>
    public class GlobalUserSettings : UserSettings
    {
        public static UserSettings Instance { get; } = new GlobalUserSettings();

        public override string FileName
        {
            // The path is fixed and the setter always throws, so the single Instance always writes
            // to the same file.
            get => DefaultFileName;
            set => throw new NotSupportedException();
        }

        public static string DefaultFileName
        {
            get
            {
                // Each read creates any missing folders, so callers can open the returned path
                // without preparing it first.
                var folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                folder = Path.Combine(folder, "ixrinia");

                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                // NOTE: We need to make sure that the settings folder only uses 'Major.Minor'. 
                folder = Path.Combine(folder, "11.1");

                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                return Path.Combine(folder, "UserSettings.config");
            }
        }

        private GlobalUserSettings() : base("UserSettings")
        {

        }
    }
}
