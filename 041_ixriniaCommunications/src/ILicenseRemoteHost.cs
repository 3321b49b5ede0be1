/*
 * Disposable licence host contract: set a new password, fetch the licence as an IPv4 address and
 * port pair, or check it as a boolean.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

namespace ixrinia.Communications
{
    public interface ILicenseRemoteHost : IDisposable
    {
        void SetNewPassword(string newPassword);
        Task<(string Ipv4Address, int Port)> GetHostLicenseAsync();
        Task<bool> CheckHostLicenseAsync();

        event VerifyCertificateHandler VerifyCertificate;
    }
}
