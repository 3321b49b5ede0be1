using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Text;

namespace ixrinia.Utilities
{
    /// <summary>
    /// Provides a simple mechanism for managing a MRU list and storing it into a
    /// persistence medium (registry, files, isolated storage, databases, etc).
    /// The last thing done by the interested client application is the load of this
    /// list. This list *must* be loaded before being used.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The Add() algorithm works as follows:
    /// when a new file is added let its new key be 'X'. The entry is added at
    /// the front of the list. If the element already existed before it's first
    /// removed from its old position, then all files from 'A' to 'X-1' are moved
    /// down one position, the file changes its key to 'A' and is added to front.
    /// Thus all keys are preserved.
    /// </para>
    /// <para>
    /// The last 'N'=MaximumEntries files are considered the "active" files. Older
    /// files are kept persistent (have saved an assigned or previously assigned
    /// key/alphabet) but are not active (the are not included saved ergo lost after
    /// the application is terminated) and are saved in the list RemovedFiles.
    /// RemovedFiles is to be used by a descendant that handles persistency. It
    /// should use the RemovedFiles by deleting all entries on Save and the just
    /// removed files in this list (the save should only add entries and not clear the list,
    /// being an incremental save method).
    /// </para>
    /// </remarks>
    public abstract class MRUFileList : IEnumerable, INotifyPropertyChanged
    {
        /// <summary>
        /// A Key of '\0' means no letter has been assigned yet; subclasses assign one when saving.
        /// </summary>
        public class MRUEntry
        {
            /// <summary>
            /// The letter key or alphabet index used to identify
            /// this entry (ex. 'A')
            /// </summary>
            /// <value>The key.</value>
            public char Key { get; set; }

            /// <summary>
            /// The full path to the file
            /// </summary>
            /// <value>The full path.</value>
            public string FullPath { get; set; }

            /// <summary>
            /// The compacted path to the file, is
            /// built from FullPath by omiting
            /// components and esentially ensuring
            /// a MaximumPathLength.
            /// </summary>
            /// <value>The compact path.</value>
            public string CompactPath { get; internal set; }

            /// <summary>
            /// Only the file name, no path component
            /// </summary>
            /// <value>The name of the file name only.</value>
            public string FileNameOnly { get; internal set; }

            /// <summary>
            /// Returns the CompactPath
            /// </summary>
            /// <returns>A <see cref="string"/> that represents the current <see cref="object"/>.</returns>
            public override string ToString()
            {
                return CompactPath;
            }
        }

        #region CurrentDirectory
        private string m_CurrentDirectory;
        #endregion CurrentDirectory

        #region MaximumEntries
        private int m_MaxEntries;
        #endregion MaximumEntries

        #region Files
        /// <summary>
        /// Index 0 is the most recently used file.
        /// </summary>
        private readonly ObservableCollection<MRUEntry> m_Files;
        #endregion Files

        #region RemovedFiles
        /// <summary>
        /// Entries dropped from Files; subclasses delete their stored copies on Save and then clear
        /// this list.
        /// </summary>
        private readonly List<MRUEntry> m_RemovedFiles;
        #endregion RemovedFiles

        #region MaximumPathLength
        private int m_MaxPathLength;
        #endregion MaximumPathLength

        #region Methods
        protected MRUFileList()
        {
            // Defaults: 10 entries and 60 characters of displayed path.
            m_MaxEntries = 10;
            m_MaxPathLength = 60;
            m_Files = new ObservableCollection<MRUEntry>();
            m_RemovedFiles = new List<MRUEntry>();
            // Captured once; changes to the process directory later have no effect unless
            // CurrentDirectory is set.
            m_CurrentDirectory = Directory.GetCurrentDirectory();
        }

        /// <summary>
        /// Persists the MRU file list
        /// </summary>
        public abstract void Save();

        /// <summary>
        /// Adds the specified file at the front of the list with a letter from 'A' to 'Z'.
        /// If a letter is already set to the entry, then it's respected.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <param name="append">Specify Append if the key letter has been set and should be respected</param>
        public void Add(string file, bool append = false)
        {
            // '\0' means no key; if the file is already listed, its existing key is kept.
            Add('\0', file, append);
        }

