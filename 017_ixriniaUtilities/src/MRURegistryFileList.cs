/*
 * Keeps the MRU list in the user section of the registry at RegistryPath. A value named "MRUList"
 * holds one key character per entry, front of the list first, and each key character names a value
 * holding that entry's full path. The constructor stores the registry accessor and path and then
 * loads at once. Load rebuilds Files from those values in stored order. Save deletes the values of
 * entries that left the list, gives each unkeyed entry a free lowercase letter, writes its path,
 * and then rewrites "MRUList"; failures in either are only traced.
 */
using System;
using System.Diagnostics;

namespace ixrinia.Utilities
{
    /// <summary>
    /// Holds the list of files, persisted into the Windows Registry.
    /// </summary>
    public class MRURegistryFileList : MRUFileList
    {
 
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MRURegistryFileList"/> class.
        /// </summary>
        /// <param name="regPath">The registry path.</param>
        /// <param name="registry">Implementation of <see cref="IRegistry"/> to access the registry.</param>
        public MRURegistryFileList(string regPath, IRegistry registry)
        {
            // Both properties must be set before Load, which reads through Registry at
            // m_RegistryPath.
            Registry = registry;
            RegistryPath = regPath;
            Load();
        }
        #endregion Constructors

        private string m_RegistryPath;

        public string RegistryPath
        {
            get { return m_RegistryPath; }
            set
            {
                m_RegistryPath = value;
                // The value must not be null because EndsWith is called on it; TrimEnd drops every
                // trailing backslash, so "Software\\X\\\\" becomes "Software\\X".
                if (m_RegistryPath.EndsWith("\\", StringComparison.Ordinal))
                {
                    m_RegistryPath = m_RegistryPath.TrimEnd('\\');
                }
            }
        }

        private IRegistry Registry { get; }

        /// <summary>
        /// Reads from registry
        /// </summary>
        public void Load()
        {
            // Only Files is emptied; RemovedFiles keeps any entries still waiting to be deleted by
            // Save.
            Clear();

            try
            {
                // If "MRUList" is missing or is not a string, the list stays empty.
                if (Registry.TryGetValue(RegistrySection.User, m_RegistryPath, "MRUList", RegistryType.String, out object mruList) && ((mruList is string)))
                {
                    string filelist = (string)mruList;
                    // Each character is one key; for "cab" the values "c", "a" and "b" are read in
                    // that order.
                    for (int i = 0; i < filelist.Length; i++)
                    {
                        string keystr = filelist.Substring(i, 1);

                        if (Registry.TryGetValue(RegistrySection.User, m_RegistryPath, keystr, RegistryType.String, out object value) && ((value is string)))
                        {
                            if (((string)value).Length > 0)
                            {
                                string path = (string)value;
                                // With append the stored order is kept, since Add would otherwise
                                // insert at the front; passing the stored letter lets Save write
                                // the path back to the same value.
                                base.Add(keystr[0], path, append: true);
                                // Reading stops at the limit, so the extra stored values are never
                                // added and trimmed into RemovedFiles, where Save would delete
                                // them.
                                if (Count >= MaximumEntries)
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Entries read before the exception stay in the list.
                Trace.WriteLine("Reading MRU from Registry failed: " + ex.Message);
            }
        }
        
        /// <summary>
        /// Saves to registry.
        /// </summary>
        public override void Save()
        {
            try
            {
                // An entry with key '\0' was never written, so it has no value to delete.
                foreach (MRUEntry entry in RemovedFiles)
                {
                    if (entry.Key != '\0')
                    {
                        Registry.DeleteValue(RegistrySection.User, m_RegistryPath, entry.Key.ToString());
                    }
                }
                // If a delete throws, this line is not reached and the list is kept for the next
                // Save.
                RemovedFiles.Clear();

                string mruList = "";
                foreach (MRUEntry entry in Files)
                {
                    // An unkeyed entry gets the first lowercase letter that no entry in Files
                    // uses; with 'a' and 'c' taken it gets 'b', and its path is written at once.
                    if (entry.Key == '\0')
                    {
                        for (char letter = 'a'; letter <= 'z'; letter++)
                        {
                            bool found = false;
                            foreach (MRUEntry e in Files)
                            {
                                if (e.Key == letter)
                                {
                                    found = true;
                                    break;
                                }
                            }

                            if (!found)
                            {
                                entry.Key = letter;
                                Registry.SetValue(RegistrySection.User, m_RegistryPath, letter.ToString(), RegistryType.String, entry.FullPath,
                                            RegistryOption.CreateAlways);
                                break;
                            }
                        }
                    }
                    // Keys are collected in the current order of Files, front first.
                    mruList += entry.Key.ToString();
                }
                // Written after the per-key values, so every letter it lists already has a path
                // value stored.
                Registry.SetValue(RegistrySection.User, m_RegistryPath, "MRUList", RegistryType.String, mruList, RegistryOption.CreateAlways);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Saving MRU to Registry failed: " + ex.Message);
            }
        }
    }
}
