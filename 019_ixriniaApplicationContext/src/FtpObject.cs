/*
 * Wraps an Ftp client as a scriptable connection object: each command runs the client's async call
 * through the Dispatcher with one shared cancellation token, and the wait flag on Download and
 * Upload chooses between Run and RunAsync. Before most commands the Response collection is
 * cleared, and server replies arrive through the OnServerResponse callback, which appends them via
 * Dispatcher.Invoke. Connect must run first: it checks the license, builds the Connection,
 * connects and creates ActiveFolder from the working directory. ChangeFolder replaces
 * ActiveFolder, while Delete, NewFolder and Rename only clear its cached listing so it reloads on
 * next use.
 */
#pragma warning disable SA1623 // Property summary documentation should match accessors -- is explained in the summary
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading;
using ixrinia.Communications;
using ixrinia.License;
using ixrinia.Objects;
using ixrinia.Repository.Interfaces;
using ixrinia.Resources;
using ixrinia.Runtime;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;
using ICredentialsProvider = ixrinia.Communications.ICredentialsProvider;

namespace ixrinia.ApplicationContext
{
    [DisplayName("FTP Connection")]
    public class FtpObject : ConnectObject, IDisposable
    {
        protected Ftp m_Ftp;
        private readonly IRuntimeEnvironment m_RuntimeEnvironment;
        private readonly ILicenseProvider m_LicenseProvider;
        /// <summary>
        /// One token source is shared by the Ftp client and every Dispatcher.Run call, so its token
        /// covers all commands of this connection.
        /// </summary>
        private readonly CancellationTokenSource m_CancellationToken;

        [PropertyCode(ConnectionPropertyCodes.CONNECTSTRING)]
        [ReadOnly(true)]
        [DefaultValue("")]
        public virtual string ConnectionString { get; protected set; } = string.Empty;

        public FtpObject(ICredentialsProvider credentialsProvider, IConnectionManager connectionManager, IRuntimeEnvironment runtimeEnvironment,
            ILicenseProvider licenseProvider, ILoggerFactory loggerFactory, IDispatcher dispatcher) : base(credentialsProvider, connectionManager)
        {
            Dispatcher = dispatcher;
            m_RuntimeEnvironment = runtimeEnvironment;
            m_LicenseProvider = licenseProvider;
            m_CancellationToken = new CancellationTokenSource();
            // The client reports server replies through OnServerResponse, which feeds the Response
            // collection.
            m_Ftp = new Ftp(loggerFactory, OnServerResponse, m_CancellationToken);
            Response = new Collection();
        }

        public void Dispose()
        {
            // The token source is disposed before the client; m_Ftp is nulled so a second Dispose
            // skips the client.
            m_CancellationToken?.Dispose();
            m_Ftp?.Dispose();
            m_Ftp = null;
        }

        [PropertyCode(ConnectionPropertyCodes.ACTIVEFOLDER)]
        public FtpFileObject ActiveFolder { get; private set; }

        [Browsable(false)]
        public Connection Connection { get; private set; }

        [Browsable(false)]
        public IDispatcher Dispatcher { get; }

        public event FtpNotifyEventHandler FtpNotifyEvent
        {
            // Handlers are attached to the client itself, so they fire straight from the Ftp
            // instance.
            add => m_Ftp.FtpNotifyEvent += value;
            remove => m_Ftp.FtpNotifyEvent -= value;
        }

        public override ConnectServer Server => m_Ftp.Server;

        [PropertyCode(ConnectionPropertyCodes.TRANSFERCCSID)]
        public int TransferCCSID => m_Ftp.TransferCCSID;

        [PropertyCode(ConnectionPropertyCodes.TRANSFERMODE)]
        public FtpTransferMode TransferMode => m_Ftp.TransferMode;

        [PropertyCode(ConnectionPropertyCodes.TRANSFERSTRUCT)]
        public FtpTransferStructure TransferStructure => m_Ftp.TransferStructure;

