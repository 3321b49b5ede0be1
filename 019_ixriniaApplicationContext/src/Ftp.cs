/*
 * Wraps a FluentFTP client as one FTP session: it takes host, port, credentials and encryption
 * from a Connection, runs folder, file, quote, listing and transfer commands, and turns each
 * failure into an FtpException with a RuntimeErrors code. Most commands first clear LastError,
 * LastResponse and ErrorMessages, and on failure log the exception, record its messages and
 * rethrow. Control-connection log lines are parsed in OnLogEvent to feed the server-response
 * callback and LastResponse. DownloadAsync and UploadAsync use LastResponse as the failure text
 * when a transfer does not report success. FtpNotifyEvent reports connect and transfer progress,
 * and certificate checks are passed to the VerifyCertificate handler. ConnectAsync must run first,
 * because it sets up the client and sends the post-connect name format and start folder commands.
 */
using FluentFTP;
using ixrinia.Communications;
using ixrinia.Resources;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Win32Pinvoke = ixrinia.Utilities.Win32Pinvoke;

namespace ixrinia.ApplicationContext
{
    /// <summary>
    /// Represents an FTP session.
    /// </summary>
    public class Ftp : IDisposable
    {
        /// <summary>
        /// Receives one listing entry from GetFilesAsync; apart from the entry type, every value
        /// arrives already formatted as a display string.
        /// </summary>
        public delegate void FileDelegate(FtpFileEntryType entryType, string path, string description, string group,
            string size, string owner, string permissions, string modified);

        public event FtpNotifyEventHandler? FtpNotifyEvent;
        /// <summary>
        /// Decides whether a server's TLS certificate is accepted; if no handler is attached,
        /// OnValidateCertificate leaves the client's acceptance flag unchanged.
        /// </summary>
        public event VerifyCertificateHandler? VerifyCertificate;

        private ILogger Logger { get; }

        public Connection? Connection { get; private set; }

        public const int DefaultReceiveTimeout = 60;
        public const int DefaultSendTimeout = 60;

        public const int DefaultTransferLimit = 4;

        public const int DefaultDescriptionLimit = 50;

        public const string DirectorySeparator = "/";

        public bool DownloadLibraryList { get; }

        public bool IsConnected => m_FtpClient.IsConnected;

        public bool IsPassiveMode { get; }

        public FtpError LastError { get; private set; }

        public string LastResponse { get; private set; } = string.Empty;

        /// <summary>
        /// Maps the server operating system detected by FluentFTP to a ConnectServer value; any
        /// other system, or no client, gives plain FTP.
        /// </summary>
        public ConnectServer Server
        {
            get
            {
                if (m_FtpClient != null)
                {
                    switch (m_FtpClient.ServerOS)
                    {
                        case FtpOperatingSystem.Unix:
                            return ConnectServer.FTPUnix;
                        case FtpOperatingSystem.Windows:
                            return ConnectServer.FTPWindows;
                        case FtpOperatingSystem.IBMzOS:
                            return ConnectServer.FTPIBM;
                    }
                }

                return ConnectServer.FTP;
            }
        }

        public FtpTransferMode TransferMode { get; }

        public FtpTransferStructure TransferStructure { get; }

        public FtpTransferType TransferType { get; }

        public int TransferCCSID { get; } = 37;

        /// <summary>
        /// Holds only the messages of the latest failing command, since each command that calls
        /// ResetErrors clears it first.
        /// </summary>
        public List<string> ErrorMessages { get; } = new();

        public string WorkingDirectory { get; private set; } = string.Empty;

