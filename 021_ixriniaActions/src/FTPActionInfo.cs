/*
 * Macro actions for FTP work over named connections kept in the runtime's Globals. FTPConnect asks
 * the application object to open a connection under a new name. The other working actions evaluate
 * their text parameters, reject blank ones with specific RuntimeErrors, look the name up in
 * Globals as an FtpObject and call one method on it: ChangeFolder, Delete, Disconnect, Download,
 * NewFolder, Quote or Rename. Three actions marked obsolete keep their parameter layouts but throw
 * ActionNotSupportedException when executed. In this file, only FTPConnect checks the licence for
 * FTP support.
 */
namespace ixrinia.Actions;

using ixrinia.ApplicationContext;
using ixrinia.Objects;
using ixrinia.Resources;
using ixrinia.Runtime;
using ixrinia.Utilities;

/// <summary>
/// Changes the current folder of an existing FTP connection to the evaluated Path.
/// </summary>
[NewlookAction]
public class FTPChangeFolderActionInfo : ActionInfo
{
    public override void Execute(MacroRuntime runtime, Macro macro, Action action)
    {
        // Checks run in parameter order, so a blank connection name is reported before a blank
        // path, and both are reported before the connection is looked up.
        Value connectionName = runtime.CalculateText(action.Parameters[0].Value, 0);
        if (connectionName.IsBlank)
        {
            throw new ActionException(RuntimeErrors.FTPConnectionNameBlank);
        }

        Value path = runtime.CalculateText(action.Parameters[1].Value, 1);
        if (path.IsBlank)
        {
            throw new ActionException(RuntimeErrors.FTPFolderBlank);
        }

        // The as-cast yields null both when no global has that name and when the global is not an
        // FtpObject, and both cases become FTPInvalidConnection.
        FtpObject ftp = runtime.RuntimeEnvironment.Globals[(string)connectionName] as FtpObject;
        if (ftp is null)
        {
            throw new ActionException(RuntimeErrors.FTPInvalidConnection);
        }

        // ChangeFolder receives the evaluated path as a plain string, and how that path is
        // interpreted is left to FtpObject.
        ftp.ChangeFolder((string)path);
    }

    public override void InitialiseParameters(Action action)
    {
        action.Parameters[0].Value = string.Empty;
        action.Parameters[1].Value = string.Empty;
    }

    public FTPChangeFolderActionInfo()
        : base(
            "FTPChangeFolder",
            0,
            new ActionParameterInfo("Connection", 0, 0, ActionParameterType.None),
            new ActionParameterInfo("Path", 0, 0, ActionParameterType.None))
    {
    }
}

/// <summary>
/// Opens a new FTP connection under a chosen name and refuses a name that already holds an entry in
/// Globals.
/// </summary>
[NewlookAction]
public class FTPConnectActionInfo : ActionInfo
{
    public override void Execute(MacroRuntime runtime, Macro macro, Action action)
    {
        // The licence check comes before any parameter is evaluated, so an unlicensed macro never
        // reaches the application object.
        ThrowWhenLicenseExpiredOrFeatureNotSupported(license => license.IsFTPSupportAllowed);

        Value connectionName = runtime.CalculateText(action.Parameters[0].Value, 0);

        if (connectionName.IsBlank)
        {
            throw new ActionException(RuntimeErrors.FTPConnectionNameBlank);
        }

        Value parameter = runtime.CalculateText(action.Parameters[1].Value, 1);
        if (parameter.IsBlank)
        {
            throw new ActionException(RuntimeErrors.FTPConnectionStringEmpty);
        }

        // Any non-null entry already stored under the name stops the action with
        // FTPConnectionAlreadyDefined, so one name cannot be connected twice.
        ConnectObject connection = (ConnectObject)runtime.RuntimeEnvironment.Globals[(string)connectionName];
        if (connection != null)
        {
            throw new ActionException(RuntimeErrors.FTPConnectionAlreadyDefined, (string)connectionName);
        }

        // If Globals has no application object, the null-conditional call does nothing and the
        // action ends without opening a connection or raising an error.
        runtime.RuntimeEnvironment.Globals.AppObject()?.FtpConnect((string)connectionName, (string)parameter);
    }

