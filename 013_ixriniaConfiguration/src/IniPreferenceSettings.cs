/*
 * Loads and saves the preference values held by the base class, using the INI file named by the
 * given IniSettings. The constructor stores the settings and loads at once, so a new instance
 * already holds the file's values. Load reads older sections first and lets the Preferences
 * section override them, while Save writes every value back to Preferences alone.
 */
using ixrinia.Configuration.PInvoke;

namespace ixrinia.Configuration
{
    /// <summary>Provides access to preference settings stored in an INI file.
    /// </summary>
    public class IniPreferenceSettings : PreferenceSettings, IIniPreferenceSettings
    {
        /// <summary>
        /// Supplies the INI file path for every read and write; a null value makes Load throw on
        /// first use.
        /// </summary>
        private IniSettings IniSettings { get; }

        public IniPreferenceSettings(IniSettings settings)
        {
            this.IniSettings = settings;

            Load();
        }

        public void Load()
        {
            // Startup - Default = 3
            //
            // StatusHelp - Default = 1
            //
            // SmartControls - Default = 5
            //
            // Confirmations - Default = 65535

            m_ClosePopupVirtualKey = (uint)IniHelper.GetIniInt(IniSettings.IniFile, "Windows", "ClosePopup", 0);
            // Each value is read twice: the legacy section's result becomes the fallback for the
            // Preferences read, so a Preferences key wins and the legacy key counts only when
            // Preferences lacks it.
            m_ClosePopupVirtualKey = (uint)IniHelper.GetIniInt(IniSettings.IniFile, "Preferences", "ClosePopup", (int)m_ClosePopupVirtualKey);
            m_Position = (ushort)IniHelper.GetIniInt(IniSettings.IniFile, "Windows", "Position", 0);
            m_Position = (ushort)IniHelper.GetIniInt(IniSettings.IniFile, "Preferences", "Position", m_Position);
            m_Startup = (ushort)IniHelper.GetIniInt(IniSettings.IniFile, "User Interface", "Startup", 3);
            m_Startup = (ushort)IniHelper.GetIniInt(IniSettings.IniFile, "Preferences", "Startup", m_Startup);
            m_StatusHelp = (ushort)IniHelper.GetIniInt(IniSettings.IniFile, "User Interface", "StatusHelp", 1);
            m_StatusHelp = (ushort)IniHelper.GetIniInt(IniSettings.IniFile, "Preferences", "StatusHelp", m_StatusHelp);
            m_SmartControls = (ushort)IniHelper.GetIniInt(IniSettings.IniFile, "User Interface", "SmartControls", 5);
            m_SmartControls = (ushort)IniHelper.GetIniInt(IniSettings.IniFile, "Preferences", "SmartControls", m_SmartControls);
            // Example: with User Interface Confirmations=7 and no Preferences entry, m_Confirm is
            // 7; with neither entry it stays 65535.
            m_Confirm = (ushort)IniHelper.GetIniInt(IniSettings.IniFile, "User Interface", "Confirmations", 65535);
            m_Confirm = (ushort)IniHelper.GetIniInt(IniSettings.IniFile, "Preferences", "Confirmations", m_Confirm);
            m_Sounds = (ushort)IniHelper.GetIniInt(IniSettings.IniFile, "Preferences", "Sounds", 65535);
            m_IntermediateWait = (ushort)IniHelper.GetIniInt(IniSettings.IniFile, "Preferences", "SuppressScreen", INTERMEDIATE_WAIT);

            // Sounds, SuppressScreen and this value are read from Preferences alone; this one is
            // set through the property rather than a field.
            TimeoutRetryLimit = IniHelper.GetIniInt(IniSettings.IniFile, "Preferences", "TimeoutRetryLimit", 3);
        }

        public void Save()
        {
            // Nothing is written to Windows or User Interface, yet Load still reads them, so after
            // a save these Preferences entries shadow them.
            IniHelper.PutIniInt(IniSettings.IniFile, "Preferences", "ClosePopup", (int)m_ClosePopupVirtualKey);
            IniHelper.PutIniInt(IniSettings.IniFile, "Preferences", "Startup", m_Startup);
            IniHelper.PutIniInt(IniSettings.IniFile, "Preferences", "StatusHelp", m_StatusHelp);
            IniHelper.PutIniInt(IniSettings.IniFile, "Preferences", "SmartControls", m_SmartControls);
            IniHelper.PutIniInt(IniSettings.IniFile, "Preferences", "Confirmations", m_Confirm);
            IniHelper.PutIniInt(IniSettings.IniFile, "Preferences", "Position", m_Position);
            IniHelper.PutIniInt(IniSettings.IniFile, "Preferences", "Sounds", m_Sounds);
            IniHelper.PutIniInt(IniSettings.IniFile, "Preferences", "SuppressScreen", m_IntermediateWait);

            IniHelper.PutIniInt(IniSettings.IniFile, "Preferences", "TimeoutRetryLimit", TimeoutRetryLimit);

        }
    }
}
