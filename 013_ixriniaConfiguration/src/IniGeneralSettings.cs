/*
 * Loads and saves the General section of an INI file: description, icon, shared and user
 * repository paths, a SmartFrame URL and an API key. Load reads each older key name first and
 * passes its value as the default for the newer key, so the newer key wins when present. Save
 * writes the newer names, passes null for LocalRepository, and then raises Saved.
 */
namespace ixrinia.Configuration
{
    using ixrinia.Utilities;
    using System;
    using System.ComponentModel;
    using System.Text;

    public class IniGeneralSettings : GeneralSettings, IIniGeneralSettings
    {
        public IniGeneralSettings(IIniFile iniFile)
        {
            IniFile = iniFile;
            if (!string.IsNullOrWhiteSpace(IniFile.FileName))
                Load();
        }

        private IIniFile IniFile { get; }

        public bool IsReadOnly => IniFile.IsReadOnly;

        // ------------------ Load / Save ---------------
        public void Load()
        {
            const int MaxPath = 261;
            StringBuilder sbRepository = new StringBuilder(MaxPath);
            StringBuilder sbDescription = new StringBuilder(256);
            StringBuilder sbIcon = new StringBuilder(MaxPath);

            IniFile.GetString("General", "Description", string.Empty, sbDescription);
            IniFile.GetString("General", "Icon", string.Empty, sbIcon);

            m_IniDescription = sbDescription.ToString();
            m_IniIcon = sbIcon.ToString();

            IniFile.GetString("General", "Repository", string.Empty, sbRepository); //Probably will never have a new value found, default kept for backward compatibility til needs to be removed.
            // SharedRepository overrides Repository; if both are missing or empty, the path falls
            // back to Newlook.sid under DataPathResolver.BasePath.
            IniFile.GetString("General", "SharedRepository", sbRepository.ToString(), sbRepository);
            if (sbRepository.ToString().Length == 0)
            {
                sbRepository.Append(DataPathResolver.BasePath + "\\Newlook.sid");
            }
            m_SharedRepository = sbRepository.ToString();

            IniFile.GetString("General", "LocalRepository", string.Empty, sbRepository); //Probably will never have a new value found, default kept for backward compatibility til needs to be removed.
            // UserRepository overrides LocalRepository; when neither is present, the local path
            // stays empty, with no further fallback.
            IniFile.GetString("General", "UserRepository", sbRepository.ToString(), sbRepository);
            m_LocalRepository = sbRepository.ToString();

            IniFile.GetString("General", "SmartFrameURL", string.Empty, sbRepository);
            StoredSmartFrameURL = sbRepository.ToString();

            IniFile.GetString("General", "GoogleMapsApiKey", string.Empty, sbRepository);
            m_GoogleMapsApiKey = sbRepository.ToString();
        }

        public void Save()
        {
            IniFile.PutString("General", "Description", m_IniDescription);
            IniFile.PutString("General", "Icon", m_IniIcon);
            IniFile.PutString("General", "SharedRepository", m_SharedRepository);
            IniFile.PutString("General", "LocalRepository", null);
            IniFile.PutString("General", "UserRepository", m_LocalRepository);
            IniFile.PutString("General", "SmartFrameURL", StoredSmartFrameURL);
            IniFile.PutString("General", "GoogleMapsApiKey", m_GoogleMapsApiKey);

            // Saved is raised only after every key has been written, so handlers see the new
            // values in the file.
            OnSaved();
        }

        public event EventHandler<SettingsSavedEventArgs> Saved;
        protected virtual void OnSaved()
        {
            Saved?.Invoke(this, new SettingsSavedEventArgs());
        }
    }
}