    public override void InitialiseParameters(Action action)
    {
        action.Parameters[0].Value = string.Empty;
        action.Parameters[1].Value = string.Empty;
    }

    public FTPConnectActionInfo()
        : base(
            "FTPConnect",
            0,
            new ActionParameterInfo("Connection", 0, 0, ActionParameterType.None),
            new ActionParameterInfo("Connection String", 0, 0, ActionParameterType.RedirectA))
    {
    }
}

/// <summary>
/// Deletes the remote item named by the evaluated Name parameter through an existing connection.
/// </summary>
[NewlookAction]
public class FTPDeleteActionInfo : ActionInfo
{
    public override void Execute(MacroRuntime runtime, Macro macro, Action action)
    {
        Value connectionName = runtime.CalculateText(action.Parameters[0].Value, 0);
        if (connectionName.IsBlank)
        {
            throw new ActionException(RuntimeErrors.FTPConnectionNameBlank);
        }

        // A blank path raises FTPPathBlank, the same error FTPNewFolder and FTPRename raise for
        // their name fields.
        Value path = runtime.CalculateText(action.Parameters[1].Value, 1);
        if (path.IsBlank)
        {
            throw new ActionException(RuntimeErrors.FTPPathBlank);
        }

        FtpObject connection = runtime.RuntimeEnvironment.Globals[(string)connectionName] as FtpObject;
        if (connection is null)
        {
            throw new ActionException(RuntimeErrors.FTPInvalidConnection);
        }

        connection.Delete((string)path);
    }

    public override void InitialiseParameters(Action action)
    {
        action.Parameters[0].Value = string.Empty;
        action.Parameters[1].Value = string.Empty;
    }

    public FTPDeleteActionInfo()
        : base(
            "FTPDelete",
            0,
            new ActionParameterInfo("Connection", 0, 0, ActionParameterType.None),
            new ActionParameterInfo("Name", 0, 0, ActionParameterType.None))
    {
    }
}

/// <summary>
/// Closes an existing FTP connection by name; the name is its only parameter.
/// </summary>
[NewlookAction]
public class FTPDisconnectActionInfo : ActionInfo
{
    public override void Execute(MacroRuntime runtime, Macro macro, Action action)
    {
        Value connectionName = runtime.CalculateText(action.Parameters[0].Value, 0);
        if (connectionName.IsBlank)
        {
            throw new ActionException(RuntimeErrors.FTPConnectionNameBlank);
        }

        FtpObject connection = runtime.RuntimeEnvironment.Globals[(string)connectionName] as FtpObject;
        if (connection is null)
        {
            throw new ActionException(RuntimeErrors.FTPInvalidConnection);
        }

        connection.Disconnect();

    }

    public override void InitialiseParameters(Action action)
    {
        action.Parameters[0].Value = string.Empty;
    }

    public FTPDisconnectActionInfo()
        : base(
            "FTPDisconnect",
            0,
            new ActionParameterInfo("Connection", 0, 0, ActionParameterType.None))
    {
    }
}

/// <summary>
/// Downloads a remote item into a local folder, with a wait mode and a numeric rule for local files
/// that already exist.
/// </summary>
[NewlookAction]
public class FTPDownloadActionInfo : ActionInfo
{
    public override void Execute(MacroRuntime runtime, Macro macro, Action action)
    {
        // The checks run in the order connection, path, local folder, wait and existing-file rule,
        // so the first blank field in that order is the one reported; the connection lookup comes
        // last.
        Value connectionName = runtime.CalculateText(action.Parameters[0].Value, 0);
        if (connectionName.IsBlank)
        {
            throw new ActionException(RuntimeErrors.FTPConnectionNameBlank);
        }

        Value path = runtime.CalculateText(action.Parameters[1].Value, 1);
        if (path.IsBlank)
        {
            throw new ActionException(RuntimeErrors.FTPPathBlank);
        }

        Value localFolder = runtime.CalculateText(action.Parameters[2].Value, 2);
        if (localFolder.IsBlank)
        {
            throw new ActionException(RuntimeErrors.FTPFolderBlank);
        }

        // Wait and File Already Exists go through CalculateExpression rather than CalculateText,
        // and their results are cast to int below.
        Value wait = runtime.CalculateExpression(action.Parameters[3].Value, 3);
        if (wait.IsBlank)
        {
            throw new ActionException(RuntimeErrors.FTPDownloadWaitBlank);
        }

        // Only a Wait value of 3 selects an asynchronous download. For example, 3 gives async =
        // true, while any other number, such as 1, gives false.
        bool async = (int)wait == 3;

        Value fileAlreadyExistAction = runtime.CalculateExpression(action.Parameters[4].Value, 4);
        if (fileAlreadyExistAction.IsBlank)
        {
            throw new ActionException(RuntimeErrors.FTPDownloadFileExistsBlank);
        }

        FtpObject connection = runtime.RuntimeEnvironment.Globals[(string)connectionName] as FtpObject;
        if (connection is null)
        {
            throw new ActionException(RuntimeErrors.FTPInvalidConnection);
        }

        // fileAlreadyExistAction reaches Download as a plain int, so what each number does is
        // decided inside FtpObject.
        connection.Download((string)path, (string)localFolder, async, (int)fileAlreadyExistAction);
    }