        /// <summary>
        /// The client is created unconnected; serverResponseAction receives every trimmed response
        /// or error line, and the token source cancels every async call made through this session.
        /// </summary>
        public Ftp(ILoggerFactory loggerFactory, Action<string> serverResponseAction, CancellationTokenSource cancellationToken)
        {
            // Set this to true for useful troubleshooting. This will possibly
            // log sensitive user info, including user ID and password.
            // For this reason, it can only be enabled via the DLL's API.
            FtpTrace.LogPassword = false;
            m_OnServerResponse = serverResponseAction;
            m_CancellationToken = cancellationToken;

            m_FtpClient = new FtpClient();

            m_FtpClient.OnLogEvent += OnLogEvent;
            m_FtpClient.ValidateCertificate += OnValidateCertificate;

            Logger = loggerFactory.CreateLogger<LogCategory>(LogCategory.General);
        }

        /// <summary>
        /// Disconnects first if still connected, then unhooks the certificate handler and disposes
        /// the client; m_FtpClient is null afterwards, so the session cannot be reused.
        /// </summary>
        public void Dispose()
        {
            if (m_FtpClient != null)
            {
                if (m_FtpClient.IsConnected)
                    m_FtpClient.Disconnect();
                m_FtpClient.ValidateCertificate -= OnValidateCertificate;
                m_FtpClient.Dispose();
                m_FtpClient = null!;
            }
        }

        public async Task ConnectAsync(Connection connection)
        {
            ResetErrors();

            try
            {
                Connection = connection;

                // Anonymous sign-on follows the usual FTP convention: user name "anonymous" with
                // the e-mail address as the password.
                var anonymous = connection.FtpAnonymousSignon;

                var credential = new NetworkCredential(
                    anonymous ? "anonymous" : connection.Username,
                    anonymous ? connection.FtpEmailAddress : connection.Password);

                var port = connection.IsFTPSecure ? connection.FTPSecurePort : connection.FTPPort;
                // Secure connections use explicit TLS. Whenever the chosen port equals the default
                // FTPS port constant, implicit TLS is used instead, even if IsFTPSecure is false.
                var encryptionMode = connection.IsFTPSecure ? FtpEncryptionMode.Explicit : FtpEncryptionMode.None;
                if (port == Url.DEFAULT_FTPS_PORT)
                    encryptionMode = FtpEncryptionMode.Implicit;
                m_FtpClient.Host = connection.InternetAddress;
                m_FtpClient.Port = port;
                m_FtpClient.Credentials = credential;
                // Auto modes let FluentFTP pick among the passive or active variants the server
                // supports.
                m_FtpClient.DataConnectionType =
                    connection.FtpPassiveMode ? FtpDataConnectionType.AutoPassive : FtpDataConnectionType.AutoActive;
                m_FtpClient.EncryptionMode = encryptionMode;
                m_FtpClient.SocketKeepAlive = true;
                m_FtpClient.SocketPollInterval = 0;
                // TimeoutSeconds is converted to milliseconds; for example, 30 becomes 30000.
                m_FtpClient.ConnectTimeout = connection.TimeoutSeconds * 1000;

                FtpNotifyEvent?.Invoke(new FtpNotifyEventArgs(
                    FtpNotifyAction.Connecting,
                    Connection,
                    null,
                    null));

                await m_FtpClient.ConnectAsync(m_CancellationToken.Token).ConfigureAwait(false);
                // Clears the cached name format so that PostConnectCommandsAsync sends SITE
                // NAMEFMT again on this new session.
                m_CurrentNameFormat = -1;

                // Runs before the Connected notification; if a post-connect command fails, the
                // catch below reports it as a connection failure.
                await PostConnectCommandsAsync(connection).ConfigureAwait(false);

                FtpNotifyEvent?.Invoke(new FtpNotifyEventArgs(
                    FtpNotifyAction.Connected,
                    Connection,
                    null,
                    null));
            }
            catch (Exception e)
            {
                Logger.Error(e, "FTP Connect failed.");
                SetServerError(e.Messages());
                // The connection name goes into the exception as its message argument.
                throw new FtpException(RuntimeErrors.FTPConnectFailed, e, connection.Name);
            }
        }

