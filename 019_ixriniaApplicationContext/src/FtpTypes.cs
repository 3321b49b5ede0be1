namespace ixrinia.ApplicationContext
{
    /// <summary>
    /// What a transfer does when the target file already exists; the values are the script
    /// constants FTPDownloadOverwrite/Abort/Resume (FTPUpload... alike).
    /// </summary>
    public enum FtpFileExists
    {
        Overwrite = 2,
        Abort = 3,
        Resume = 4
    }

    /// <summary>
    /// The stages of an FTP operation reported through <see cref="FtpNotifyEventHandler"/>. The
    /// second name of each pair is the one the runtime client switches on.
    /// </summary>
    public enum FtpNotifyAction
    {
        Connecting = 0,
        Connected = 1,
        Downloading = 2,
        Downloaded = 3,
        Uploading = 4,
        Uploaded = 5,
        Failed = 6,

        ConnectRequest = Connecting,
        ConnectResponse = Connected,
        DownloadRequest = Downloading,
        DownloadCompleted = Downloaded,
        UploadRequest = Uploading,
        UploadCompleted = Uploaded
    }

    /// <summary>
    /// Reports a stage of an FTP operation.
    /// </summary>
    public delegate void FtpNotifyEventHandler(FtpNotifyEventArgs e);

    /// <summary>
    /// The data representation of an FTP transfer (the TYPE command; EBCDIC, DBCS and CCSID are
    /// converted locally).
    /// </summary>
    public enum FtpTransferType
    {
        FTPTypeAscii = 0,
        FTPTypeBinary = 1,
        FTPTypeEbcdic = 2,
        FTPTypeDbcsAscii = 3,
        FTPTypeDbcsEbcdic = 4,
        FTPTypeCCSID = 5
    }

    /// <summary>
    /// The FTP transfer mode (the MODE command).
    /// </summary>
    public enum FtpTransferMode
    {
        FTPModeStream = 0,
        FTPModeBlock = 1,
        FTPModeCompressed = 2
    }

    /// <summary>
    /// The FTP file structure (the STRU command).
    /// </summary>
    public enum FtpTransferStructure
    {
        FTPStructFile = 0,
        FTPStructRecord = 1,
        FTPStructPage = 2
    }

    /// <summary>
    /// The kind of a remote FTP entry; the values follow FluentFTP's FtpFileSystemObjectType.
    /// </summary>
    public enum FtpFileEntryType
    {
        File = 0,
        Directory = 1,
        Link = 2
    }

    /// <summary>
    /// The outcome of the last FTP command (<see cref="Ftp.LastError"/>).
    /// </summary>
    public enum FtpError
    {
        OK = 0,
        ServerError = 1
    }

    /// <summary>
    /// How the Http object reads a response body.
    /// </summary>
    public enum HttpDataType
    {
        AutoDetect = 0,
        Text = 1,
        Json = 2
    }
}
