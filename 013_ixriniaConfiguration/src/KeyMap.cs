/*
 * Holds one keyboard remap: a description, the key text that triggers it, and the keys sent to the
 * host in its place. Any property change marks the map changed. LoadKeyMap and SaveKeyMap store a
 * map as one quoted, comma-separated value under the Keyboard section of an INI file. Errors and
 * Validate report empty fields to ValidationOccurred subscribers.
 */
namespace ixrinia.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using Utilities;
    using Resources;
    using PInvoke;

    public class KeyMap : ObservableObject, IDataValidator, ICloneable
    {
        private string m_Description;
        private string m_KeyText;
        private char m_VKey;
        private char m_CtrlKey;
        private string m_NewKeys;
        private bool m_IsChanged;

        /// <summary>
        /// Create a new <see cref="KeyMap"/> object with no values set.
        /// </summary>
        public KeyMap()
        {
            // Set first, so a newly created map counts as unsaved.
            m_IsChanged = true;
            Description = StringResource.Load(Strings.KeyMaps__Descriptions__New_KeyMap, "New Keymap");
            KeyText = string.Empty;
            NewKeys = string.Empty;
            // The key fields are assigned directly, so no change notification is raised for them.
            m_VKey = '\0';
            m_CtrlKey = '\0';
        }

        /// <summary>
        /// Create a new <see cref="KeyMap" /> object with the specified values.
        /// </summary>
        /// <param name="keyText">Text forming the key strokes</param>
        /// <param name="newKeys">New key strokes from the host</param>
        /// <param name="description">Description of key map</param>
        public KeyMap(string keyText, string newKeys, string description = null)
        {
            Description = description ?? string.Empty;
            KeyText = keyText;
            NewKeys = newKeys;
            // Cleared last, so a map built from stored values starts unchanged even though the
            // sets above pass through OnPropertyChanged, which flags a change.
            IsChanged = false;
        }

        public static KeyMap LoadKeyMap(string iniFileName, string key)
        {
            StringBuilder value = new StringBuilder(1024);

            // A zero result returns null instead of a map.
            if (IniHelper.GetIniString(iniFileName, "Keyboard", key, "", value) == 0)
            {
                return null;
            }

            // Expects at least four fields that SplitQuoted can split on commas outside quotes.
            // Field 0 is the code page written by SaveKeyMap and is not read. Fields 1 to 3 are
            // the description, the key text and the new keys.
            string[] settingElements = StringHelper.SplitQuoted(value.ToString().TrimStart(), ',');
            string description = settingElements[1].TrimStart();

            // VKey and CtrlKey are not stored in the INI value, so they stay at their defaults
            // here.
            return new KeyMap(settingElements[2].TrimStart(), settingElements[3].TrimStart(), description);
        }


        public static void SaveKeyMap(string iniFileName, string key, KeyMap keyMap)
        {
            // Writes the fields in the order code page, description, key text and new keys. This
            // order matches the indexes LoadKeyMap reads.
            StringBuilder value = new StringBuilder(1024);
            value.Append("\"");
            value.Append(1200); //code page
            value.Append(",");   // comma
            value.Append("\"");
            value.Append(keyMap.Description);
            value.Append("\",");  /* description */
            value.Append("\"");
            value.Append(keyMap.KeyText);
            value.Append("\",");  /* key text */
            value.Append("\"");
            value.Append(keyMap.NewKeys);
            value.Append("\"");
            value.Append("\"");
            if (!IniHelper.PutIniString(iniFileName, "Keyboard", key, value.ToString()))
            {
                // On a failed write the map keeps its IsChanged flag, because the reset below is
                // never reached.
                throw new ApplicationException("Key Map internal error.");
            }
            keyMap.IsChanged = false;
        }

        /// <summary>
        /// The description of the keyboard remap
        /// </summary>
        public string Description
        {
            get { return m_Description; }
            set { SetProperty(ref m_Description, value); }
        }

        /// <summary>
        /// The keys being remapped
        /// </summary>
        public string KeyText
        {
            get { return m_KeyText; }
            set { SetProperty(ref m_KeyText, value); }
        }


        public char VKey
        {
            get { return m_VKey; }
            set { SetProperty(ref m_VKey, value); }
        }

        public char CtrlKey
        {
            get { return m_CtrlKey; }
            set { SetProperty(ref m_CtrlKey, value); }
        }

        /// <summary>
        /// The keystrokes sent to the host 
        /// </summary>
        public string NewKeys
        {
            get { return m_NewKeys; }
            set { SetProperty(ref m_NewKeys, value); }
        }

        /// <summary>
        /// Whether the settings have changed and should be saved
        /// </summary>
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

        #region IDataErrorInfo Members

        /// <summary>
        /// Builds a new dictionary on each read, keyed by property name. Whitespace-only text
        /// counts as empty, so a KeyText of "  " reports "Please specify a trigger key."
        /// </summary>
        public virtual IDictionary<string, string> Errors
        {
            get
            {
                var errors = new Dictionary<string, string>();
                if (string.IsNullOrEmpty(Description.Trim()))
                {
                    errors.Add("Description", "Please specify a description.\n");
                }
                if (string.IsNullOrEmpty(KeyText.Trim()))
                {
                    errors.Add("KeyText", "Please specify a trigger key.\n");
                }
                if (string.IsNullOrEmpty(NewKeys.Trim()))
                {
                    errors.Add("NewKeys", "Please specify the host keys to convert to.\n");
                }

                return errors;
            }
        }

        #endregion

        #region IDataValidation Members

        public virtual bool Validate()
        {
            // Reads Errors once, so subscribers and the return value see the same result.
            var errors = Errors;

            if (ValidationOccurred != null)
            {
                ValidationOccurred(this, new ValidationArgs(errors));
            }

            // Returns true when there are no errors. A null from an override of Errors also counts
            // as valid.
            return errors == null || errors.Count == 0;
        }


        public event EventHandler<ValidationArgs> ValidationOccurred;

        #endregion

        #region Implementation of ICloneable

        /// <summary>
        /// Built through the parameterless constructor, so the clone always starts with IsChanged
        /// true, whatever the source's flag is.
        /// </summary>
        public KeyMap Clone()
        {
            return new KeyMap
            {
                Description = this.Description,
                KeyText = this.KeyText,
                VKey = this.VKey,
                CtrlKey = this.CtrlKey,
                NewKeys = this.NewKeys
            };
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        #endregion
    } // End Of Class
}
