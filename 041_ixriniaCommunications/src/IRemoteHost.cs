/*
 * Remote host contract that adds a settable TLS certificate validation callback to IHost.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net.Security;

namespace ixrinia.Communications
{
    public interface IRemoteHost : IHost
    {
        RemoteCertificateValidationCallback RemoteCertificateValidationCallback
        { get; set; }
    }
}
