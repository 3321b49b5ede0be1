/*
 * Two source lists feed one merged list, m_History, which callers read through Count, History, the
 * indexer and enumeration. Each mutating member edits the source lists and then calls Reset, which
 * rebuilds m_History and raises change notice for History and Count. A subclass that edits
 * m_GlobalHistory or m_UserHistory directly must call Reset afterwards, or the merged list stays
 * stale.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ixrinia.Utilities;

namespace ixrinia.Configuration
{
    /// <summary>
    /// A command history made of the user's recent commands followed by the solution's (global)
    /// commands; a command is listed once, and at most MaxCommands are kept.
    /// </summary>
    public class CommandSettings : ObservableObject, ICommandSettings
    {
        /// <summary>
        /// Solution commands in the order they were added, without duplicates. This list has no cap
        /// of its own; only the merged list is cut to MaxCommands.
        /// </summary>
        protected readonly List<string> m_GlobalHistory = new List<string>();
        /// <summary>
        /// Most recent first, at most MaxCommands entries after each AddRecent.
        /// </summary>
        protected readonly List<string> m_UserHistory = new List<string>();
        private readonly List<string> m_History = new List<string>();
        private int m_MaxCommands = 50;

        public int MaxCommands
        {
            get { return m_MaxCommands; }
            set
            {
                // SetProperty returns true only when the value really changed, so the merged list
                // is cut again only on a real change. A lower cap trims m_UserHistory itself only
                // at the next AddRecent.
                if (SetProperty(ref m_MaxCommands, value))
                {
                    Reset();
                }
            }
        }

        public int Count => m_History.Count;

        /// <summary>
        /// The read-only wrapper reads the live list, so a wrapper kept by a caller shows later
        /// rebuilds.
        /// </summary>
        public IList<string> History => new ReadOnlyCollection<string>(m_History);

        public string this[int index] => m_History[index];

        public void Add(string command)
        {
            // A command already listed keeps its place; adding it again does not move it.
            if (string.IsNullOrEmpty(command) || m_GlobalHistory.Contains(command))
            {
                return;
            }

            m_GlobalHistory.Add(command);
            Reset();
        }

        public virtual void AddRecent(string command)
        {
            if (string.IsNullOrEmpty(command))
            {
                return;
            }

            // Removing the command before inserting it moves a repeat to the front. Example: [a,
            // b] plus b gives [b, a]. With MaxCommands 2, adding c gives [c, b, a], which the next
            // lines cut to [c, b].
            m_UserHistory.Remove(command);
            m_UserHistory.Insert(0, command);
            if (m_UserHistory.Count > MaxCommands)
            {
                m_UserHistory.RemoveRange(MaxCommands, m_UserHistory.Count - MaxCommands);
            }
            Reset();
        }

        public void Remove(string command)
        {
            m_UserHistory.Remove(command);
            m_GlobalHistory.Remove(command);
            Reset();
        }

        public void Clear()
        {
            m_UserHistory.Clear();
            m_GlobalHistory.Clear();
            Reset();
        }

        /// <summary>
        /// Rebuilds the history from the user's and the solution's commands.
        /// </summary>
        protected void Reset()
        {
            m_History.Clear();
            // Distinct keeps the first occurrence, so a user entry wins over the same global one.
            // Example: user [x, y], global [y, z] gives [x, y, z]. A negative cap gives an empty
            // history.
            m_History.AddRange(m_UserHistory.Concat(m_GlobalHistory)
                .Where(command => command != null)
                .Distinct()
                .Take(MaxCommands < 0 ? 0 : MaxCommands));
            OnPropertyChanged(nameof(History));
            OnPropertyChanged(nameof(Count));
        }

        public IEnumerator<string> GetEnumerator()
        {
            return m_History.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public override string ToString()
        {
            return "Commands";
        }
    }
}
