/*
 * Defines the FTPUpload macro action. It declares five parameters: connection, remote name,
 * folder, wait mode and existing-file handling. It seeds their stored defaults, upgrades one
 * stored value on load, and at run time evaluates them and hands them to a named FTP connection
 * object. InitialiseParameters and LoadParameters only touch stored text. Execute does all
 * evaluation, checking each value in parameter order before it looks the connection up.
 */
using ixrinia.ApplicationContext;
using ixrinia.Objects;
using ixrinia.Resources;
using ixrinia.Runtime;

namespace ixrinia.Actions
{
    [NewlookAction]
    public class FTPUploadActionInfo : ActionInfo
    {
        /// <summary>
        /// The order of the parameter infos fixes the indices 0 to 4 that InitialiseParameters,
        /// LoadParameters and Execute read through action.Parameters.
        /// </summary>
        public FTPUploadActionInfo() : base("FTPUpload", 0, new ActionParameterInfo("Connection", 0, 0, 0), new ActionParameterInfo("Name", 0, 0, 0), new ActionParameterInfo("Folder", 0, 0, 0), new ActionParameterInfo("Wait", 0, 0, 512, "@FTP Upload Wait"), new ActionParameterInfo("File Already Exists", 0, 0, 512, "@FTP Upload File Exists"))
        {
        }

        public override void InitialiseParameters(Action action)
        {
            // FTP Connection Name is required.
            action.Parameters[0].Value = "";

            // Remote host file name is required.
            action.Parameters[1].Value = "";

            // Local host folder to upload from.
            action.Parameters[2].Value = "";

            // Wait to complete upload.
            action.Parameters[3].Value = "FTPUploadWait";

            // File already exists.
            action.Parameters[4].Value = "FTPUploadAbort";
        }

        public override void LoadParameters(Action action, string args)
        {
            // Base loading must run first so that the check below sees the value read from args
            // and not the default.
            base.LoadParameters(action, args);

            // The "Overwrite File" value was renamed from "FTPUploadOverride" to "FTPUploadOverwrite".
            // For backward compatibility the old value is replaced with the new one.
            if (action.Parameters[4].Value == "FTPUploadOverride")
            {
                action.Parameters[4].Value = "FTPUploadOverwrite";
            }
        }

        public override void Execute(MacroRuntime runtime, Macro macro, Action action)
        {
            // Each parameter is evaluated and checked in turn, so the first blank one decides
            // which ActionException is thrown, and nothing is uploaded in that case.
            Value connectionName = runtime.CalculateText(action.Parameters[0].Value, 0);
            if (connectionName.IsBlank)
            {
                throw new ActionException(RuntimeErrors.MustSpecifyFTPConnectionName);
            }

            Value remoteName = runtime.CalculateText(action.Parameters[1].Value, 1);
            if (remoteName.IsBlank)
            {
                throw new ActionException(RuntimeErrors.MustSpecifyRemoteHostFileName);
            }

            Value localFolder = runtime.CalculateText(action.Parameters[2].Value, 2);
            if (localFolder.IsBlank)
            {
                throw new ActionException(RuntimeErrors.MustSpecifyLocalHostFolder);
            }

            Value waitResult = runtime.CalculateExpression(action.Parameters[3].Value, 3);
            if (waitResult.IsBlank)
            {
                throw new ActionException(RuntimeErrors.MustSpecifyWait);
            }

            // Only a value equal to Constant.FTPUploadWait makes the upload wait; any other
            // non-blank number gives false.
            bool wait = (int)waitResult == (int)Constant.FTPUploadWait;

            Value existsResult = runtime.CalculateExpression(action.Parameters[4].Value, 4);
            if (existsResult.IsBlank)
            {
                throw new ActionException(RuntimeErrors.MustSpecifyFileAlreadyExists);
            }

            // The connection is found by its evaluated name in the globals. A missing entry and an
            // entry that is not an FtpObject both raise InvalidFTPConnectionName. This check runs
            // only after every blank check has passed.
            if (!(runtime.RuntimeEnvironment.Globals[connectionName] is FtpObject connection))
            {
                throw new ActionException(RuntimeErrors.InvalidFTPConnectionName);
            }

            // existsResult is passed on as evaluated, so how an existing remote file is treated is
            // left to FtpObject.Upload.
            connection.Upload(remoteName, localFolder, wait, existsResult);
        }
    }
}
