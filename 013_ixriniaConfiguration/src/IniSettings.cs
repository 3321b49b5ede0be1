namespace ixrinia.Configuration
{
    using System;
    using System.IO;
    using System.Text;
    using Utilities;
    using Utilities.Platform;

    /// <summary>
    /// Manages Look settings stored in INI file
    /// </summary>
    public sealed class IniSettings : Settings, IIniSettings
    {
        /// <summary>
        /// Scheme name that can never be deleted; DeleteKeyScheme compares against it ignoring
        /// case.
        /// </summary>
        public const string FromSolutionSchemeName = "(From solution)";

        /// <summary>
        /// Also used as the INI key name under [Preferences], so renaming it changes the file
        /// format.
        /// </summary>
        public const string WaitForScreenDelayWhenBusy = "WaitForScreenDelayWhenBusy";
        public const string WaitForScreenDelayWhenIdle = "WaitForScreenDelayWhenIdle";

        private readonly IUserSettings m_SolutionUserSettings;
        private readonly IUserContext m_UserContext;

        /// <summary>
        /// Initializes a new instance of the <see cref="IniSettings" /> class.
        /// </summary>
        public IniSettings(IUserSettings solutionUserSettings, IUserContext userContext, IIniFile iniFile = null)
        {
            // Both dependencies are required; the INI file is optional and defaults to a new
            // IniFile.
            m_SolutionUserSettings = solutionUserSettings ?? throw new ArgumentNullException(nameof(solutionUserSettings));
            m_UserContext = userContext ?? throw new ArgumentNullException(nameof(userContext));
            InternalIniFile = iniFile ?? new IniFile();
        }

        private IIniFile InternalIniFile { get; }

        /// <summary>
        /// The name of the current settings INI file
        /// </summary>
        public string IniFile
        {
            get { return InternalIniFile.FileName; }
        }

        /// <summary>
        /// Whether the current settings INI file is read-only
        /// </summary>
        public bool IsReadOnly
        {
            get { return InternalIniFile.IsReadOnly; }
        }

        /// <summary>
        /// Gets display settings
        /// </summary>
        public IIniDisplaySettings Display
        {
            get { return (IIniDisplaySettings)base.Display; }
        }

        /// <summary>
        /// Gets general settings
        /// </summary>
        public IIniGeneralSettings General
        {
            get { return (IIniGeneralSettings)base.General; }
        }

        /// <summary>
        /// Gets command-related settings
        /// </summary>
        public IIniCommandSettings Commands
        {
            get { return (IIniCommandSettings)base.Commands; }
        }

        /// <summary>
        /// Gets keyboard settings
        /// </summary>
        public IIniKeyboardSettings Keyboard
        {
            get { return (IIniKeyboardSettings)base.Keyboard; }
        }

        /// <summary>
        /// Load settings from the specified fully-qualified INI file path.
        /// </summary>
        /// <param name="iniFilePath">Fully-qualified path of INI file.</param>
        public void Load(string iniFilePath)
        {
            // Order matters: the path is probed with a throwaway IniFile before the shared one is
            // repointed, so a bad path leaves the current settings untouched.
            if (string.IsNullOrEmpty(iniFilePath))
            {
                throw new ArgumentException("iniFilePath");
            }

            if (!File.Exists(iniFilePath))
            {
                throw new FileNotFoundException("INI file '" + iniFilePath + "' does not exist.", iniFilePath);
            }

            IniFile iniFile = new IniFile();

            iniFile.FileName = iniFilePath;

            // Validate the ini file
            StringBuilder sbIniFileValid = new StringBuilder("Invalid", 100);
            // The buffer is pre-filled with "Invalid" and the default is empty, so the check below
            // only fails if GetString leaves the buffer as it was.
            iniFile.GetString("Newlook", "Version", string.Empty, sbIniFileValid);
            if (string.CompareOrdinal(sbIniFileValid.ToString(), "Invalid") == 0)
            {
                throw new ArgumentException("INI file name");
            }

            // Rooted paths are kept as given; other paths are passed through
            // DataPathResolver.AbsoluteToRelative before being stored.
            string previousIniFile = InternalIniFile.FileName;
            InternalIniFile.FileName = Path.IsPathRooted(iniFilePath) ? iniFilePath : DataPathResolver.AbsoluteToRelative(iniFilePath);

            // A refused file puts the previous path back, so it never becomes the settings file.
            if (!IsIniFileValid)
            {
                InternalIniFile.FileName = previousIniFile;
                throw new Exception("Invalid settings file: '" + iniFilePath + "'.");
            }

            // Per-user companion file, e.g. "C:\a\look.ini" for user "bob" becomes
            // "C:\a\look.ini.bob".
            m_SolutionUserSettings.FileName = iniFilePath + "." + m_UserContext.Name;

            Reload();
        }

        /// <summary>
        /// Reloads the settings from the current INI file
        /// </summary>
        public void Reload()
        {
            // Each section reads from the shared InternalIniFile, so these only reflect the file
            // set by Load.
            Commands.Load();
            Display.Load();
            General.Load();
            Keyboard.Load();
            ((IniPreferenceSettings)Preferences).Load();
            LoadPreferenceSettings(Preferences);
        }

        /// <summary>
        /// Clears any loaded settings.
        /// </summary>
        public void Unload()
        {
            // Only clears the file names; values already loaded into the section objects stay in
            // memory.
            InternalIniFile.FileName = null;
            m_SolutionUserSettings.FileName = null;
        }

        /// <summary>
        /// Make a new <see cref="GeneralSettings"/> object
        /// </summary>
        protected override GeneralSettings CreateGeneralSettings()
        {
            return new IniGeneralSettings(InternalIniFile);
        }
        /// <summary>
        /// Make new <see cref="DisplaySettings"/> object
        /// </summary>
        protected override DisplaySettings CreateDisplaySettings()
        {
            return new IniDisplaySettings(InternalIniFile);
        }

        /// <summary>
        /// Make a new <see cref="KeyboardSettings"/> object
        /// </summary>
        protected override KeyboardSettings CreateKeyboardSettings()
        {
            return new IniKeyboardSettings(InternalIniFile);
        }

        /// <summary>
        /// Make a new <see cref="CommandSettings"/> object
        /// </summary>
        protected override CommandSettings CreateCommandSettings()
        {
            return new IniCommandSettings(InternalIniFile, m_SolutionUserSettings);
        }

        /// <summary>
        /// Make a new <see cref="IniPreferenceSettings" /> object
        /// </summary>
        protected override PreferenceSettings CreatePreferenceSettings()
        {
            // Reads the INI at creation time, so preferences reflect whichever file is current
            // when the base class first builds them.
            var preferences = new IniPreferenceSettings(this);
            LoadPreferenceSettings(preferences);
            return preferences;
        }

        /// <summary>
        /// Create a file name based on the passed in file name
        /// The new file name has an auto incremented suffix
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns></returns>
        public static string MakeNextFile(string fileName)
        {
            return IniSettingsHelper.MakeNextFile(fileName);
        }

        /// <summary>
        /// Test whether the file has been updated to the last settings version
        /// Return false if the files doesn't exist for example
        /// </summary>
        private bool IsIniFileValid
        {
            // Accepts either a [newlook] or a [newlook Display Scheme] section carrying a Version
            // key.
            get
            {
                // Don't test if the ini file does not exist
                if (!File.Exists(IniFile))
                {
                    return false;
                }

                StringBuilder sbIniFileValid = new StringBuilder(100);
                InternalIniFile.GetString("newlook", "Version", "Invalid", sbIniFileValid);
                if (sbIniFileValid.ToString().Equals("Invalid"))
                {
                    // The same buffer is reused; GetString is expected to overwrite it with the
                    // value or the "Invalid" default.
                    InternalIniFile.GetString("newlook Display Scheme", "Version", "Invalid", sbIniFileValid);
                    if (sbIniFileValid.ToString().Equals("Invalid"))
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Load preferences settings, filter default values.
        /// E.g. if Close Popup was not set in INI, then default to Application mode.
        /// The defaults stored in the preference settings object constructor are not used.
        /// 
        /// Retainded for backwards compatibility
        /// </summary>
        /// <returns>preference settings</returns>
        public PreferenceSettings LoadPreferenceSettings()
        {
            var preferences = new PreferenceSettings();

            LoadPreferenceSettings(preferences);

            return preferences;
        }

        /// <summary>
        /// Load preferences settings into preference settings object, filter default values.
        /// E.g. if Close Popup was not set in INI, then default to Application mode.
        /// The defaults stored in the preference settings object constructor are not used.
        /// </summary>
        private void LoadPreferenceSettings(PreferenceSettings preferenceSettings)
        {
            // Empty or missing means false; "true"/"false" parse normally; of any other text only
            // the legacy "1" and "-1" read as true.
            bool ParseHideConnectionDialog(IIniFile innerIniFile)
            {
                innerIniFile.GetString("Preferences", "HideConnectionDialog", string.Empty, out string value);

                if (string.IsNullOrEmpty(value))
                {
                    return false;
                }

                if (bool.TryParse(value, out var result))
                {
                    return result;
                }

                return value.Equals("1", StringComparison.Ordinal) || value.Equals("-1", StringComparison.Ordinal);
            }
            // Legacy [Windows] and [User Interface] values act as defaults that the [Preferences]
            // section overrides when present.
            preferenceSettings.ClosePopup = (VirtualKey)InternalIniFile.GetInt("Windows", "ClosePopup", 0);
            preferenceSettings.ClosePopup = (VirtualKey)InternalIniFile.GetInt("Preferences", "ClosePopup", (int)preferenceSettings.ClosePopup);

            // Bit 0 = splash screen, bit 1 = connection dialog; default 3 enables both.
            ushort startup = (ushort)InternalIniFile.GetInt("User Interface", "Startup", 3);
            startup = (ushort)InternalIniFile.GetInt("Preferences", "Startup", startup);
            preferenceSettings.SplashScreen = ((startup & 1) == 1);
            preferenceSettings.ConnectionDialog = ((startup & 2) == 2);

            // Bit 0 = grid, bit 1 = command entry, bit 2 = combo; default 5 leaves command entry
            // off.
            ushort smartControls = (ushort)InternalIniFile.GetInt("User Interface", "SmartControls", 5);
            smartControls = (ushort)InternalIniFile.GetInt("Preferences", "SmartControls", smartControls);
            preferenceSettings.SmartGridOption = ((smartControls & 1) == 1);
            preferenceSettings.SmartCommandEntry = ((smartControls & 2) == 2);
            preferenceSettings.SmartCombo = ((smartControls & 4) == 4);

            // Default 65535 turns every confirmation on. Bits: 1 delete, 2 cancel, 4 disconnect, 8
            // exit.
            ushort confirmations = (ushort)InternalIniFile.GetInt("User Interface", "Confirmations", 65535);
            confirmations = (ushort)InternalIniFile.GetInt("Preferences", "Confirmations", confirmations);
            preferenceSettings.ConfirmDelete = ((confirmations & 1) == 1);
            preferenceSettings.ConfirmCancel = ((confirmations & 2) == 2);
            preferenceSettings.ConfirmDisconnect = ((confirmations & 4) == 4);
            preferenceSettings.ConfirmExit = ((confirmations & 8) == 8);

            ushort sounds = (ushort)InternalIniFile.GetInt("Preferences", "Sounds", 65535);
            preferenceSettings.Sounds = ((sounds & 1) == 1);
            // Values are in milliseconds; the ushort cast wraps anything above 65535.
            preferenceSettings.IntermediateWait = (ushort)InternalIniFile.GetInt("Preferences", "SuppressScreen", 1000);
            preferenceSettings.WaitForScreenDelayWhenBusy = TimeSpan.FromMilliseconds(InternalIniFile.GetInt("Preferences", WaitForScreenDelayWhenBusy, 10000));
            preferenceSettings.WaitForScreenDelayWhenIdle = TimeSpan.FromMilliseconds(InternalIniFile.GetInt("Preferences", WaitForScreenDelayWhenIdle, 600));
            preferenceSettings.TimeoutRetryLimit = InternalIniFile.GetInt("Preferences", "TimeoutRetryLimit", 3);
            preferenceSettings.HideConnectionDialog = ParseHideConnectionDialog(InternalIniFile);
        }

        /// <summary>
        /// Save the preference settings - only updates the parameters that have changed.
        /// Use PreferenceSettings.Save instead of this method.
        /// </summary>
        /// <param name="preferenceSettings">Preference settings to save</param>
        public void SavePreferenceSettings(PreferenceSettings preferenceSettings)
        {
            // Starts from the load defaults; every known bit is then set or cleared explicitly.
            int startup = 3;
            Set(ref startup, preferenceSettings.SplashScreen, 1);
            Set(ref startup, preferenceSettings.ConnectionDialog, 2);

            int smartControls = 5;
            Set(ref smartControls, preferenceSettings.SmartGridOption, 1);
            Set(ref smartControls, preferenceSettings.SmartCommandEntry, 2);
            Set(ref smartControls, preferenceSettings.SmartCombo, 4);

            // Read from the legacy [User Interface] key, not [Preferences], so unknown high bits
            // come from there; e.g. 65535 with ConfirmExit off saves 65527.
            int confirmations = (ushort)InternalIniFile.GetInt("User Interface", "Confirmations", 65535);
            Set(ref confirmations, preferenceSettings.ConfirmDelete, 1);
            Set(ref confirmations, preferenceSettings.ConfirmCancel, 2);
            Set(ref confirmations, preferenceSettings.ConfirmDisconnect, 4);
            Set(ref confirmations, preferenceSettings.ConfirmExit, 8);

            // Starting from the stored value keeps bits other than bit 0 as they were.
            int sounds = (ushort)InternalIniFile.GetInt("Preferences", "Sounds", 65535);
            Set(ref sounds, preferenceSettings.Sounds, 1);

            InternalIniFile.PutInt("Preferences", "ClosePopup", (int)preferenceSettings.ClosePopup);
            InternalIniFile.PutInt("Preferences", "Startup", startup);
            InternalIniFile.PutInt("Preferences", "SmartControls", smartControls);
            InternalIniFile.PutInt("Preferences", "Confirmations", confirmations);
            InternalIniFile.PutInt("Preferences", "Sounds", sounds);
            InternalIniFile.PutInt("Preferences", "SuppressScreen", preferenceSettings.IntermediateWait);
            InternalIniFile.PutInt("Preferences", WaitForScreenDelayWhenBusy, (int)preferenceSettings.WaitForScreenDelayWhenBusy.TotalMilliseconds);
            InternalIniFile.PutInt("Preferences", WaitForScreenDelayWhenIdle, (int)preferenceSettings.WaitForScreenDelayWhenIdle.TotalMilliseconds);
            InternalIniFile.PutInt("Preferences", "TimeoutRetryLimit", preferenceSettings.TimeoutRetryLimit);
            InternalIniFile.PutString("Preferences", "HideConnectionDialog", preferenceSettings.HideConnectionDialog.ToString());

            // When a detached object was saved, the live Preferences are re-read so they match the
            // file.
            if (preferenceSettings != Preferences)
            {
                LoadPreferenceSettings(Preferences);
            }
        }

        public static void CreateIniFile(string iniFilename)
        {
            CreateIniFile(iniFilename, null);
        }

        public static void CreateIniFile(string iniFilename, string repositorySidFile)
        {
            using var writer = new StreamWriter(iniFilename);
            CreateIniFile(writer, repositorySidFile);
        }

        /// <summary>
        /// Writes the header that IsIniFileValid looks for; without [newlook] Version the file is
        /// rejected on Load.
        /// </summary>
        public static void CreateIniFile(StreamWriter writer, string repositorySidFile = null)
        {
            writer.WriteLine("[newlook]");
            writer.WriteLine("Version=9.0");
            writer.WriteLine("Release=1");
            writer.WriteLine("FileVersion=1");
            writer.WriteLine("CodePage=1200");

            if (!string.IsNullOrWhiteSpace(repositorySidFile))
            {
                writer.WriteLine("[General]");
                writer.WriteLine("SharedRepository=" + repositorySidFile);
            }
        }

        /// <summary>
        /// Sets or clears flagMask in options; e.g. options 5, flag false, mask 4 gives 1.
        /// </summary>
        internal static void Set(ref int options, bool flag, int flagMask)
        {
            if (flag)
            {
                options |= flagMask;
            }
            else
            {
                options &= ~flagMask;
            }
        }
    }
}
