/*
 * Holds five settings parts, each built by a virtual factory the first time its property is read
 * and then kept in its field, so later reads return that same object. The ISettings members
 * forward to the typed properties, so code using the interface and code using the class share one
 * set of objects.
 */
namespace ixrinia.Configuration
{
    /// <summary>
    /// Base of the settings objects. Each part is made on first use by its Create method, so a
    /// derived class can supply its own kind once its constructor has run.
    /// </summary>
    public abstract class Settings : ISettings
    {
        /// <summary>
        /// Null until the matching property is first read; a factory that returns null leaves it
        /// null, so that factory runs again on the next read.
        /// </summary>
        private DisplaySettings m_Display;
        private GeneralSettings m_General;
        private CommandSettings m_Commands;
        private KeyboardSettings m_Keyboard;
        private PreferenceSettings m_Preferences;

        public DisplaySettings Display => m_Display ?? (m_Display = CreateDisplaySettings());

        public GeneralSettings General => m_General ?? (m_General = CreateGeneralSettings());

        public CommandSettings Commands => m_Commands ?? (m_Commands = CreateCommandSettings());

        public KeyboardSettings Keyboard => m_Keyboard ?? (m_Keyboard = CreateKeyboardSettings());

        public PreferenceSettings Preferences => m_Preferences ?? (m_Preferences = CreatePreferenceSettings());

        IDisplaySettings ISettings.Display => Display;

        IGeneralSettings ISettings.General => General;

        ICommandSettings ISettings.Commands => Commands;

        IKeyboardSettings ISettings.Keyboard => Keyboard;

        IPreferenceSettings ISettings.Preferences => Preferences;

        /// <summary>
        /// Runs from the Display getter rather than a constructor, so an override can rely on state
        /// the derived constructor has already set.
        /// </summary>
        protected virtual DisplaySettings CreateDisplaySettings()
        {
            return new DisplaySettings();
        }

        protected virtual GeneralSettings CreateGeneralSettings()
        {
            return new GeneralSettings();
        }

        protected virtual CommandSettings CreateCommandSettings()
        {
            return new CommandSettings();
        }

        protected virtual KeyboardSettings CreateKeyboardSettings()
        {
            return new KeyboardSettings();
        }

        protected virtual PreferenceSettings CreatePreferenceSettings()
        {
            return new PreferenceSettings();
        }
    }
}