        /// <summary>
        /// Unlike the other commands, a failed disconnect is logged and recorded in ErrorMessages
        /// but is not rethrown.
        /// </summary>
        public async Task DisconnectAsync()
        {
            ResetErrors();

            if (m_FtpClient.IsConnected)
            {
                try
                {
                    await m_FtpClient.DisconnectAsync(m_CancellationToken.Token).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    Logger.Error(e, "FTP Disconnect failed.");
                    SetServerError(e.Messages());
                }
            }
        }

        public async Task ChangeFolderAsync(string path)
        {
            ResetErrors();

            try
            {
                // The directory is read back after changing, so WorkingDirectory holds the
                // server's own form of the path, for example an absolute path when a relative one
                // was given.
                await m_FtpClient.SetWorkingDirectoryAsync(path, m_CancellationToken.Token).ConfigureAwait(false);
                var temp = await m_FtpClient.GetWorkingDirectoryAsync(m_CancellationToken.Token).ConfigureAwait(false);
                WorkingDirectory = temp;
            }
            catch (Exception e)
            {
                Logger.Error(e, "FTP ChangeFolder failed.");
                SetServerError(e.Messages());
                throw new FtpException(RuntimeErrors.FTPFolderChangeFailed, e);
            }
        }

        public async Task DeleteFileAsync(string path)
        {
            ResetErrors();

            try
            {
                await m_FtpClient.DeleteFileAsync(path, m_CancellationToken.Token).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Logger.Error(e, "FTP DeleteFile failed.");
                SetServerError(e.Messages());
                throw new FtpException(RuntimeErrors.FTPFileFailed, e);
            }
        }

        public async Task DeleteFolderAsync(string path)
        {
            ResetErrors();

            try
            {
                await m_FtpClient.DeleteDirectoryAsync(path, m_CancellationToken.Token).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Logger.Error(e, "FTP DeleteFolder failed.");
                SetServerError(e.Messages());
                throw new FtpException(RuntimeErrors.FTPFileFailed, path);
            }
        }

        public async Task NewFolderAsync(string path)
        {
            ResetErrors();

            try
            {
                await m_FtpClient.CreateDirectoryAsync(path, m_CancellationToken.Token).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Logger.Error(e, "FTP NewFolder failed.");
                SetServerError(e.Messages());
                throw new FtpException(RuntimeErrors.FTPFolderMakeFailed, e);
            }
        }

        public async Task QuoteAsync(string command)
        {
            ResetErrors();

            try
            {
                // The server's reply is not returned here; it only reaches callers through
                // OnLogEvent, as LastResponse and the response callback.
                await m_FtpClient.ExecuteAsync(command, m_CancellationToken.Token).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Logger.Error(e, "FTP Quote failed.");
                SetServerError(e.Messages());
                throw new FtpException(RuntimeErrors.FTPQuoteFailed, e);
            }
        }

        public async Task RenameFileAsync(string path, string dest)
        {
            ResetErrors();

            try
            {
                await m_FtpClient.RenameAsync(path, dest, m_CancellationToken.Token).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Logger.Error(e, "FTP RenameFile failed.");
                SetServerError(e.Messages());
                throw new FtpException(RuntimeErrors.FTPFileRenameFailed, e);
            }
        }

        /// <summary>
        /// Lists the folder and invokes fileAction once per entry, in the order the server returns
        /// them. Missing owner, group or permissions become empty strings, the modified time uses
        /// the culture's short date and time, and the entry type is cast by number to
        /// FtpFileEntryType. If an exception occurs partway through, callbacks for earlier entries
        /// have already run.
        /// </summary>
        public async Task GetFilesAsync(string folder, FileDelegate fileAction)
        {
            try
            {
                var items = await m_FtpClient.GetListingAsync(folder, m_CancellationToken.Token).ConfigureAwait(false);

                foreach (var item in items)
                {
                    var fileDescription = GetFileDescription(item.Name);
                    var fileGroup = item.RawGroup ?? string.Empty;
                    var fileSize = item.Size.FileSizeToString();
                    var fileModified = item.Modified.ToString("g");
                    var fileOwner = item.RawOwner ?? string.Empty;
                    var filePermissions = item.RawPermissions ?? string.Empty;

                    fileAction((FtpFileEntryType)item.Type, item.FullName, fileDescription, fileGroup, fileSize, fileOwner,
                        filePermissions, fileModified);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, "FTP GetFile failed.");
                SetServerError(e.Messages());
                throw new FtpException(RuntimeErrors.FTPFileFailed, folder);
            }
        }

