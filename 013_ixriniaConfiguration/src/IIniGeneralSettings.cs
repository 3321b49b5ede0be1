using System;

namespace ixrinia.Configuration
{
    public interface IIniGeneralSettings : IGeneralSettings, System.ComponentModel.INotifyPropertyChanged
    {
        bool IsReadOnly { get; }

        void Load();

        void Save();

        /// <summary>
        /// Announces a save through SettingsSavedEventArgs.
        /// </summary>
        event EventHandler<SettingsSavedEventArgs> Saved;
    }
}
