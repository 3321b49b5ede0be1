using System.Collections.Generic;
using ixrinia.Communications;

namespace ixrinia.Repository.Interfaces
{
    /// <summary>
    /// The named host connections of a repository, shared and local together.
    /// </summary>
    public interface IConnectionManager
    {
        IEnumerable<Connection> Connections { get; }

        /// <summary>
        /// The connections of the shared repository, without the user's local ones.
        /// </summary>
        IEnumerable<Connection> SharedConnections { get; }

        /// <summary>
        /// Finds a connection by name, ignoring case; null when there is none.
        /// </summary>
        Connection Find(string name);

        /// <summary>
        /// True when the store that holds the connection may be written.
        /// </summary>
        bool CanSave(Connection connection);

        void Save(Connection connection);
    }
}