    public override void InitialiseParameters(Action action)
    {
        action.Parameters[0].Value = string.Empty;
        action.Parameters[1].Value = string.Empty;
        action.Parameters[2].Value = string.Empty;
        // The Wait and File Already Exists defaults are the expressions FTPDownloadWait and
        // FTPDownloadAbort, which Execute evaluates like any other value.
        action.Parameters[3].Value = "FTPDownloadWait";
        action.Parameters[4].Value = "FTPDownloadAbort";
    }

    /// <summary>
    /// After the base parser fills the parameters, a stored File Already Exists value of
    /// FTPDownloadOverride is replaced by FTPDownloadOverwrite, so both spellings load as the same
    /// setting. Any other value is kept as loaded.
    /// </summary>
    public override void LoadParameters(Action action, string args)
    {
        base.LoadParameters(action, args);

        if (action.Parameters[4].Value == "FTPDownloadOverride")
            action.Parameters[4].Value = "FTPDownloadOverwrite";
    }

    public FTPDownloadActionInfo()
        : base(
            "FTPDownload",
            0,
            new ActionParameterInfo("Connection", 0, 0, ActionParameterType.None),
            new ActionParameterInfo("Name", 0, 0, ActionParameterType.None),
            new ActionParameterInfo("Folder", 0, 0, ActionParameterType.None),
            new ActionParameterInfo("Wait", 0, 0, ActionParameterType.Expression, "@FTP Download Wait"),
            new ActionParameterInfo("File Already Exists", 0, 0, ActionParameterType.Expression, "@FTP Download File Exists"))
    {
    }
}

/// <summary>
/// Creates a folder named by Name inside the remote Folder given as its parent.
/// </summary>
[NewlookAction]
public class FTPNewFolderActionInfo : ActionInfo
{
    public override void Execute(MacroRuntime runtime, Macro macro, Action action)
    {
        Value connectionName = runtime.CalculateText(action.Parameters[0].Value, 0);
        if (connectionName.IsBlank)
        {
            throw new ActionException(RuntimeErrors.FTPConnectionNameBlank);
        }

        Value newFolder = runtime.CalculateText(action.Parameters[1].Value, 1);
        if (newFolder.IsBlank)
        {
            throw new ActionException(RuntimeErrors.FTPPathBlank);
        }

        // The parent folder is mandatory: a blank value raises FTPFolderBlank rather than falling
        // back to any current folder.
        Value parentFolder = runtime.CalculateText(action.Parameters[2].Value, 2);
        if (parentFolder.IsBlank)
        {
            throw new ActionException(RuntimeErrors.FTPFolderBlank);
        }

        FtpObject connection = runtime.RuntimeEnvironment.Globals[(string)connectionName] as FtpObject;
        if (connection is null)
        {
            throw new ActionException(RuntimeErrors.FTPInvalidConnection);
        }

        // The argument order is new folder then parent, matching the parameter order of Name then
        // Folder.
        connection.NewFolder((string)newFolder, (string)parentFolder);
    }

    public override void InitialiseParameters(Action action)
    {
        action.Parameters[0].Value = string.Empty;
        action.Parameters[1].Value = string.Empty;
        action.Parameters[2].Value = string.Empty;
    }

