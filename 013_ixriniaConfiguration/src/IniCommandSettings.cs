/*
 * Keeps two command histories: a global one stored as keys C1, C2, … in the "Commands" section of
 * an INI file, and a per-user one stored as a "RecentCommands" XML section in the user settings.
 * The constructor rejects null user settings and loads only when the INI file has a non-blank file
 * name. Load reads the global list, then the user list, then calls Reset. Save writes only the
 * global list, while AddRecent writes the user list after every addition.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using ixrinia.Utilities;

namespace ixrinia.Configuration
{
    public class IniCommandSettings : CommandSettings, IIniCommandSettings
    {
        #region Private member variables

        private readonly IUserSettings m_SolutionUserSettings;

        #endregion

        #region Constructor

        public IniCommandSettings(IIniFile iniFile, IUserSettings solutionUserSettings) 
        {
            IniFile = iniFile;
            // The null check happens before Load, so LoadUserCommands can rely on the settings
            // object being present.
            m_SolutionUserSettings = solutionUserSettings ?? throw new ArgumentNullException(nameof(solutionUserSettings));

            if (string.IsNullOrWhiteSpace(IniFile.FileName)) { return; }

            Load();
        }

        #endregion Constructor

        #region Properties

        private IIniFile IniFile { get; }

        public bool IsReadOnly => IniFile.IsReadOnly;

        #endregion

        #region Public member functions

        public void Load()
        {
            m_GlobalHistory.Clear();

            // Get max commands
            MaxCommands = IniFile.GetInt("Commands", "MaxCommands", 50);

            // Get commands
            for (int command = 0; command < MaxCommands; command++)
            {
                string strKey = $"C{command + 1}";
                var buffer = new StringBuilder(256);
                if (IniFile.GetString("Commands", strKey,
                    string.Empty, buffer) == 0)
                {
                    // stop at the first missing entry
                    break;
                }

                // Splitting into at most two parts keeps any commas inside the command. For
                // example, "1200,"dir a,b"" becomes "1200" and ""dir a,b"", and trimming the
                // quotes leaves dir a,b.
                string[] strBuffer = buffer.ToString().TrimStart().Split(new[] { ',' }, 2);
                m_GlobalHistory.Add(strBuffer[1].TrimStart().Trim('"'));
            }

            LoadUserCommands();

            Reset();
        }

        public void Save()
        {
            var buffer = new StringBuilder(1024);
            IniFile.PutString("Commands", null, null);
            IniFile.PutInt("Commands",
                "MaxCommands", MaxCommands);

            // Set Global command history
            for (int command = 0; command < m_GlobalHistory.Count; command++)
            {
                string strKey = $"C{command + 1}";
                buffer.Clear();
                // The written value has the form "1200,"cmd"". Load trims the leading space,
                // splits at the first comma and strips all outer quotes, which gives back cmd.
                buffer.Append("\"");
                buffer.Append(1200);
                buffer.Append(",");
                buffer.Append("\"");
                buffer.Append(m_GlobalHistory[command]);
                buffer.Append("\"");
                buffer.Append("\"");

                if (!IniFile.PutString("Commands",
                    strKey, buffer.ToString()))
                {
                    // If any write fails, the remaining entries and the final flush are skipped.
                    return;
                }
            }

            // Flush
            IniFile.PutString(null, null, null);
        }

        #endregion

        #region Private user command functions

        private void LoadUserCommands()
        {
            m_UserHistory.Clear();
            try
            {
                XElement historyElement = m_SolutionUserSettings.GetSection("RecentCommands");

                if (historyElement != null)
                {
                    // Every descendant element counts as one entry. An element with no Command
                    // attribute adds null, because casting a missing XAttribute to string gives
                    // null.
                    foreach (string strCmd in historyElement.Descendants().Select(entry => (string)entry.Attribute("Command")))
                    {
                        m_UserHistory.Add(strCmd);
                    }
                }
            }
            // ReSharper disable once CatchAllClause
            catch (Exception ex)
            {
                Console.WriteLine(@"Failed to load from file '" + m_SolutionUserSettings.FileName + @"'. " + ex.Message);
            }
        }

        private void SaveUserCommands()
        {
            var historyElement = new XElement("RecentCommands");

            int count = 0;
            foreach (var command in m_UserHistory)
            {
                historyElement.Add(new XElement("Item", 
                    new XAttribute("Command", command)));
                count++;

                // Check if we can break earlier
                if (count >= MaxCommands)
                {
                    break;
                }
            }

            m_SolutionUserSettings.SetSection("RecentCommands", historyElement);
            // The section is replaced before saving, so a failed save is only logged to the
            // console and is not thrown to the caller.
            try
            {
                m_SolutionUserSettings.Save();
            }
            // ReSharper disable once CatchAllClause
            catch (Exception ex)
            {
                Console.WriteLine(@"Failed to save to file '" + m_SolutionUserSettings.FileName + @"'. " + ex.Message);
            }
        }

        #endregion

        #region ICommandSettings interface implementations
        
        public override void AddRecent(string strCommand)
        {
            base.AddRecent(strCommand);

            // Each AddRecent call writes the whole user history file again.
            SaveUserCommands();
        }

        #endregion
    }
}
