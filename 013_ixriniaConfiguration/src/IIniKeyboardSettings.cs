using System.Collections.ObjectModel;

namespace ixrinia.Configuration
{
    /// <summary>
    /// Keyboard settings kept in the solution .ini file; key schemes are the .nlk files beside it
    /// and the solution's own scheme inside it.
    /// </summary>
    public interface IIniKeyboardSettings : IKeyboardSettings, System.ComponentModel.INotifyPropertyChanged
    {
        bool IsReadOnly { get; }

        ObservableCollection<KeyScheme> KeySchemes { get; }

        KeyScheme KeySchemeFromIniFile { get; }

        void Load();

        void Save();

        KeyScheme NewKeyScheme(string name);

        KeyScheme DuplicateKeyScheme(string name, KeyScheme copyFrom);

        bool DeleteKeyScheme(KeyScheme keyScheme);
    }
}
