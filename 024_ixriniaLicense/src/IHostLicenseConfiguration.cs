#nullable enable

using ixrinia.Communications;

namespace ixrinia.License
{
    /// <summary>
    /// Host license configuration
    /// </summary>
    public interface IHostLicenseConfiguration
    {
        /// <summary>
        /// Saves connection information
        /// </summary>
        /// <param name="connection"></param>
        void SaveConnection(Connection connection);

        /// <summary>
        /// Interface to host server
        /// </summary>
        Connection? Connection { get; }
    }
}