        public async Task DownloadAsync(string localPath, string remotePath, FtpFileExists exists)
        {
            Logger.Info($"FTP Download: {remotePath}");
            Logger.Info($"To: {localPath}");

            ResetErrors();

            // The data type is set on the client before each transfer, because it is shared by all
            // downloads.
            m_FtpClient.DownloadDataType = GetTransferDataType();

            // Abort maps to Skip, so an existing local file is left as it is; Resume appends to
            // it; any other value overwrites.
            var existsMode = exists switch
            {
                FtpFileExists.Overwrite => FtpLocalExists.Overwrite,
                FtpFileExists.Abort => FtpLocalExists.Skip,
                FtpFileExists.Resume => FtpLocalExists.Append,
                _ => FtpLocalExists.Overwrite
            };

            var verifyMode = FtpVerify.None;

            try
            {
                FtpNotifyEvent?.Invoke(new FtpNotifyEventArgs(
                    FtpNotifyAction.Downloading,
                    Connection,
                    localPath,
                    remotePath));

                var status = await m_FtpClient.DownloadFileAsync(localPath, remotePath, existsMode, verifyMode, null,
                    m_CancellationToken.Token).ConfigureAwait(false);
                // Any status other than Success, such as a skip caused by Abort, is turned into an
                // exception carrying the last server response, so the catch reports the transfer
                // as failed.
                if (status == FtpStatus.Success)
                {
                    Logger.Info("FTP Download successful.");
                }
                else
                {
                    Logger.Error($"{nameof(FtpClient.DownloadFileAsync)} returned: {status}");
                    throw new Exception(LastResponse);
                }

                FtpNotifyEvent?.Invoke(new FtpNotifyEventArgs(
                    FtpNotifyAction.Downloaded,
                    Connection,
                    localPath,
                    remotePath));
            }
            catch (Exception e)
            {
                Logger.Error(e, "FTP Download failed.");
                // Failed is raised for any exception in this block, including the one thrown just
                // above for a non-success status.
                FtpNotifyEvent?.Invoke(new FtpNotifyEventArgs(
                    FtpNotifyAction.Failed,
                    Connection,
                    localPath,
                    remotePath));
                SetServerError(e.Messages());
                throw new FtpException(RuntimeErrors.FTPDownLoadFailed, e, remotePath);
            }
        }

