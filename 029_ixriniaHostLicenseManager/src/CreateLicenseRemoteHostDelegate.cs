using ixrinia.Communications;
using ixrinia.License;

namespace ixrinia.HostLicenseManager
{
    /// <summary>
    /// Creates the host licence exchange for a connection and the licence type to request.
    /// </summary>
    public delegate ILicenseRemoteHost CreateLicenseRemoteHostDelegate(Connection connection, LicenseType licenseType);
}