        [PropertyCode(ConnectionPropertyCodes.TRANSFERTYPE)]
        public FtpTransferType TransferType => m_Ftp.TransferType;

        public override ConnectType Type => ConnectType.FTP;

        public event VerifyCertificateHandler VerifyCertificate
        {
            add => m_Ftp.VerifyCertificate += value;
            remove => m_Ftp.VerifyCertificate -= value;
        }

        protected override void PopulateParametersFromConnection(Connection connection, ConnectionParameters alteredConnectionParams)
        {
            base.PopulateParametersFromConnection(connection, alteredConnectionParams);

            // The secure port replaces the plain port when the connection is marked secure; the
            // same flag becomes 1 or 0 for data encryption.
            var value = ConnectionParameterConverter.ToString("Network Port", connection.IsFTPSecure ? connection.FTPSecurePort : connection.FTPPort);
            alteredConnectionParams["Network Port"] = value;

            value = ConnectionParameterConverter.ToString("Use Encryption for Data", connection.IsFTPSecure ? 1 : 0);
            alteredConnectionParams.Add("Use Encryption for Data", value);

            // Stored as the literal strings "true" or "false".
            value = connection.FtpAnonymousSignon ? "true" : "false";
            alteredConnectionParams.Add("Anonymous Login", value);
            alteredConnectionParams.Add("StartInFolder", connection.FtpStartFolder);
        }

        protected override void PopulateParametersWithCredentials(Connection connection, ConnectionParameters connectionParams)
        {
            // Anonymous sign-on adds no credentials at all to the parameters.
            if (connection.FtpAnonymousSignon)
            {
                return;
            }

            base.PopulateParametersWithCredentials(connection, connectionParams);
        }

        [NewlookMethod]
        public override void Connect(string name, ConnectServer server, string connectString)
        {
            try
            {
                // A missing FTP license raises a runtime error, and a LicenseException thrown
                // while reading the license is rewrapped as a NewlookRuntimeException with the
                // same message.
                if (!m_LicenseProvider.License.IsFTPSupportAllowed)
                {
                    throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.FTP_NOT_PURCHASED);
                }
            }
            catch (License.LicenseException e)
            {
                throw new NewlookRuntimeException(e.Message, e);
            }

            if (m_Ftp.IsConnected)
            {
                // An open session is closed before reconnecting, so one object holds at most one
                // live connection.
                Dispatcher.Run(() => m_Ftp.DisconnectAsync(), m_CancellationToken.Token);
            }
            ResetServerResponse();
            var connectionParams = ProcessConnectionString(connectString);
            Connection = new Connection(ConnectionDevices.FTP, connectionParams);
            Dispatcher.Run(() => m_Ftp.ConnectAsync(Connection), m_CancellationToken.Token);
            Name = name;
            // The Connection is built from the real parameters first; only the stored
            // ConnectionString has its password replaced, and Download and Upload later reparse
            // that string for "Download Folder".
            var pwd = "***";
            connectionParams["Password"] = pwd;
            ConnectionString = connectionParams.ToString();
            // Reads the working directory after connecting, so ActiveFolder reflects the server's
            // starting folder.
            CreateActiveFolder();
        }

        [NewlookMethod]
        public void ChangeFolder(string path)
        {
            ResetServerResponse();
            Dispatcher.Run(() => m_Ftp.ChangeFolderAsync(path), m_CancellationToken.Token);
            CreateActiveFolder();
        }

