using System.Collections.Generic;
using System.ComponentModel;

namespace ixrinia.Configuration
{
    /// <summary>
    /// The command history of command entry fields: the user's recent commands first, then the
    /// solution's commands, at most MaxCommands of them.
    /// </summary>
    public interface ICommandSettings : IEnumerable<string>, INotifyPropertyChanged
    {
        int MaxCommands { get; set; }

        int Count { get; }

        IList<string> History { get; }

        string this[int index] { get; }

        /// <summary>
        /// Adds a command to the solution's commands.
        /// </summary>
        void Add(string command);

        /// <summary>
        /// Puts a command the user entered at the top of the history.
        /// </summary>
        void AddRecent(string command);

        void Remove(string command);

        void Clear();
    }
}
