/*
 * Holds a named key scheme, tied to a file, with its list of keymaps. Callers only see the keymaps
 * through a read-only view, and changes go through AddKeyMap and RemoveKeyMap. Changing the name
 * or file, adding or removing a map, or a map reporting IsChanged true all set IsChanged on the
 * scheme.
 */
namespace ixrinia.Configuration
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using Utilities;

    public class KeyScheme : ObservableObject, IKeyScheme
    {

        private string m_Name;
        private string m_File;
        private bool m_IsChanged;
        private readonly ObservableCollection<KeyMap> m_KeyMaps;
        /// <summary>
        /// Created on first read and wraps m_KeyMaps itself, so it reflects later adds and removes.
        /// </summary>
        private ReadOnlyObservableCollection<KeyMap> m_ReadOnlyKeyMaps;

        public KeyScheme()
        {
            m_KeyMaps = new ObservableCollection<KeyMap>();
            m_Name = string.Empty;
        }

        public ReadOnlyObservableCollection<KeyMap> KeyMaps
        {
            get
            {
                return m_ReadOnlyKeyMaps ?? (m_ReadOnlyKeyMaps = new ReadOnlyObservableCollection<KeyMap>(m_KeyMaps));
            }
        }

        IReadOnlyList<KeyMap> IKeyScheme.KeyMaps => KeyMaps;

        public override string ToString()
        {
            return Name;
        }

        public string Name
        {
            get { return m_Name; }
            set { SetProperty(ref m_Name, value); }
        }

        public string File
        {
            get { return m_File; }
            set { SetProperty(ref m_File, value); }
        }

        public bool IsChanged
        {
            get { return m_IsChanged; }
            set { SetProperty(ref m_IsChanged, value); }
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            // Avoids a recursion problem where setting IsChanged calls OnPropertyChanged again
            if (propertyName != "IsChanged")
            {
                IsChanged = true;
            }
            base.OnPropertyChanged(propertyName);
        }

        public KeyMap AddKeyMap()
        {
            var keyMap = new KeyMap();
            return AddKeyMap(keyMap);
        }

        /// <summary>
        /// Renames the given map until its description is unique among the existing maps. The
        /// suffix is always built from the original text. For example, with "New Keymap" and "New
        /// Keymap (2)" present, the loop tries "(2)", finds it taken, and settles on "New Keymap
        /// (3)".
        /// </summary>
        public KeyMap AddKeyMap(KeyMap keyMap)
        {
            string originalDescription = keyMap.Description;
            int number = 2;
            while (true)
            {
                int i = 0;
                for (; i < KeyMaps.Count; i++)
                {
                    if (KeyMaps[i].Description == keyMap.Description)
                        break;
                }

                if (i == KeyMaps.Count)
                    break;

                keyMap.Description = string.Format("{0} ({1})", originalDescription, number);
                number++;
            }
            // The handler is attached through WeakEventHandler.Wrap, with a callback that detaches
            // it from keyMap.PropertyChanged.
            keyMap.PropertyChanged += WeakEventHandler.Wrap<PropertyChangedEventHandler>(OnKeyMapPropertyChanged, eventHandler => keyMap.PropertyChanged -= eventHandler);
            m_KeyMaps.Add(keyMap);
            IsChanged = true;
            return keyMap;
        }

        private void OnKeyMapPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            KeyMap keymap = (KeyMap)sender;
            if (propertyChangedEventArgs.PropertyName == "IsChanged")
            {
                // Only a map turning changed is passed up. A map reset to unchanged does not clear
                // the scheme's flag.
                if (keymap.IsChanged == true)
                {
                    IsChanged = true;
                }
            }
        }

        public void RemoveKeyMap(KeyMap keyMap)
        {
            m_KeyMaps.Remove(keyMap);
            // Set even when keyMap was not in the list.
            IsChanged = true;
        }
    }
}