        [NewlookMethod]
        public void Delete(string name)
        {
            ResetServerResponse();
            // Looks the name up in the cached listing of ActiveFolder, loading it if needed; an
            // unknown name fails before any server call.
            var obj = FindActiveFolderEntry(name);
            if (obj == null)
            {
                throw new FtpException(RuntimeErrors.UNKNOWN_FILE_NAME, name);
            }
            var path = CreateAbsolutePath(m_Ftp.WorkingDirectory, name);
            // The listing's Type text "Dir" selects folder deletion; every other type deletes a
            // file.
            if (obj.Type == "Dir")
            {
                Dispatcher.Run(() => m_Ftp.DeleteFolderAsync(path), m_CancellationToken.Token);
            }
            else
            {
                Dispatcher.Run(() => m_Ftp.DeleteFileAsync(path), m_CancellationToken.Token);
            }
            ActiveFolder.ContentsRefreshRequired();
        }

        [NewlookMethod]
        public override void Disconnect()
        {
            ResetServerResponse();
            try
            {
                Dispatcher.Run(() => m_Ftp.DisconnectAsync(), m_CancellationToken.Token);
                Connection = null;
            }
            finally
            {
                // Runs even if the disconnect throws, so the object always leaves the runtime
                // globals; Connection is only cleared on success.
                m_RuntimeEnvironment.Globals.Remove(this);
            }
        }

        [NewlookMethod]
        public void Download(string fileName, string folder, bool wait, int overwriteType)
        {
            ResetServerResponse();
            var remotePath = CreateAbsolutePath(folder, fileName);
            // Without a "Download Folder" parameter the local file is fileName resolved by
            // DataPathResolver; with one, the file goes into that resolved folder under its name.
            var localPath = DataPathResolver.RelativeToAbsolute(fileName);

            string downloadFolderName;
            if (new ConnectionParameters(ConnectionString).TryGetValue("Download Folder", out downloadFolderName))
            {
                localPath = DataPathResolver.RelativeToAbsolute(downloadFolderName);
                localPath = Path.Combine(localPath, fileName);
            }

            if (wait)
            {
                // The integer overwrite option is cast straight to FtpFileExists, so its numbering
                // must match that enum.
                Dispatcher.Run(() => m_Ftp.DownloadAsync(localPath, remotePath, (FtpFileExists)overwriteType), m_CancellationToken.Token);
            }
            else
            {
                Dispatcher.RunAsync(() => m_Ftp.DownloadAsync(localPath, remotePath, (FtpFileExists)overwriteType));
            }
        }

        internal void GetFiles( string path, Ftp.FileDelegate fileAction)
        {
            Dispatcher.Run(() => m_Ftp.GetFilesAsync(path, fileAction), m_CancellationToken.Token);
        }

        [NewlookMethod]
        public void NewFolder(string name, string location)
        {
            ResetServerResponse();
            // An empty or null location falls back to the server's working directory.
            var path = CreateAbsolutePath(string.IsNullOrEmpty(location) ? m_Ftp.WorkingDirectory : location, name);
            Dispatcher.Run(() => m_Ftp.NewFolderAsync(path), m_CancellationToken.Token);
            ActiveFolder.ContentsRefreshRequired();
        }

        [NewlookMethod]
        [NewlookObsolete("Use the FTPQuote method to send host commands.", true)]
        public void NewLibrary(string name, string type, string description)
        {
        }

        [NewlookMethod]
        [NewlookObsolete("Use the FTPQuote method to send host commands.", true)]
        public void NewMember(string member, string file)
        {
        }

        [NewlookMethod]
        [NewlookObsolete("Use the FTPQuote method to send host commands.", true)]
        public void NewPhysicalFile(string fileName, string sourceFileName, string sourceLibrary, string sourceMember, int recordLength, string fileType, string member, string description)
        {
        }

        [NewlookMethod]
        public void Quote(string command)
        {
            ResetServerResponse();
            Dispatcher.Run(() => m_Ftp.QuoteAsync(command), m_CancellationToken.Token);
        }

        [NewlookMethod]
        public void Rename(string path, string dest)
        {
            ResetServerResponse();
            Dispatcher.Run(() => m_Ftp.RenameFileAsync(path, dest), m_CancellationToken.Token);
            ActiveFolder.ContentsRefreshRequired();
        }

