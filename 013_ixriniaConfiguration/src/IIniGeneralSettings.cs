using System;

namespace ixrinia.Configuration
{
    public interface IIniGeneralSettings : IGeneralSettings
    {
        bool IsReadOnly { get; }

        void Load();

        void Save();

        event EventHandler<SettingsSavedEventArgs> Saved;
    }
}