        public async Task UploadAsync(string localPath, string remotePath, FtpFileExists exists)
        {
            Logger.Info($"FTP Upload: {localPath}");
            Logger.Info($"To: {remotePath}");

            ResetErrors();

            // The upload data type is set on the client before each transfer, just as for
            // downloads.
            m_FtpClient.UploadDataType = GetTransferDataType();

            var existsMode = exists switch
            {
                FtpFileExists.Overwrite => FtpRemoteExists.Overwrite,
                FtpFileExists.Abort => FtpRemoteExists.Skip,
                FtpFileExists.Resume => FtpRemoteExists.Append,
                _ => FtpRemoteExists.Overwrite
            };

            var verifyMode = FtpVerify.None;

            try
            {
                FtpNotifyEvent?.Invoke(new FtpNotifyEventArgs(
                    FtpNotifyAction.Uploading,
                    Connection,
                    localPath,
                    remotePath));

                // The false argument tells FluentFTP not to create missing remote directories, so
                // the target folder must already exist.
                var status = await m_FtpClient.UploadFileAsync(localPath, remotePath, existsMode, false, verifyMode,
                    null,
                    m_CancellationToken.Token).ConfigureAwait(false);
                if (status == FtpStatus.Success)
                {
                    Logger.Info("FTP Upload successful.");
                }
                else
                {
                    Logger.Error($"{nameof(FtpClient.UploadFileAsync)} returned: {status}");
                    throw new Exception(LastResponse);
                }

                FtpNotifyEvent?.Invoke(new FtpNotifyEventArgs(
                    FtpNotifyAction.Uploaded,
                    Connection,
                    localPath,
                    remotePath));
            }
            catch (Exception e)
            {
                Logger.Error(e, "FTP Upload failed.");
                FtpNotifyEvent?.Invoke(new FtpNotifyEventArgs(
                    FtpNotifyAction.Failed,
                    Connection,
                    localPath,
                    remotePath));
                SetServerError(e.Messages());
                throw new FtpException(RuntimeErrors.FTPUpLoadFailed, e, localPath);
            }
        }

        /// <summary>
        /// Only FTPTypeAscii gives an ASCII transfer; every other listed type is sent as binary,
        /// and a value not listed keeps the ASCII default.
        /// </summary>
        private FtpDataType GetTransferDataType()
        {
            var rv = FtpDataType.ASCII;

            switch (TransferType)
            {
                case FtpTransferType.FTPTypeAscii:
                    rv = FtpDataType.ASCII;
                    break;
                case FtpTransferType.FTPTypeBinary:
                    rv = FtpDataType.Binary;
                    break;
                case FtpTransferType.FTPTypeDbcsAscii:
                case FtpTransferType.FTPTypeEbcdic:
                case FtpTransferType.FTPTypeDbcsEbcdic:
                    // We can handle all these conversions locally, so treat them all as type Image (binary).
                    rv = FtpDataType.Binary;
                    break;
                case FtpTransferType.FTPTypeCCSID:
                    // This is a Host custom conversion method, so treat it as type Image too.
                    rv = FtpDataType.Binary;
                    break;
            }

            return rv;
        }

        /// <summary>
        /// A value of -1 matches no format, so the first SetNameFormatAsync call of a session
        /// always sends the command.
        /// </summary>
        private int m_CurrentNameFormat = -1;

        public async Task SetNameFormatAsync(int format)
        {
            // The cached value is reset on each new connection, so the command is sent once per
            // session for a given format.
            if (format == m_CurrentNameFormat)
                return;

            // The format is cached before the command runs, so it counts as set even if the
            // command then fails. Exceptions here are not wrapped, and errors are not reset.
            m_CurrentNameFormat = format;
            await m_FtpClient.ExecuteAsync(string.Format(@"SITE NAMEFMT {0}", format), m_CancellationToken.Token)
                .ConfigureAwait(false);
        }

        // now send any configured post-connect commands
        private async Task PostConnectCommandsAsync(Connection connection)
        {
            // This is the first command after login; any exception it raises reaches
            // ConnectAsync's catch.
            await SetNameFormatAsync(1).ConfigureAwait(false);

            if (!string.IsNullOrEmpty(connection.FtpStartFolder))
            {
                // ChangeFolderAsync throws its own FtpException on failure, and ConnectAsync then
                // wraps that again as a connection failure.
                await ChangeFolderAsync(connection.FtpStartFolder).ConfigureAwait(false);
            }
            else
            {
                // With no start folder configured, WorkingDirectory records the server's initial
                // directory.
                var temp = await m_FtpClient.GetWorkingDirectoryAsync(m_CancellationToken.Token).ConfigureAwait(false);
                WorkingDirectory = temp;
            }
        }