        [Browsable(false)]
        internal void SetNameFormat(int format)
        {
            Dispatcher.Run(() => m_Ftp.SetNameFormatAsync(format), m_CancellationToken.Token);
        }

        [NewlookMethod]
        public void Upload(string fileName, string folder, bool wait, int overwriteType)
        {
            var downloadFolderName = string.Empty;
            var connectParams = new ConnectionParameters(ConnectionString);
            // The folder check only applies to relative file names: for a rooted fileName the
            // TryGetValue is never evaluated, downloadFolderName stays empty and the file is used
            // as given. A relative name with a configured folder that does not exist throws before
            // responses are cleared.
            if (!Path.IsPathRooted(fileName) && connectParams.TryGetValue("Download Folder", out downloadFolderName) && !Directory.Exists(DataPathResolver.RelativeToAbsolute(downloadFolderName)))
            {
                throw new FtpException(RuntimeErrors.DIRECTORY_NOT_FOUND, Connection.Name);
            }

            ResetServerResponse();
            // Example: fileName "a.txt" with a "Download Folder" of "out" uploads the resolved
            // "out" folder combined with "a.txt"; with no such parameter it uploads "a.txt"
            // resolved on its own.
            var localPath = String.IsNullOrEmpty(downloadFolderName) ? DataPathResolver.RelativeToAbsolute(fileName) : Path.Combine(DataPathResolver.RelativeToAbsolute(downloadFolderName), fileName);

            var remotePath = CreateAbsolutePath(folder, fileName);

            if (wait)
            {
                Dispatcher.Run(() => m_Ftp.UploadAsync(localPath, remotePath, (FtpFileExists)overwriteType), m_CancellationToken.Token);
            }
            else
            {
                Dispatcher.RunAsync(() => m_Ftp.UploadAsync(localPath, remotePath, (FtpFileExists)overwriteType));
            }
        }

        private void CreateActiveFolder()
        {
            ActiveFolder = new FtpFileObject(this, m_Ftp.WorkingDirectory);
        }

        internal string CreateAbsolutePath(string location, string name)
        {
            // Builds a remote path from a folder and a name. Examples with ActiveFolder.Path
            // "/home": ("/pub", "x/a.txt") gives "/pub/a.txt"; ("sub", "a.txt") gives
            // "/home/sub/a.txt"; (null, "a.txt") gives "a.txt".
            var path = location ?? string.Empty;

            // Only the last segment of name is kept, so directory parts in name are dropped.
            name = Path.GetFileName(name);

            // A location without a leading slash is treated as relative to the active folder's
            // path.
            if (!string.IsNullOrEmpty(location) && !location.StartsWith("/", StringComparison.Ordinal))
            {
                path = ActiveFolder.Path;
                if (!path.EndsWith("/", StringComparison.Ordinal))
                {
                    path += "/";
                }
                path += location;
            }

            // An empty or whitespace path gets no separator, leaving just the bare name.
            if (!string.IsNullOrWhiteSpace(path) && !path.EndsWith("/", StringComparison.Ordinal))
            {
                path += "/";
            }

            path += name;
            return path;
        }

        private FtpFileObject FindActiveFolderEntry(string name)
        {
            // Returns the first entry whose Name matches case-insensitively, or null when none
            // does.
            foreach(var entry in ActiveFolder.Contents)
            {
                var obj = entry as FtpFileObject;
                if (obj != null)
                {
                    if (string.Compare(name, obj.Name, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return obj;
                    }
                }
            };
            return null;
        }

        private void OnServerResponse(string response)
        {
            // Replies are added through Dispatcher.Invoke, since the client calls this from its
            // own context.
            Dispatcher.Invoke(() => Response.Add(response));
        }

        private void ResetServerResponse()
        {
            // Skips the dispatcher round trip when there is nothing to clear.
            if (Response.Count > 0)
            {
                Dispatcher.Invoke(() => Response.Clear());
            }
        }
    }
}