    public FTPNewFolderActionInfo()
        : base(
            "FTPNewFolder",
            0,
            new ActionParameterInfo("Connection", 0, 0, ActionParameterType.None),
            new ActionParameterInfo("Name", 0, 0, ActionParameterType.None),
            new ActionParameterInfo("Folder", 0, 0, ActionParameterType.None))
    {
    }
}

/// <summary>
/// Keeps the FTPNewLibrary name and its four-parameter layout, but Execute always throws
/// ActionNotSupportedException; the obsolete attribute points users to FTPQuote.
/// </summary>
[NewlookAction]
[NewlookObsolete("Use the FTPQuote action to send host commands.", true)]
public class FTPNewLibraryActionInfo : ActionInfo
{
    public override void Execute(MacroRuntime runtime, Macro macro, Action action)
    {
        throw new ActionNotSupportedException(action);
    }

    public override void InitialiseParameters(Action action)
    {
        action.Parameters[0].Value = string.Empty;
        action.Parameters[1].Value = string.Empty;
        // Defaults are still filled in for all four slots even though Execute never reads them.
        action.Parameters[2].Value = "FTPLibTypeTest";
        action.Parameters[3].Value = "FTPLibDescBlank";
    }

    public FTPNewLibraryActionInfo()
        : base(
            "FTPNewLibrary",
            0,
            new ActionParameterInfo("Connection", 0, 0, ActionParameterType.None),
            new ActionParameterInfo("Name", 0, 0, ActionParameterType.None),
            new ActionParameterInfo("Type", 0, 0, ActionParameterType.Expression, "@FTP New Library Type"),
            new ActionParameterInfo("Description", 0, 0, ActionParameterType.Expression, "@FTP New Library Desc"))
    {
    }
}

/// <summary>
/// Follows the same pattern as FTPNewLibrary: three parameters are defined and initialised to
/// empty, and execution always throws ActionNotSupportedException.
/// </summary>
[NewlookAction]
[NewlookObsolete("Use the FTPQuote action to send host commands.", true)]
public class FTPNewMemberActionInfo : ActionInfo
{
    public override void Execute(MacroRuntime runtime, Macro macro, Action action)
    {
        throw new ActionNotSupportedException(action);
    }

    public override void InitialiseParameters(Action action)
    {
        action.Parameters[0].Value = string.Empty;
        action.Parameters[1].Value = string.Empty;
        action.Parameters[2].Value = string.Empty;
    }

    public FTPNewMemberActionInfo()
        : base(
            "FTPNewMember",
            0,
            new ActionParameterInfo("Connection", 0, 0, ActionParameterType.None),
            new ActionParameterInfo("Name", 0, 0, ActionParameterType.None),
            new ActionParameterInfo("File", 0, 0, ActionParameterType.None))
    {
    }
}

/// <summary>
/// Defines nine parameters with their defaults, none of which Execute reads, since it always throws
/// ActionNotSupportedException.
/// </summary>
[NewlookAction]
[NewlookObsolete("Use the FTPQuote action to send host commands.", true)]
public class FTPNewPhysicalFileActionInfo : ActionInfo
{
    public override void Execute(MacroRuntime runtime, Macro macro, Action action)
    {
        throw new ActionNotSupportedException(action);
    }

    public override void InitialiseParameters(Action action)
    {
        action.Parameters[0].Value = string.Empty;
        action.Parameters[1].Value = string.Empty;
        action.Parameters[2].Value = "FTPFileTypeData";
        action.Parameters[3].Value = string.Empty;
        action.Parameters[4].Value = string.Empty;
        action.Parameters[5].Value = "FTPFileSrcMbrFile";
        action.Parameters[6].Value = string.Empty;
        action.Parameters[7].Value = "FTPFileMbrFile";
        action.Parameters[8].Value = "FTPFileDescBlank";
    }

