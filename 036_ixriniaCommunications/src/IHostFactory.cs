/*
 * Creates remote, license-remote and file-based local hosts from a connection or a path.
 */
namespace ixrinia.Communications
{
    public interface IHostFactory
    {
        IHost CreateRemoteHost(Connection connection);

        ILocalHost CreateLocalHost(string filePath);

        ILicenseRemoteHost CreateLicenseRemoteHost(Connection connection);
    }
}
