/*
 * Adds explicit Load and Save steps to observable preference settings.
 */
using System.ComponentModel;

namespace ixrinia.Configuration
{
    public interface IIniPreferenceSettings : IPreferenceSettings, INotifyPropertyChanged
    {
        void Load();
        void Save();
    }
}