    public FTPNewPhysicalFileActionInfo()
        : base(
            "FTPNewPhysicalFile",
            0,
            new ActionParameterInfo("Connection", 0, 0, ActionParameterType.None),
            new ActionParameterInfo("Name", 0, 0, ActionParameterType.None),
            new ActionParameterInfo("File Type", 0, 0, ActionParameterType.Expression, "@FTP New Physical File Type"),
            new ActionParameterInfo("Source Library", 0, 0, ActionParameterType.Expression, "@FTP New Physical File Source Library"),
            new ActionParameterInfo("Source File", 0, 0, ActionParameterType.Expression),
            new ActionParameterInfo("Source Member", 0, 0, ActionParameterType.Expression, "@FTP New Physical File Source Member"),
            new ActionParameterInfo("Record Length", 0, 0, ActionParameterType.Text),
            new ActionParameterInfo("Member", 0, 0, ActionParameterType.Expression, "@FTP New Physical File Member"),
            new ActionParameterInfo("Description", 0, 0, ActionParameterType.Expression, "@FTP New Physical File Desc"))
    {
    }
}

/// <summary>
/// Sends a raw host command over an existing connection; the obsolete FTP actions above name this
/// action as their replacement.
/// </summary>
[NewlookAction]
public class FTPQuoteActionInfo : ActionInfo
{
    public override void Execute(MacroRuntime runtime, Macro macro, Action action)
    {
        Value connectionName = runtime.CalculateText(action.Parameters[0].Value, 0);
        if (connectionName.IsBlank)
        {
            throw new ActionException(RuntimeErrors.FTPConnectionNameBlank);
        }

        Value hostCommand = runtime.CalculateText(action.Parameters[1].Value, 1);
        if (hostCommand.IsBlank)
        {
            throw new ActionException(RuntimeErrors.FTPHostCommandBlank);
        }

        FtpObject filetransfer = runtime.RuntimeEnvironment.Globals[(string)connectionName] as FtpObject;
        if (filetransfer is null)
        {
            throw new ActionException(RuntimeErrors.FTPInvalidConnection);
        }

        // The command text goes to Quote exactly as CalculateText produced it. This action adds no
        // checking beyond the non-blank test.
        filetransfer.Quote((string)hostCommand);
    }

    public override void InitialiseParameters(Action action)
    {
        action.Parameters[0].Value = string.Empty;
        action.Parameters[1].Value = string.Empty;
    }

    public FTPQuoteActionInfo()
        : base(
            "FTPQuote",
            0,
            new ActionParameterInfo("Connection", 0, 0, ActionParameterType.None),
            new ActionParameterInfo("Command", 0, 0, ActionParameterType.None))
    {
    }
}

/// <summary>
/// Renames a remote item from Path to Rename To over an existing connection.
/// </summary>
[NewlookAction]
public class FTPRenameActionInfo : ActionInfo
{
    public override void Execute(MacroRuntime runtime, Macro macro, Action action)
    {
        Value connectionName = runtime.CalculateText(action.Parameters[0].Value, 0);
        if (connectionName.IsBlank)
        {
            throw new ActionException(RuntimeErrors.FTPConnectionNameBlank);
        }

        // A blank old path raises FTPNoPathBlank and a blank new name raises FTPPathBlank, so the
        // two fields report different errors.
        Value oldPath = runtime.CalculateText(action.Parameters[1].Value, 1);
        if (oldPath.IsBlank)
        {
            throw new ActionException(RuntimeErrors.FTPNoPathBlank);
        }

        Value newName = runtime.CalculateText(action.Parameters[2].Value, 2);
        if (newName.IsBlank)
        {
            throw new ActionException(RuntimeErrors.FTPPathBlank);
        }

        // A missing or non-FTP connection raises FTPMissingConnection here, whereas the other
        // lookups in this file raise FTPInvalidConnection.
        FtpObject connection = runtime.RuntimeEnvironment.Globals[(string)connectionName] as FtpObject;
        if (connection is null)
        {
            throw new ActionException(RuntimeErrors.FTPMissingConnection);
        }

        connection.Rename((string)oldPath, (string)newName);
    }

    public override void InitialiseParameters(Action action)
    {
        action.Parameters[0].Value = string.Empty;
        action.Parameters[1].Value = string.Empty;
        action.Parameters[2].Value = string.Empty;
    }

    public FTPRenameActionInfo()
        : base(
            "FTPRename",
            0,
            new ActionParameterInfo("Connection", 0, 0, ActionParameterType.None),
            new ActionParameterInfo("Path", 0, 0, ActionParameterType.None),
            new ActionParameterInfo("Rename To", 0, 0, ActionParameterType.None))
    {
    }
}
