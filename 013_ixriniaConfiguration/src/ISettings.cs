namespace ixrinia.Configuration
{
    /// <summary>
    /// The settings of a solution: display, general, command history, keyboard and preferences.
    /// </summary>
    public interface ISettings
    {
        IPreferenceSettings Preferences { get; }

        IDisplaySettings Display { get; }

        IGeneralSettings General { get; }

        ICommandSettings Commands { get; }

        IKeyboardSettings Keyboard { get; }
    }
}
