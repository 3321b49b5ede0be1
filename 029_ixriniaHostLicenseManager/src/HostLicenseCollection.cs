/*
 * Serves host-license requests from other processes through a shared memory-mapped buffer. Each
 * request reads a LICENSESHAREBUF from the mapping and derives a license type and a key from it.
 * It then either reuses a reference-counted entry in Licenses, or opens a remote host connection,
 * asks it for a license and writes the expiry date back into the mapping. OnGetHostLicense adds a
 * reference, OnFreeHostLicense drops one and disconnects at zero, and OnCheckHostLicense asks the
 * stored connection whether the license is still held. Processes records every caller, and
 * AnyActiveLicences prunes it against running processes to decide whether any work remains. The
 * requesting process must fill the mapping before each call, since the three request methods read
 * it afresh every time.
 */
using ixrinia.Communications;
using ixrinia.License;
using static ixrinia.License.HostLicenseManager;
using ixrinia.Resources;
using ixrinia.RuntimeClient;
using ixrinia.Utilities;
using ICredentialsProvider = ixrinia.Communications.ICredentialsProvider;
using ixrinia.Utilities.IO;
using ixrinia.Utilities.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Net.Security;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace ixrinia.HostLicenseManager
{
    /// <summary>
    /// Represents a collection of host licenses.
    /// </summary>
    public class HostLicenseCollection : IDisposable
    {
        private readonly ILogger m_Logger;
        /// <summary>
        /// Builds the remote host for a connection and license type. The shorter constructor
        /// supplies one that creates LicenseRemoteHost with SimpleCredentialsProvider, which never
        /// returns credentials.
        /// </summary>
        private readonly CreateLicenseRemoteHostDelegate m_CreateLicenseRemoteHostCallback;
        private readonly IDispatcher m_Dispatcher;
        /// <summary>
        /// Resolved only when a certificate check first needs a dialog, so no dialog service is
        /// built for connections that never raise one.
        /// </summary>
        private readonly Lazy<IModalDialogService> m_ModalDialogService;

        /// <summary>
        /// Shared mapping sized to exactly one LICENSESHAREBUF. The requesting process writes its
        /// request into it, and OnGetHostLicense writes the updated structure back into the same
        /// bytes.
        /// </summary>
        private IMemoryMappedFile MemoryMappedFile { get; }

        private IModalDialogService ModalDialogService => m_ModalDialogService.Value;

        /// <summary>
        /// IDs of every process that has sent a get request. OnFreeHostLicense does not remove
        /// them; an ID leaves only when AnyActiveLicences finds that process no longer running.
        /// </summary>
        private HashSet<int> Processes { get; } = new HashSet<int>();

        /// <summary>
        /// One reference-counted reservation per combination of host name, host type and license
        /// type.
        /// </summary>
        private Dictionary<HostLicenseKey, AllocatedHostLicense> Licenses { get; } = new Dictionary<HostLicenseKey, AllocatedHostLicense>();

        public HostLicenseCollection(IMemoryMappedFileProvider memoryMappedFileProvider, ILoggerFactory loggerFactory, IDispatcher dispatcher, Lazy<IModalDialogService> modalDialogService)
            : this(memoryMappedFileProvider, loggerFactory, (connection, type) => new LicenseRemoteHost(connection, SimpleCredentialsProvider.Instance, loggerFactory, type), dispatcher, modalDialogService)
        {
        }

        /// <summary>
        /// Opens or creates the mapping read-write. A failure is logged and rethrown, so no
        /// instance exists without its mapping.
        /// </summary>
        public HostLicenseCollection(IMemoryMappedFileProvider memoryMappedFileProvider, ILoggerFactory loggerFactory, CreateLicenseRemoteHostDelegate createLicenseRemoteHostCallback, IDispatcher dispatcher, Lazy<IModalDialogService> modalDialogService)
        {
            m_Logger = loggerFactory.CreateLogger(LogCategory.Application);
            m_CreateLicenseRemoteHostCallback = createLicenseRemoteHostCallback;
            m_Dispatcher = dispatcher;
            m_ModalDialogService = modalDialogService;
            try
            {
                MemoryMappedFile = memoryMappedFileProvider.CreateOrOpen(HostLicenseStaticConfiguration.HostLicenseShareName, Marshal.SizeOf<LICENSESHAREBUF>(), MemoryMappedFileAccess.ReadWrite);
            }
            catch (Exception ex)
            {
                m_Logger.Error(ex, FormattableStringFactory.Create("Error initializing '{0}'.", nameof(HostLicenseCollection)));
                throw;
            }
        }

        public void Dispose()
        {
            MemoryMappedFile?.Dispose();
        }

        /// <summary>
        /// Returns 0 on success or when no license is needed, and the HostException's error code
        /// when the host request fails. errorCallback receives null on success and the exception on
        /// a HostException; exceptions of other types are not caught here and reach the caller.
        /// </summary>
        public int OnGetHostLicense(int callingProcessID, Action<Exception> errorCallback = null)
        {
            ILicenseRemoteHost licenseRemoteHost = null;

            try
            {
                m_Logger.Info(FormattableStringFactory.Create("OnGetHostLicense (process={0})", callingProcessID));
                // Recorded before any early return, so even a caller that needs no license keeps
                // the process alive until that caller exits.
                Processes.Add(callingProcessID);

                LICENSESHAREBUF fileMappedLicenseBuffer = GetFileMappedLicenseBuffer();
                LicenseFlags lLicense = (LicenseFlags)fileMappedLicenseBuffer.lLicense;

                // A license is requested only when the workstation security flag is set or batch
                // mode is on. A buffer with neither returns 0 without touching Licenses.
                if (!lLicense.HasFlag(LicenseFlags.WORKSTATION_SECURITY_CONTROL))
                {
                    if (fileMappedLicenseBuffer.bUseBatch == 0)
                    {
                        return 0;
                    }
                }

                LicenseType requiredLicenseType = GetRequiredLicenseID(lLicense);

                var key = new HostLicenseKey(fileMappedLicenseBuffer.sHostType, requiredLicenseType, fileMappedLicenseBuffer.szHost);

                // A repeated request for the same key only adds a reference, for example raising
                // Count from 1 to 2, and opens no new connection.
                if (Licenses.TryGetValue(key, out AllocatedHostLicense value))
                {
                    // Server already connected and valid
                    Debug.WriteLine($"License Collection contains {fileMappedLicenseBuffer.szHost}");
                    value.Count++;
                    return 0;
                }

                // Every connection setting, including the user name and password, is taken from
                // the shared buffer, which is why common credentials are switched off.
                Connection connection = new Connection
                {
                    Name = $"({UIStrings.HostLicenseConnection})",
                    UseCommonCredentials = false,
                    Username = fileMappedLicenseBuffer.szUserName,
                    Password = fileMappedLicenseBuffer.szPassword,
                    ConnectionType = (ConnectionTypes)fileMappedLicenseBuffer.sHostType,
                    UseBatchMode = fileMappedLicenseBuffer.bUseBatch != 0,
                    TimeoutSeconds = fileMappedLicenseBuffer.sTimeout,
                    InternetAddress = fileMappedLicenseBuffer.szHost,
                    IsCentralSecure = fileMappedLicenseBuffer.bCentralSecure != 0,
                    IsSignonSecure = fileMappedLicenseBuffer.bSignonSecure != 0,
                    IsTelnetSecure = fileMappedLicenseBuffer.bTelnetSecure != 0,
                    Verify = (ConnectionVerifyTypes)fileMappedLicenseBuffer.iVerify,
                    HostCodePage = fileMappedLicenseBuffer.sHostPage
                };
                // The buffer carries one central port and one signon port. Each secure flag
                // decides whether that value is stored as the secure or the plain port property.
                if (connection.IsCentralSecure)
                {
                    connection.CentralSecurePort = (ushort)fileMappedLicenseBuffer.sCentralPort;
                }
                else
                {
                    connection.CentralPort = (ushort)fileMappedLicenseBuffer.sCentralPort;
                }

                if (connection.IsSignonSecure)
                {
                    connection.SignonSecurePort = (ushort)fileMappedLicenseBuffer.sSignonPort;
                }
                else
                {
                    connection.SignonPort = (ushort)fileMappedLicenseBuffer.sSignonPort;
                }

                licenseRemoteHost = m_CreateLicenseRemoteHostCallback(connection, requiredLicenseType);
                // Hooked before any network call, so the certificate of the first secure handshake
                // goes through OnVerifyCertificate.
                licenseRemoteHost.VerifyCertificate += OnVerifyCertificate;
                // The new password from the buffer is handed to the host before the license
                // request that follows.
                licenseRemoteHost.SetNewPassword(fileMappedLicenseBuffer.szNewPassword);

                (string expiryDate, int usageLimit) = m_Dispatcher.Run(() => licenseRemoteHost.GetHostLicenseAsync(), System.Threading.CancellationToken.None);
                // The new reservation starts with one reference, for the caller of this request.
                var licenseReservation = new AllocatedHostLicense
                {
                    UsageLimit = usageLimit,
                    Count = 1,
                };

                // With a usage limit of -1 the connection is closed at once and the entry keeps no
                // host, so later checks answer 0 without contacting one. Otherwise the open
                // connection is kept for OnCheckHostLicense until the count falls to zero.
                if (licenseReservation.UsageLimit == -1)
                {
                    licenseRemoteHost.Dispose();
                }
                else
                {
                    licenseReservation.LicenseRemoteHost = licenseRemoteHost;
                    licenseReservation.Connection = connection;
                }

                // Added only after the license request returned, so if GetHostLicenseAsync throws,
                // no entry is stored and the next request for this key tries again.
                Licenses.Add(key, licenseReservation);

                // The whole structure, now carrying the expiry date, is serialized and written
                // from the start of the mapping. The requesting process reads the result from the
                // same layout it supplied.
                fileMappedLicenseBuffer.szExpiryDate = expiryDate;

                using Stream viewStream = MemoryMappedFile.CreateViewStream();
                byte[] data = MarshalHelper.RawSerialize(fileMappedLicenseBuffer);
                new BinaryWriter(viewStream).Write(data);
                viewStream.Close();

                errorCallback?.Invoke(null);
            }
            catch (HostException e)
            {
                m_Logger.Error(e, FormattableStringFactory.Create("Error in '{0}'.", nameof(OnGetHostLicense)));

                errorCallback?.Invoke(e);
                // Closes the remote host created in this call, if one was created before the
                // failure.
                licenseRemoteHost?.Dispose();
                return e.ErrorCode;
            }

            return 0;
        }

        /// <summary>
        /// Drops one reference for the key described by the current buffer and always returns 0; a
        /// missing key or an exception is only logged. With Count at 2, a call leaves 1 and keeps
        /// the connection; the next call reaches 0, closes the host and removes the entry.
        /// </summary>
        public int OnFreeHostLicense(int dwCallingProcessID)
        {
            try
            {
                m_Logger.Info(FormattableStringFactory.Create("OnFreeHostLicense (process={0})", dwCallingProcessID));

                LICENSESHAREBUF fileMappedLicenseBuffer = GetFileMappedLicenseBuffer();
                LicenseFlags lLicense = (LicenseFlags)fileMappedLicenseBuffer.lLicense;

                // Same gate as OnGetHostLicense, so a request that took no license frees none.
                if (!lLicense.HasFlag(LicenseFlags.WORKSTATION_SECURITY_CONTROL))
                {
                    if (fileMappedLicenseBuffer.bUseBatch == 0)
                    {
                        return 0;
                    }
                }

                LicenseType requiredLicenseType = GetRequiredLicenseID(lLicense);

                var key = new HostLicenseKey(fileMappedLicenseBuffer.sHostType, requiredLicenseType, fileMappedLicenseBuffer.szHost);

                if (!Licenses.TryGetValue(key, out AllocatedHostLicense value))
                {
                    return 0;
                }

                value.Count--;

                if (value.Count > 0)
                {
                    // Server is still in use
                    return 0;
                }

                // Disconnect...
                if (value.LicenseRemoteHost != null)
                {
                    // Entries created with a usage limit of -1 hold no host, so nothing is closed
                    // for them.
                    value.LicenseRemoteHost.Dispose();
                    value.LicenseRemoteHost = null;
                }

                Licenses.Remove(key);
            }
            catch (Exception ex)
            {
                m_Logger.Error(ex, FormattableStringFactory.Create("Error in '{0}'.", nameof(OnFreeHostLicense)));
            }

            return 0;
        }

        /// <summary>
        /// Returns 0 when no license is needed or the license is confirmed held, and 12 when no
        /// reservation exists for the key. Returns -1 when the host does not confirm the license or
        /// an exception occurs.
        /// </summary>
        public int OnCheckHostLicense(int dwCallingProcessID)
        {
            try
            {
                m_Logger.Info(FormattableStringFactory.Create("OnCheckHostLicense (process={0})", dwCallingProcessID));

                LICENSESHAREBUF fileMappedLicenseBuffer = GetFileMappedLicenseBuffer();
                LicenseFlags lLicense = (LicenseFlags)fileMappedLicenseBuffer.lLicense;

                if (!lLicense.HasFlag(LicenseFlags.WORKSTATION_SECURITY_CONTROL))
                {
                    if (fileMappedLicenseBuffer.bUseBatch == 0)
                    {
                        return 0;
                    }
                }

                LicenseType requiredLicenseType = GetRequiredLicenseID(lLicense);

                if (!Licenses.TryGetValue(new HostLicenseKey(fileMappedLicenseBuffer.sHostType, requiredLicenseType, fileMappedLicenseBuffer.szHost), out AllocatedHostLicense licenseReservation))
                {
                    return 12;
                }

                // No connection was kept for such entries, so the check succeeds without a host
                // call.
                if (licenseReservation.UsageLimit == -1)
                {
                    return 0;
                }

                ILicenseRemoteHost licenseSession = licenseReservation.LicenseRemoteHost;
                if (m_Dispatcher.Run(() => licenseSession.CheckHostLicenseAsync(), System.Threading.CancellationToken.None))
                {
                    // license is already installed, so just return
                    return 0;
                }
            }
            catch (Exception ex)
            {
                m_Logger.Error(ex, FormattableStringFactory.Create("Error in '{0}'.", nameof(OnCheckHostLicense)));
            }

            return -1;
        }

        /// <summary>
        /// Removes the IDs of processes that are no longer running and reports whether any remain.
        /// For example, with 100 and 200 recorded and only 200 running, 100 is removed and the
        /// result is true. On an error it returns true, so the caller keeps running rather than
        /// quitting.
        /// </summary>
        public bool AnyActiveLicences()
        {
            try
            {
                IEnumerable<int> runningProcesses = Process.GetProcesses().Select(proc => proc.Id);
                Processes.RemoveWhere(processId => !runningProcesses.Contains(processId));
                return Processes.Count != 0;
            }
            catch (Exception ex)
            {
                m_Logger.Error(ex, FormattableStringFactory.Create("Error in '{0}'.", nameof(AnyActiveLicences)));
                return true;
            }
        }

        /// <summary>
        /// With the workstation security flag, Reservation is checked before Platinum5, so it wins
        /// when both flags are set, and Utility is returned when neither is set. Without that flag
        /// the result is Relationship, which the callers reach only in batch mode.
        /// </summary>
        private static LicenseType GetRequiredLicenseID(LicenseFlags lLicense)
        {
            if (lLicense.HasFlag(LicenseFlags.WORKSTATION_SECURITY_CONTROL))
            {
                if (lLicense.HasFlag(LicenseFlags.CASH_TABLE_RESERVATION))
                {
                    return LicenseType.Reservation;
                }
                if (lLicense.HasFlag(LicenseFlags.PLATINUM5_LICENSE))
                {
                    return LicenseType.Platinum5;
                }

                return LicenseType.Utility;
            }

            return LicenseType.Relationship;
        }

        /// <summary>
        /// Reads exactly one structure's worth of bytes from the start of the mapping and
        /// unmarshals them, so each call sees whatever the requesting process last wrote.
        /// </summary>
        private LICENSESHAREBUF GetFileMappedLicenseBuffer()
        {
            using Stream viewStream = MemoryMappedFile.CreateViewStream();
            var buffer = new BinaryReader(viewStream).ReadBytes(Marshal.SizeOf(typeof(LICENSESHAREBUF)));
            return MarshalHelper.RawDeserialize<LICENSESHAREBUF>(buffer);
        }

        /// <summary>
        /// Certificate policy comes from the connection's Verify setting. None accepts any
        /// certificate, CertificateChain accepts only when there are no policy errors, RaiseDialog
        /// asks the user, and any other value rejects.
        /// </summary>
        private bool OnVerifyCertificate(Connection connection, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            switch (connection.Verify)
            {
                case ConnectionVerifyTypes.None:
                    m_Logger.Info("SSL: Callback not verifying.");
                    return true;

                case ConnectionVerifyTypes.CertificateChain:
                    return sslPolicyErrors == SslPolicyErrors.None;

                case ConnectionVerifyTypes.RaiseDialog:
                    var result = true;
                    var certificateViewModel = new CertificateViewModel(certificate, chain, sslPolicyErrors);
                    var securityAlertViewModel = new SecurityAlertDialogViewModel(connection.Name, certificateViewModel);
                    // The dialog runs through the dispatcher, and result is read after Invoke
                    // returns. A dialog closed with false or null rejects the certificate.
                    m_Dispatcher.Invoke(new Action(() =>
                    {
                        if (ModalDialogService.ShowDialog(securityAlertViewModel) != true)
                        {
                            result = false;
                        }
                    }), null);

                    return result;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Two requests that differ in host name, host type or license type get separate
        /// reservations. Host names are compared with string equality, so names that differ only in
        /// letter case count as different hosts.
        /// </summary>
        private struct HostLicenseKey : IEquatable<HostLicenseKey>
        {
            public HostLicenseKey(short hostType, LicenseType requiredLicenseType, string host)
            {
                HostType = hostType;
                LicenseType = requiredLicenseType;
                Host = host;
            }

            private string Host { get; }

            private short HostType { get; }

            private LicenseType LicenseType { get; }

            public bool Equals(HostLicenseKey other)
            {
                return Host == other.Host && HostType == other.HostType && LicenseType == other.LicenseType;
            }
        }

        /// <summary>
        /// Count is the number of outstanding get requests for the key. LicenseRemoteHost is null
        /// when the usage limit was -1 or after the entry has been freed.
        /// </summary>
        private class AllocatedHostLicense
        {
            public ILicenseRemoteHost LicenseRemoteHost { get; set; }

            public Connection Connection { get; set; }

            public int Count { get; set; }

            public int UsageLimit { get; set; }
        }

        /// <summary>
        /// Both methods report that no credentials are available, so remote hosts built by the
        /// default constructor get none from this provider.
        /// </summary>
        private class SimpleCredentialsProvider : ICredentialsProvider
        {
            public static ICredentialsProvider Instance { get; } = new SimpleCredentialsProvider();
            public bool GetCredentials(string description, Connection connection, out Credentials credentials, bool forceConfirmCredentials = false)
            {
                credentials = default;
                return false;
            }
            public System.Threading.Tasks.Task<Credentials?> GetCredentialsAsync(string description, Connection connection, System.Threading.CancellationToken cancellationToken, bool forceConfirmCredentials = false)
            {
                return System.Threading.Tasks.Task.FromResult<Credentials?>(default);
            }
        }
    }
}
