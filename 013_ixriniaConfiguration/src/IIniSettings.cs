namespace ixrinia.Configuration
{
    /// <summary>
    /// Settings kept in a solution .ini file, with a per-user companion file beside it.
    /// </summary>
    public interface IIniSettings : ISettings
    {
        /// <summary>
        /// The current settings file; null when nothing is loaded.
        /// </summary>
        string IniFile { get; }

        bool IsReadOnly { get; }

        new IIniDisplaySettings Display { get; }

        new IIniGeneralSettings General { get; }

        new IIniCommandSettings Commands { get; }

        new IIniKeyboardSettings Keyboard { get; }

        void Load(string iniFilePath);

        void Reload();

        void Unload();

        PreferenceSettings LoadPreferenceSettings();

        void SavePreferenceSettings(PreferenceSettings preferenceSettings);
    }
}
