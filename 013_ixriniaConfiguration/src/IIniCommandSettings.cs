namespace ixrinia.Configuration
{
    /// <summary>
    /// The command history backed by an ini file, with Load and Save.
    /// </summary>
    public interface IIniCommandSettings : ICommandSettings
    {
        bool IsReadOnly { get; }

        void Load();

        void Save();
    }
}
