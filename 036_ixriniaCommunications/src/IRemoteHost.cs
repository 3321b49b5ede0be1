/*
 * A disposable host whose TLS certificate check is supplied as a settable
 * RemoteCertificateValidationCallback.
 */
using System;
using System.Net.Security;

namespace ixrinia.Communications
{
    public interface IRemoteHost : IHost, IDisposable
    {
        RemoteCertificateValidationCallback RemoteCertificateValidationCallback { get; set; }
    }
}
