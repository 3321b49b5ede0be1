/*
 * Keeps the list of key schemes, the scheme loaded from the INI file, the key option bits and the
 * name of the selected scheme. An empty stored scheme name stands for the INI file's scheme.
 * Deleting a scheme queues its file in m_SchemesToDelete. GetKeyMappedText uses the INI scheme to
 * turn a virtual key into the key text mapped to it. Changes to the scheme list are raised as a
 * KeySchemes property change.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using ixrinia.Configuration.PInvoke;
using ixrinia.Utilities;

namespace ixrinia.Configuration
{
    public class KeyboardSettings : ObservableObject, IKeyboardSettings
    {
        protected ObservableRangedCollection<KeyScheme> m_KeySchemes;
        protected KeyScheme m_KeySchemeFromIniFile;
        protected ushort m_KeyOptions;
        /// <summary>
        /// Empty means the INI file's scheme is selected. The CurrentKeyScheme setter stores that
        /// scheme's name as empty.
        /// </summary>
        protected string m_CurrentKeyScheme;
        protected string m_LastKeyScheme;

        /// <summary>
        /// Files of deleted schemes, collected here for removal later.
        /// </summary>
        protected List<string> m_SchemesToDelete;

        public KeyboardSettings()
        {
            m_SchemesToDelete = new List<string>();
            m_KeySchemes = new ObservableRangedCollection<KeyScheme>();
            m_KeySchemes.CollectionChanged += OnKeySchemesChanged;
        }


        public ObservableCollection<KeyScheme> KeySchemes
        {
            get { return m_KeySchemes; }
        }

        public KeyScheme KeySchemeFromIniFile
        {
            get { return m_KeySchemeFromIniFile; }
        }

        public bool UseFieldExit
        {
            get
            {
                // Bit 0x0002 of the option word. For example, clearing it turns 0x0003 into
                // 0x0001.
                return (m_KeyOptions & 0x0002) != 0;
            }
            set
            {
                if (value)
                {
                    m_KeyOptions |= 0x0002;
                }
                else
                {
                    m_KeyOptions = (ushort)(m_KeyOptions & ~0x0002);
                }
                OnPropertyChanged("UseFieldExit");
                // Raised for both names because both properties read the same field.
                OnPropertyChanged("KeyOptions");
            }
        }

        public short KeyOptions
        {
            get
            {
                // Keeps the same 16 bits, so 0xFFFF reads as -1 and -1 is stored back as 0xFFFF.
                return (short)m_KeyOptions;
            }
            set
            {
                SetProperty(ref m_KeyOptions, (ushort)value, "KeyOptions", new string[] { "UseFieldExit" });
            }
        }

        public KeyScheme AppliedKeyScheme
        {
            get
            {
                // Returns the first scheme whose name matches, or null when none does.
                return KeySchemes
                    .FirstOrDefault(keyScheme => keyScheme.Name == this.CurrentKeyScheme);
            }
        }

        IKeyScheme IKeyboardSettings.AppliedKeyScheme => this.AppliedKeyScheme;

        public string CurrentKeyScheme
        {
            get
            {
                // A null field is not empty, so it is returned as null. An empty field needs
                // KeySchemeFromIniFile to be set.
                if (m_CurrentKeyScheme != string.Empty)
                {
                    return m_CurrentKeyScheme;
                }
                else
                {
                    return KeySchemeFromIniFile.Name;
                }
            }
            set
            {
                if (value == CurrentKeyScheme)
                {
                    return;
                }

                if (value == KeySchemeFromIniFile.Name)
                {
                    // Stores the INI file's scheme as empty, so the getter keeps following that
                    // scheme's current name.
                    value = string.Empty;
                }

                m_CurrentKeyScheme = value;
                OnPropertyChanged("CurrentKeyScheme");
            }
        }

        public string LastKeyScheme
        {
            get { return m_LastKeyScheme; }
            set { SetProperty(ref m_LastKeyScheme, value, "LastKeyScheme"); }
        }



        public override string ToString()
        {
            return "KeySchemes";
        }


        private KeyMap FindMatchingKeyMap(KeyScheme keyScheme, string keyDescription)
        {
            if (keyScheme == null)
                return null;

            foreach (KeyMap keyMap in keyScheme.KeyMaps)
            {
                // For example, a description "Help" matches a map whose NewKeys is exactly
                // "{Help}". The comparison is ordinal and the first match wins.
                string key = "{" + keyDescription + "}";
                if (string.CompareOrdinal(keyMap.NewKeys, key) == 0)
                {
                    return keyMap;
                }
            }
            return null;
        }


        /// <summary>
        /// Returns null when the key has no description, no map in the INI scheme targets it, or
        /// MapVirtualKey gives 0. Otherwise it returns the mapped key text.
        /// </summary>
        public string GetKeyMappedText(VirtualKey vKey)
        {
            string keyStr = VirtualKeyDescriptions.GetKeyDesc(vKey);
            string keyMappedTo = null;
            if (!string.IsNullOrEmpty(keyStr))
            {
                KeyMap keyMap = FindMatchingKeyMap(m_KeySchemeFromIniFile, keyStr);
                if (keyMap != null)
                {
                    keyMappedTo = keyMap.KeyText;

                    // Special case for Function keys F13 to F24 for old keyboards
                    int keyboardType = KeyboardHelper.GetKeyboardType(2);
                    // On a keyboard type below 24, F13 to F24 are given as Shift plus the key
                    // twelve codes lower. For example, F13 becomes Shift with the description of
                    // F1.
                    if (keyboardType < 24 && (int)vKey >= (int)VirtualKey.VK_F13 && (int)vKey <= (int)VirtualKey.VK_F24)
                    {
                        keyMappedTo = VirtualKeyDescriptions.GetKeyDesc(VirtualKey.VK_SHIFT) + "+" + VirtualKeyDescriptions.GetKeyDesc((VirtualKey)((int)vKey - 12));
                    }
                    else
                    {
                        uint newKey = KeyboardHelper.MapVirtualKey((uint)vKey, 0);
                        if (newKey == 0)
                        {
                            return null;
                        }
                        keyMappedTo = keyMap.KeyText;
                    }

                    // Give custom key maps precendence, e.g. CTRL+F1 then HELP
                    if (!string.IsNullOrEmpty(keyMappedTo))
                    {
                        // If the mapped text is itself the target of another map, an empty string
                        // is returned so that map takes precedence.
                        keyMap = FindMatchingKeyMap(m_KeySchemeFromIniFile, keyMappedTo);
                        if (keyMap != null)
                            keyMappedTo = string.Empty;
                    }
                }
            }
            return keyMappedTo;
        }

        public KeyScheme NewKeyScheme(string name)
        {
            // The scheme starts marked changed. Adding it raises KeySchemes through
            // OnKeySchemesChanged.
            var scheme = new KeyScheme { Name = name, IsChanged = true };
            KeySchemes.Add(scheme);
            return scheme;
        }

        public KeyScheme DuplicateKeyScheme(string name, KeyScheme copyFrom)
        {
            // The copy gets no File, so it is a new unsaved scheme.
            var scheme = new KeyScheme { Name = name, IsChanged = true };
            foreach (KeyMap map in copyFrom.KeyMaps)
            {
                // Each copied map is first added as "New Keymap" and only then given the source
                // description. Descriptions therefore come over unchanged, and VKey and CtrlKey
                // are not copied.
                KeyMap newMap = scheme.AddKeyMap();
                newMap.Description = map.Description;
                newMap.KeyText = map.KeyText;
                newMap.NewKeys = map.NewKeys;
            }
            KeySchemes.Add(scheme);
            return scheme;
        }

        public bool DeleteKeyScheme(KeyScheme keyScheme)
        {
            // The scheme named "(From solution)" cannot be deleted. The name is compared ignoring
            // case.
            if (string.Compare(IniSettings.FromSolutionSchemeName, keyScheme.Name, System.StringComparison.OrdinalIgnoreCase) == 0)
            {
                return false;
            }
            if (!string.IsNullOrEmpty(keyScheme.File))
            {
                m_SchemesToDelete.Add(keyScheme.File);
            }
            // Returns true even when the scheme was not in the list.
            KeySchemes.Remove(keyScheme);
            return true;
        }

        private void OnKeySchemesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("KeySchemes");
        }
    }
}
