/*
 * Requests, checks and frees host licences by exchanging a fixed-layout buffer with the nlhlm
 * process through named shared memory. RequestLicenseAsync starts or finds the process, resolves
 * the credentials, then loops: it builds a buffer, exchanges it with a GET message, and either
 * wraps a grant in a RequestedLicense or maps the refusal and lets the optional info provider
 * decide on a retry. Every exchange runs under one named mutex, because all clients share a single
 * memory block. RequestedLicense keeps the buffer from the grant and reuses it for CHECK and FREE,
 * and adjusts the grant count of a HostLicense.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using ixrinia.Communications;
using ixrinia.Utilities;
using ixrinia.Utilities.IO;
using ixrinia.Utilities.Logging;
using ICredentialsProvider = ixrinia.Communications.ICredentialsProvider;

namespace ixrinia.License
{
    /// <summary>
    /// Asks ixrinia.nlhlm for host licences: the request is written as a LICENSESHAREBUF into the
    /// shared memory HostLicenseShareName (under the mutex HostLicenseMutextName), then the message
    /// WM_GETHOSTLICENSE, WM_FREEHOSTLICENSE or WM_CHECKHOSTLICENSE, with this process id in lParam,
    /// is sent to nlhlm's window. nlhlm answers 0 when the licence is granted (or none is needed),
    /// otherwise the HostException error code of the refusal.
    /// </summary>
    public class HostLicenseManager : IHostLicenseManager
    {
        /// <summary>
        /// Exchange sends these as the window message: GET from RequestLicenseAsync, CHECK and FREE
        /// from RequestedLicense.
        /// </summary>
        public const uint WM_GETHOSTLICENSE = 3524;
        public const uint WM_FREEHOSTLICENSE = 3525;
        public const uint WM_CHECKHOSTLICENSE = 3526;

        /// <summary>
        /// The request and reply shared with ixrinia.nlhlm.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct LICENSESHAREBUF
        {
            /// <summary>
            /// Field order, types and string sizes fix the byte layout that both sides read, so
            /// reordering or resizing any field breaks the exchange. lLicense carries the licence
            /// flags.
            /// </summary>
            public int lLicense;
            public short sHostType;
            public int bUseBatch;
            public short sTimeout;
            /// <summary>
            /// ByValTStr stores each string inline as a fixed array of UTF-16 characters, here 256,
            /// including the terminating null.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string szHost;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szUserName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szPassword;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szNewPassword;
            /// <summary>
            /// The ports are 16-bit fields filled by unchecked casts, so port 50000 is stored as
            /// -15536 with the same bits.
            /// </summary>
            public short sCentralPort;
            public short sSignonPort;
            public int bCentralSecure;
            public int bSignonSecure;
            public int bTelnetSecure;
            public int iVerify;
            public short sHostPage;
            /// <summary>
            /// Sent empty; nlhlm fills it in its reply, and the grant's ExpiryDate is read from it.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szExpiryDate;
        }

        private readonly IHostLicenseProcessManager m_ProcessManager;
        private readonly IMemoryMappedFileProvider m_MemoryMappedFileProvider;
        /// <summary>
        /// Optional; when it is null, a refusal is returned at once, with no prompts or retries.
        /// </summary>
        private readonly IHostLicenseInfoProvider m_InfoProvider;
        /// <summary>
        /// Optional; when it is null, the connection's own username and password are used as they
        /// are.
        /// </summary>
        private readonly ICredentialsProvider m_CredentialsProvider;
        private readonly ILogger m_Logger;

        public HostLicenseManager(ICredentialsProvider credentialsProvider)
            : this(new NlhlmProcessManager(DebugSingleton.LoggerFactory), new MemoryMappedFileProvider(), DebugSingleton.LoggerFactory, credentialsProvider)
        {
        }

        public HostLicenseManager(
            IHostLicenseProcessManager processManager,
            IMemoryMappedFileProvider memoryMappedFileProvider,
            ILoggerFactory loggerFactory,
            ICredentialsProvider credentialsProvider = null,
            IHostLicenseInfoProvider hostLicenseInfoProvider = null)
        {
            m_ProcessManager = processManager;
            m_MemoryMappedFileProvider = memoryMappedFileProvider;
            m_CredentialsProvider = credentialsProvider;
            m_InfoProvider = hostLicenseInfoProvider;
            m_Logger = loggerFactory.CreateLogger(LogCategory.LicenseManager);
        }

        public Task<(LicenseResult result, IRequestedLicense requestedLicense)> RequestLicenseAsync(ILicense license, Connection connection, CancellationToken cancellationToken)
        {
            return RequestLicenseAsync(license, connection, string.Empty, cancellationToken);
        }

        /// <summary>
        /// As above, asking the host to change the password to newPassword (when not empty) first.
        /// </summary>
        public async Task<(LicenseResult result, IRequestedLicense requestedLicense)> RequestLicenseAsync(ILicense license, Connection connection, string newPassword, CancellationToken cancellationToken)
        {
            // A null handle means nlhlm could not be started or found.
            IProcessHandle process = await m_ProcessManager.StartProcessAsync().ConfigureAwait(false);
            if (process == null)
            {
                m_Logger.Error("The host license manager is not running.");
                return (LicenseResult.NlhlmNotRunning, null);
            }

            var credentials = new Credentials(connection.Username, connection.Password);
            // The provider is asked for credentials when the connection uses common credentials or
            // its own are incomplete; a null answer means the user supplied none.
            if ((connection.UseCommonCredentials || credentials.Incomplete) && m_CredentialsProvider != null)
            {
                Credentials? provided = await m_CredentialsProvider.GetCredentialsAsync($"Host License '{connection.InternetAddress}'", connection, cancellationToken, false).ConfigureAwait(false);
                if (provided == null)
                {
                    return (LicenseResult.NeedUserData, null);
                }

                credentials = provided.Value;
            }

            // The loop repeats only when the info provider asks for a retry after a refusal.
            while (true)
            {
                cancellationToken.ThrowIfCancellationRequested();
                // The buffer is rebuilt on every pass so that a new password obtained after a
                // PasswordExpired refusal is sent.
                LICENSESHAREBUF buffer = BuildBuffer(license, connection, credentials, newPassword);
                (int returnCode, LICENSESHAREBUF reply) = await Task.Run(() => Exchange(process, WM_GETHOSTLICENSE, buffer), cancellationToken).ConfigureAwait(false);
                if (returnCode == 0)
                {
                    m_Logger.Info($"Host license granted by '{connection.InternetAddress}'.");
                    // The kept buffer later drives CHECK and FREE, so it drops the change request
                    // and, after a change, carries the new password as the current one.
                    buffer.szNewPassword = string.Empty;
                    if (!string.IsNullOrEmpty(newPassword))
                    {
                        buffer.szPassword = newPassword;
                    }

                    return (LicenseResult.Ok, new RequestedLicense(this, process, license, buffer, reply.szExpiryDate ?? string.Empty));
                }

                LicenseResult result = ToLicenseResult(returnCode);
                m_Logger.Warn($"Host license refused by '{connection.InternetAddress}': {returnCode} ({result}).");
                if (m_InfoProvider == null)
                {
                    return (result, null);
                }

                bool retry = false;
                switch (result)
                {
                    // The user may enter a new password, and a non-empty one triggers a retry that
                    // asks the host to change to it.
                    case LicenseResult.PasswordExpired:
                        (bool changed, string password) = await m_InfoProvider.PasswordExpiredAsync(credentials.Username, credentials.Password).ConfigureAwait(false);
                        if (changed && !string.IsNullOrEmpty(password))
                        {
                            newPassword = password;
                            retry = true;
                        }

                        break;
                    case LicenseResult.UsageLimitReached:
                        retry = await m_InfoProvider.LicenseLimitReachedAsync(license).ConfigureAwait(false);
                        break;
                    case LicenseResult.UserIDSuspended:
                        retry = await m_InfoProvider.UserSuspendedAsync(license, credentials.Username).ConfigureAwait(false);
                        break;
                    default:
                        // The reason uses the TelnetReturnCode name when the code is defined
                        // there, and the plain number otherwise.
                        string reason = Enum.IsDefined(typeof(TelnetReturnCode), returnCode) ? ((TelnetReturnCode)returnCode).ToString() : returnCode.ToString();
                        // Refusals with no handler of their own are reported to the provider and
                        // never retried.
                        await m_InfoProvider.LicenseInvalidAsync(license, InvalidLicenseDetails.Build(reason, m_ProcessManager.GetProcess())).ConfigureAwait(false);
                        break;
                }

                if (!retry)
                {
                    return (result, null);
                }
            }
        }

        /// <summary>
        /// The refusal codes nlhlm passes on (HostException.ErrorCode) as a LicenseResult.
        /// </summary>
        public static LicenseResult ToLicenseResult(int returnCode)
        {
            // Several host codes map to one result; any code not listed here becomes
            // CantGetLicense.
            switch (returnCode)
            {
                case 0:
                    return LicenseResult.Ok;
                case (int)TelnetReturnCode.LICE_EXPIRED_PW:
                case (int)TelnetReturnCode.LICE_PW_TEMP_CHANGE:
                    return LicenseResult.PasswordExpired;
                case (int)TelnetReturnCode.LICE_INVALID_USER:
                case (int)TelnetReturnCode.LICE_INVALID_PW:
                case (int)TelnetReturnCode.LICE_PW_REQUIRED:
                    return LicenseResult.InvalidUsernameOrPassword;
                case (int)TelnetReturnCode.LICE_USER_DISABLED:
                case (int)TelnetReturnCode.LICE_SIGNON_REVOKED:
                    return LicenseResult.UserIDSuspended;
                case (int)TelnetReturnCode.LICE_BAD_PWNEW:
                case (int)TelnetReturnCode.LICE_TOO_MANY_PWCHG:
                case (int)TelnetReturnCode.LICE_PW_JUST_CHANGED:
                case (int)TelnetReturnCode.LICE_PW_EXISTS:
                    return LicenseResult.InvalidNewPassword;
                case (int)TelnetReturnCode.REQU_NO_AVAILABLE:
                    return LicenseResult.UsageLimitReached;
                case (int)TelnetReturnCode.REQU_LIC_EXPIRED:
                    return LicenseResult.LicenseExpired;
                default:
                    return LicenseResult.CantGetLicense;
            }
        }

        private static LICENSESHAREBUF BuildBuffer(ILicense license, Connection connection, Credentials credentials, string newPassword)
        {
            return new LICENSESHAREBUF
            {
                lLicense = unchecked((int)license.Flags()),
                sHostType = (short)connection.ConnectionType,
                bUseBatch = connection.UseBatchMode ? 1 : 0,
                sTimeout = connection.TimeoutSeconds,
                szHost = connection.InternetAddress ?? string.Empty,
                szUserName = credentials.Username ?? string.Empty,
                szPassword = credentials.Password ?? string.Empty,
                szNewPassword = newPassword ?? string.Empty,
                sCentralPort = unchecked((short)(connection.IsCentralSecure ? connection.CentralSecurePort : connection.CentralPort)),
                sSignonPort = unchecked((short)(connection.IsSignonSecure ? connection.SignonSecurePort : connection.SignonPort)),
                bCentralSecure = connection.IsCentralSecure ? 1 : 0,
                bSignonSecure = connection.IsSignonSecure ? 1 : 0,
                bTelnetSecure = connection.IsTelnetSecure ? 1 : 0,
                iVerify = (int)connection.Verify,
                sHostPage = (short)connection.HostCodePage,
                szExpiryDate = string.Empty
            };
        }

        /// <summary>
        /// Writes the buffer, sends the message and reads the buffer back, all under the licence
        /// mutex so that no other client overwrites the shared memory in between.
        /// </summary>
        private (int returnCode, LICENSESHAREBUF reply) Exchange(IProcessHandle process, uint message, LICENSESHAREBUF buffer)
        {
            // The marshalled size of the struct, used both to size the shared memory and as the
            // number of bytes read back.
            int size = Marshal.SizeOf<LICENSESHAREBUF>();
            // A named mutex is visible to every process that opens the same name, so this
            // serialises exchanges across clients.
            using (var mutex = new Mutex(false, HostLicenseStaticConfiguration.HostLicenseMutextName))
            {
                try
                {
                    // Waits with no timeout for as long as another client holds the mutex.
                    mutex.WaitOne();
                }
                catch (AbandonedMutexException)
                {
                    // The previous owner ended without releasing it; the mutex is ours now.
                }

                try
                {
                    using (IMemoryMappedFile sharedMemory = m_MemoryMappedFileProvider.CreateOrOpen(HostLicenseStaticConfiguration.HostLicenseShareName, size, MemoryMappedFileAccess.ReadWrite))
                    {
                        using (Stream viewStream = sharedMemory.CreateViewStream())
                        {
                            // The serialised buffer is written at the start of the view, where
                            // nlhlm reads it.
                            new BinaryWriter(viewStream).Write(MarshalHelper.RawSerialize(buffer));
                        }

                        // wParam is 0 and lParam is this process id; the value returned is nlhlm's
                        // answer: 0 for a grant, otherwise the refusal code.
                        int returnCode = unchecked((int)process.SendMessage(message, 0, (uint)Process.GetCurrentProcess().Id));

                        using (Stream viewStream = sharedMemory.CreateViewStream())
                        {
                            // The same memory is read again after the message returns, to pick up
                            // what nlhlm wrote into it, such as the expiry date.
                            return (returnCode, MarshalHelper.RawDeserialize<LICENSESHAREBUF>(new BinaryReader(viewStream).ReadBytes(size)));
                        }
                    }
                }
                finally
                {
                    // Released in finally so that an exception during the exchange does not leave
                    // other clients blocked.
                    mutex.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// A licence nlhlm holds for this process; disposing it frees it.
        /// </summary>
        private sealed class RequestedLicense : IRequestedLicense
        {
            private readonly HostLicenseManager m_Manager;
            private readonly IProcessHandle m_Process;
            private readonly LICENSESHAREBUF m_Buffer;
            private readonly HostLicense m_HostLicense;
            /// <summary>
            /// Set to 1 on the first release; Interlocked.Exchange lets only one caller see the 0.
            /// </summary>
            private int m_Released;

            public RequestedLicense(HostLicenseManager manager, IProcessHandle process, ILicense license, LICENSESHAREBUF buffer, string expiryDate)
            {
                m_Manager = manager;
                m_Process = process;
                m_Buffer = buffer;
                ExpiryDate = expiryDate;
                m_HostLicense = license as HostLicense;
                // The grant is counted only when the licence is a HostLicense, which keeps its
                // IsValid true while any grant is held.
                m_HostLicense?.AddGrant();
            }

            public string ExpiryDate { get; }

            public Task<bool> CheckLicenseAsync()
            {
                // The check resends the buffer from the grant, and a reply of 0 means nlhlm still
                // holds the licence.
                return Task.Run(() => m_Manager.Exchange(m_Process, WM_CHECKHOSTLICENSE, m_Buffer).returnCode == 0);
            }

            /// <summary>
            /// Frees the licence once; later calls do nothing.
            /// </summary>
            public async Task ReleaseLicenseAsync()
            {
                if (Interlocked.Exchange(ref m_Released, 1) != 0)
                {
                    return;
                }

                // The count drops before FREE is sent, so the licence reads invalid even if the
                // exchange then fails.
                m_HostLicense?.RemoveGrant();
                await Task.Run(() => m_Manager.Exchange(m_Process, WM_FREEHOSTLICENSE, m_Buffer)).ConfigureAwait(false);
            }

            public void Dispose()
            {
                try
                {
                    // Blocks until the release finishes; any failure, which Wait wraps in an
                    // AggregateException, is logged rather than thrown from Dispose.
                    ReleaseLicenseAsync().Wait();
                }
                catch (Exception ex)
                {
                    m_Manager.m_Logger.Error(ex, "Releasing the host license failed.");
                }
            }
        }
    }
}
