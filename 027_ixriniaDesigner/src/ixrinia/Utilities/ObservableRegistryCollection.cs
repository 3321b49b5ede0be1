using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Security;
using Microsoft.Win32;
using ixrinia.Utilities.Logging;

namespace ixrinia.Utilities
{
    /// <summary>
    /// A most-recent-first list of strings (a history of entries typed into a combo box) kept in
    /// the current user's registry key, one value per entry named valueName0, valueName1, ...
    /// It is loaded on construction and saved by AddItem; at most MaxItems entries are kept.
    /// </summary>
    public class ObservableRegistryCollection : ObservableCollection<string>
    {
        public const int MaxItems = 20;

        private readonly string m_KeyPath;
        private readonly string m_ValueName;

        public ObservableRegistryCollection(string keyPath, string valueName)
        {
            m_KeyPath = keyPath;
            m_ValueName = valueName;
            try
            {
                using (RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(keyPath))
                {
                    for (int i = 0; key != null && i < MaxItems; i++)
                    {
                        if (!(key.GetValue(m_ValueName + i) is string value))
                            break;
                        Add(value);
                    }
                }
            }
            catch (Exception e) when (e is SecurityException || e is UnauthorizedAccessException || e is IOException)
            {
                DebugSingleton.Trace(LogCategory.Designer, "Error '{0}' reading history {1}.", e.Message, keyPath);
            }
        }

        /// <summary>
        /// Puts the entry first (moving it there if it is already listed), drops the oldest past
        /// MaxItems and saves the list.
        /// </summary>
        public void AddItem(string item)
        {
            int index = IndexOf(item);
            if (index > 0)
                Move(index, 0);
            else if (index < 0)
                Insert(0, item);
            while (Count > MaxItems)
                RemoveAt(Count - 1);
            Save();
        }

        private void Save()
        {
            try
            {
                using (RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(m_KeyPath))
                {
                    for (int i = 0; i < MaxItems; i++)
                    {
                        if (i < Count)
                            key.SetValue(m_ValueName + i, this[i]);
                        else
                            key.DeleteValue(m_ValueName + i, false);
                    }
                }
            }
            catch (Exception e) when (e is SecurityException || e is UnauthorizedAccessException || e is IOException)
            {
                DebugSingleton.Trace(LogCategory.Designer, "Error '{0}' saving history {1}.", e.Message, m_KeyPath);
            }
        }
    }
}