        /// <summary>
        /// Trace informational and error messages from the control connection to the debugger,
        /// and pull in error messages to provide more detail about failures.
        /// </summary>
        private void OnLogEvent(FtpTraceLevel level, string? message)
        {
            if (string.IsNullOrEmpty(message))
                return;

            // messages return CRLF delimited.
            foreach (var item in message!.Split('\n'))
            {
                // Each line is searched for the tag, and the text after it is trimmed, which also
                // drops the carriage return left by splitting on line feeds. For example,
                // "Response: 250 OK\r" becomes "250 OK".
                const string TAG_RESPONSE = "Response: ";
                var pos = item.IndexOf(TAG_RESPONSE, StringComparison.Ordinal);
                if (pos >= 0)
                {
                    var rv = item.Substring(pos + TAG_RESPONSE.Length).Trim();
                    m_OnServerResponse(rv);
                    LastResponse = rv;
                    // The loop moves on here, so a line that has both tags is reported only once,
                    // as a response.
                    continue;
                }

                // Error lines are handled the same way, so LastResponse ends up holding the last
                // response or error line seen.
                const string TAG_ERROR = "Error: ";
                pos = item.IndexOf(TAG_ERROR, StringComparison.Ordinal);
                if (pos >= 0)
                {
                    var rv = item.Substring(pos + TAG_ERROR.Length).Trim();
                    m_OnServerResponse(rv);
                    LastResponse = rv;
                }
            }
        }

        private void OnValidateCertificate(FtpClient control, FtpSslValidationEventArgs e)
        {
            // The certificate is accepted only when a handler is attached and returns true.
            // Connection is set in ConnectAsync before the client connects, so it is available
            // during validation.
            if (VerifyCertificate != null && VerifyCertificate(Connection!, e.Certificate, e.Chain, e.PolicyErrors))
                e.Accept = true;
        }

        private void ResetErrors()
        {
            LastError = FtpError.OK;
            LastResponse = string.Empty;

            ErrorMessages.Clear();
        }

        private void SetServerError(string serverMessage)
        {
            // Messages are appended, so repeated failures without a reset build up in the list.
            ErrorMessages.Add(serverMessage);
            LastError = FtpError.ServerError;
        }

        /// <summary>
        /// Builds the description column for a listing entry. On an IBM host, an extension is shown
        /// uppercased with a leading asterisk, so "PAYROLL.cbl" becomes "*CBL". Otherwise, or when
        /// there is no extension, the Windows shell type name is used. The Server property is
        /// evaluated again for each entry.
        /// </summary>
        private string GetFileDescription(string fileName)
        {
            if (Server == ConnectServer.FTPIBM)
            {
                // This is not the best way to determine what a file is, but it is quick.
                // Calling SHGetFileInfo on the file will return type: Text Document - which is true but not helpful.
                var extension = Path.GetExtension(fileName);
                if (!string.IsNullOrEmpty(extension))
                    return $"*{extension.TrimStart('.').ToUpper()}";
            }
            

            // SHGFI_USEFILEATTRIBUTES makes the shell answer from the name and the normal-file
            // attribute alone, so the file does not need to exist locally; an empty string is
            // returned if the call fails.
            var info = new Win32Pinvoke.SHFILEINFO(true);
            var flags = Win32Pinvoke.SHGFI_TYPENAME | Win32Pinvoke.SHGFI_USEFILEATTRIBUTES;
            if (Win32Pinvoke.SHGetFileInfo(fileName, Win32Pinvoke.FILE_ATTRIBUTE_NORMAL, ref info,
                    (uint)Marshal.SizeOf(info), flags) != IntPtr.Zero) return info.szTypeName;
            return string.Empty;
        }

        /// <summary>
        /// Nullable only because Dispose clears it; every other member uses it as non-null.
        /// </summary>
        private FtpClient? m_FtpClient;
        private readonly Action<string> m_OnServerResponse;
        private readonly CancellationTokenSource m_CancellationToken;
    }
}
