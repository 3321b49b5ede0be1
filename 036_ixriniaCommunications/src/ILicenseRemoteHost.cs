/*
 * Declares the licence-host contract: set a new password, fetch a licence key and count as a
 * tuple, check the licence, and verify certificates through an event. VerifyCertificateHandler
 * returns a bool, so when several handlers subscribe, raising the event yields only the last
 * handler's result.
 */
using System;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace ixrinia.Communications
{
    public delegate bool VerifyCertificateHandler(Connection connection, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors);

    public interface ILicenseRemoteHost : IDisposable
    {
        void SetNewPassword(string newPassword);
        Task<(string licenseKey, int count)> GetHostLicenseAsync();
        Task<bool> CheckHostLicenseAsync();
        event VerifyCertificateHandler VerifyCertificate;
    }
}