        /// <summary>
        ///  Adds the specified file at the front of the list with a given letter, 'A' to 'Z'.
        /// </summary>
        /// <param name="key">The key or MRU letter key.</param>
        /// <param name="file">The file.</param>
        /// <param name="append">Specify Append if the key letter has been set and should be respected</param>
        public void Add(char key, string file, bool append = false)
        {
            // Null or empty names are ignored without raising PropertyChanged.
            if (string.IsNullOrEmpty(file))
                return;

            // Normalised to a full path so relative and absolute spellings match; Path.GetFullPath
            // throws on an invalid path.
            file = Path.GetFullPath(file);

            for (int i = 0; i < m_Files.Count; i++)
            {
                MRUEntry entry = m_Files[i];
                // Paths are compared ignoring case, so "C:\A.txt" and "c:\a.txt" are one entry.
                if (string.Compare(entry.FullPath, file, System.StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // A re-added file keeps its old key, overriding the key argument, so its
                    // stored value is reused.
                    key = entry.Key;
                    m_Files.Remove(entry);
                    break;
                }
            }

            MRUEntry newEntry = new MRUEntry();
            newEntry.Key = key;
            newEntry.FullPath = file;
            newEntry.CompactPath = CompactPath(file);
            newEntry.FileNameOnly = Path.GetFileName(file);

            // Append keeps the stored order while loading; a normal Add puts the file first.
            if (append)
                m_Files.Add(newEntry);
            else
                m_Files.Insert(0, newEntry);

            // remove extra items from list
            while (m_Files.Count > MaximumEntries)
            {
                // Everything past MaximumEntries moves to RemovedFiles so the persistence layer
                // can delete it; with 10 allowed, an 11th entry drops the oldest.
                MRUEntry last = m_Files[MaximumEntries];
                m_Files.Remove(last);
                m_RemovedFiles.Add(last);
            }

            OnPropertyChanged("Files");
        }

        /// <summary>
        /// Removes the file from the MRU list;
        /// </summary>
        /// <param name="file">The file.</param>
        public void Remove(string file)
        {
            // A path not in the list changes nothing and raises no event.
            file = Path.GetFullPath(file);

            for (int i = 0; i < m_Files.Count; i++)
            {
                MRUEntry entry = m_Files[i];
                if (string.Compare(entry.FullPath, file, System.StringComparison.OrdinalIgnoreCase) == 0)
                {
                    m_Files.Remove(entry);
                    m_RemovedFiles.Add(entry);
                    OnPropertyChanged("Files");
                    return;
                }
            }
        }

        /// <summary>
        /// Returns the full path if it contains the current directory within the string.
        /// Otherwise, a new string is built with the second half of the path replaced by
        /// the ellipses '...'. The idea is to have the most info ending (which contains the file name)
        /// present to the user. The total MaximumPathLength limit is observed.
        /// </summary>
        /// <param name="path">The path.</param>
        private string CompactPath(string path)
        {
            FileInfo info = new FileInfo(path);
            // An exact, case-sensitive match with the current directory shows just the file name.
            if (info.DirectoryName == m_CurrentDirectory)
            {
                path = info.Name;
            }

            if (path.Length > m_MaxPathLength)
            {
                // Only reached when the path is longer than the limit, so both substrings below
                // are in range.
                return CompactPath(new StringBuilder(m_MaxPathLength * 3), path, m_MaxPathLength);
            }

            return path;
        }

        static string CompactPath(StringBuilder output, string path, int maxLength )
        {
            // Example: maxLength 60 keeps the first 12 characters, then "...", then the last 45,
            // giving exactly 60.
            int numberOfLettersToKeep = maxLength / 5;

            int lettersToFillIn = maxLength - numberOfLettersToKeep - Ellipses.Length;

            string startPathEnd = path.Substring(0, numberOfLettersToKeep);
            string endPathStart = path.Substring(path.Length - lettersToFillIn);

            output.Append(startPathEnd);
            output.Append(Ellipses);
            output.Append(endPathStart);

            return output.ToString();
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        /// <summary>
        /// Leaves RemovedFiles untouched and raises no PropertyChanged.
        /// </summary>
        protected void Clear()
        {
            m_Files.Clear();
        }

        #endregion Methods

        #region Properties
        /// <summary>
        /// Returns the strings of all files, ordered, from current directory
        /// back into MRU history and older files.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<MRUEntry> Files
        {
            get { return m_Files; }
        }

        /// <summary>
        /// Returns the entries that were removed from the list and are still to be
        /// removed from the persistence medium.
        /// </summary>
        public System.Collections.Generic.List<MRUEntry> RemovedFiles
        {
            get { return m_RemovedFiles; }
        }

        public int Count
        {
            get { return m_Files.Count; }
        }

        /// <summary>
        /// The maximum number of entries to maintain in the MRU
        /// </summary>
        public int MaximumEntries
        {
            #region get
            get
            {
                return m_MaxEntries;
            }
            #endregion get

            #region set
            set
            {
                // Clamped to 1..26 because each entry needs a letter key. Lowering it does not
                // trim Files now; the next Add does.
                if (m_MaxEntries != value)
                {
                    m_MaxEntries = value;

                    if (m_MaxEntries < 1)
                        m_MaxEntries = 1;

                    if (m_MaxEntries > ('Z' - 'A' + 1))
                        m_MaxEntries = ('Z' - 'A' + 1);

                    OnPropertyChanged("MaximumEntries");
                    OnPropertyChanged("Files");
                }
            }
            #endregion set
        }

        /// <summary>
        /// Gets/Sets the maximum path length. If a path is longer than
        /// this, then it's shortened with the characters.
        /// If a path contains the current directory, then the current directory
        /// is suppressed.
        /// </summary>
        /// <value>The length of the maximum path.</value>
        public int MaximumPathLength
        {
            get { return m_MaxPathLength; }
            set
            {
                m_MaxPathLength = value;
                // Never below 10; entries already in the list keep their old CompactPath.
                if (m_MaxPathLength < 10)
                    m_MaxPathLength = 10;
            }
        }

        /// <summary>
        /// Gets/Sets the current directory, used for compacting the output paths.
        /// </summary>
        /// <value>The current directory.</value>
        public string CurrentDirectory
        {
            get { return m_CurrentDirectory; }
            // Affects only entries compacted afterwards.
            set { m_CurrentDirectory = value; }
        }

        public IEnumerator GetEnumerator()
        {
            return m_Files.GetEnumerator();
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copied to a local so an unsubscribe between the null check and the call cannot cause
            // a null reference.
            var handler = PropertyChanged;

            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion Properties

        /// <summary>
        /// Its three characters are counted within MaximumPathLength.
        /// </summary>
        private const string Ellipses = "...";
    }
}
