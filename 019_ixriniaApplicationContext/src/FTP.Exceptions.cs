/*
 * Defines an exception that keeps the rejected field text apart from its message, and an
 * event-args type that bundles an FTP notification action with its connection and optional local
 * and remote paths.
 */
using ixrinia.Communications;
using ixrinia.Configuration;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Recognition;
using ixrinia.Utilities;
using System;
using System.Security.Cryptography.X509Certificates;

namespace ixrinia.ApplicationContext
{
    /// <summary>
    /// Exception that is thrown when a field's text is invalid...
    /// </summary>
    public class FieldTextInvalidException : Exception
    {

        /// <summary>
        /// Gets the invalid text...
        /// </summary>
        public string InvalidText { get; }

        /// <summary>
        /// The message comes from the shared resource string, so callers must read InvalidText to
        /// see what was rejected.
        /// </summary>
        public FieldTextInvalidException(string invalidText)
            : base(Resources.ResourceStrings.InvalidInputText)
        {
            this.InvalidText = invalidText;
        }

        public FieldTextInvalidException(string invalidText, string message)
            : base(message)
        {
            this.InvalidText = invalidText;
        }
    }
    public class FtpNotifyEventArgs : EventArgs
    {
        public FtpNotifyAction Action { get; }

        public Connection Connection { get; }
        public string LocalPath { get; }
        public string RemotePath { get; }

        /// <summary>
        /// Both paths default to null, so notifications that involve no file can leave them out.
        /// </summary>
        public FtpNotifyEventArgs(FtpNotifyAction action, Connection connection, string localPath= null, string remotePath=null)
        {
            Action = action;
            Connection = connection;
            LocalPath = localPath;
            RemotePath = remotePath;
        }
    }
}
