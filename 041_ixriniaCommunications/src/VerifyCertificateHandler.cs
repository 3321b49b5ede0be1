/*
 * Certificate check callback shaped like RemoteCertificateValidationCallback, but with the
 * Connection in place of the sender object.
 */
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace ixrinia.Communications
{
    public delegate bool VerifyCertificateHandler(Connection connection, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors);
}
