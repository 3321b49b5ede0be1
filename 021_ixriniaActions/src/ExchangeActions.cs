using ixrinia.Actions;
using ixrinia.ApplicationContext;
using ixrinia.Objects;
using ixrinia.Resources;
using System.IO;
using ixrinia.Runtime;
using ixrinia.Utilities;

/// <summary>
/// Implements the FTPGet command.
/// </summary>
[NewlookAction]
[NewlookNotYetImplemented(true)]
public class FTPGetActionInfo : ActionInfo
{
    /// <summary>
    /// Constructs an FTPGetActionInfo
    /// </summary>
    public FTPGetActionInfo()
        : base(
            "FTPGet",
            (uint)(ActionGroup.Generic),
            // Define the parameters of the action
            new ActionParameterInfo("URL", ActionParameterType.Text, ActionParameterFlags.Parameter1),
            new ActionParameterInfo("Target File", ActionParameterType.Text, ActionParameterFlags.Parameter1),
            new ActionParameterInfo("Wait", ActionParameterType.Text, ActionParameterFlags.Parameter2 |
                                    ActionParameterFlags.Constant, "@FTP Get Wait")
            )
    {
    }

    /// <summary>
    /// Initialises the parameters of the action
    /// </summary>
    /// <param name="action"></param>
    public override void InitialiseParameters(Action action)
    {
        // Defaults are stored with the action, but Execute always throws, so they never reach a
        // transfer.
        action.Parameters[0].Value = string.Empty;
        action.Parameters[1].Value = string.Empty;
        // The symbolic wait name is kept as text. The Wait parameter is typed Text, not Numeric.
        action.Parameters[2].Value = "FTPGetWait";
    }

    /// <summary>
    /// Executes the action.
    /// </summary>
    /// <param name="runtime"></param>
    /// <param name="macro"></param>
    /// <param name="action"></param>
    public override void Execute(MacroRuntime runtime, Macro macro, Action action)
    {
        // Always throws. The command is registered and can be placed in a macro, but running it
        // fails with ActionNotSupportedException.
        throw new ActionNotSupportedException(action);
    }
}

/// <summary>
/// Implements the FTPPut command.
/// </summary>
[NewlookAction]
[NewlookNotYetImplemented(true)]
public class FTPPutActionInfo : ActionInfo
{
    /// <summary>
    /// Constructs an FTPPutActionInfo
    /// </summary>
    public FTPPutActionInfo()
        : base(
            "FTPPut",
            (uint)(ActionGroup.Generic),
            // Define the parameters of the action
            new ActionParameterInfo("URL", ActionParameterType.Text, ActionParameterFlags.Parameter1),
            new ActionParameterInfo("Source File", ActionParameterType.Text, ActionParameterFlags.Parameter1),
            new ActionParameterInfo("Wait", ActionParameterType.Text, ActionParameterFlags.Parameter2 |
                                    ActionParameterFlags.Constant, "@FTP Put Wait")
            )
    {
    }

    /// <summary>
    /// The same defaults as FTPGet, with the FTPPut wait name.
    /// </summary>
    public override void InitialiseParameters(Action action)
    {
        action.Parameters[0].Value = string.Empty;
        action.Parameters[1].Value = string.Empty;
        action.Parameters[2].Value = "FTPPutWait";
    }

    /// <summary>
    /// Executes the action.
    /// </summary>
    /// <param name="runtime"></param>
    /// <param name="macro"></param>
    /// <param name="action"></param>
    public override void Execute(MacroRuntime runtime, Macro macro, Action action)
    {
        // Always throws ActionNotSupportedException, so nothing is uploaded.
        throw new ActionNotSupportedException(action);
    }
}

/// <summary>
/// Implements the HTTPGet command.
/// </summary>
[NewlookAction]
[NewlookNotYetImplemented(true)]
public class HTTPGetActionInfo : ActionInfo
{
    /// <summary>
    /// Constructs an HTTPGetActionInfo
    /// </summary>
    public HTTPGetActionInfo()
        : base(
            "HTTPGet",
            (uint)(ActionGroup.Generic),
            // Define the parameters of the action
            new ActionParameterInfo("URL", ActionParameterType.Text, ActionParameterFlags.Parameter1),
            new ActionParameterInfo("Target File", ActionParameterType.Text, ActionParameterFlags.Parameter1),
            new ActionParameterInfo("Wait", ActionParameterType.Text, ActionParameterFlags.Parameter2 |
                                    ActionParameterFlags.Constant, "@HTTP Get Wait")
            )
    {
    }

    /// <summary>
    /// Initialises the parameters of the action
    /// </summary>
    /// <param name="action"></param>
    public override void InitialiseParameters(Action action)
    {
        // Stored defaults only. Execute never reads them.
        action.Parameters[0].Value = string.Empty;
        action.Parameters[1].Value = string.Empty;
        action.Parameters[2].Value = "HTTPGetWait";
    }

    /// <summary>
    /// Executes the action.
    /// </summary>
    /// <param name="runtime"></param>
    /// <param name="macro"></param>
    /// <param name="action"></param>
    public override void Execute(MacroRuntime runtime, Macro macro, Action action)
    {
        // Always throws ActionNotSupportedException, so nothing is downloaded.
        throw new ActionNotSupportedException(action);
    }
}

/// <summary>
/// Implements the HTTPPut command.
/// </summary>
[NewlookAction]
[NewlookNotYetImplemented(true)]
public class HTTPPutActionInfo : ActionInfo
{
    /// <summary>
    /// Constructs an HTTPPutActionInfo
    /// </summary>
    public HTTPPutActionInfo()
        : base(
            "HTTPPut",
            (uint)(ActionGroup.Generic),
            // Define the parameters of the action
            new ActionParameterInfo("URL", ActionParameterType.Text, ActionParameterFlags.Parameter1),
            new ActionParameterInfo("Source File", ActionParameterType.Text, ActionParameterFlags.Parameter1),
            new ActionParameterInfo("Wait", ActionParameterType.Text, ActionParameterFlags.Parameter2 |
                                    ActionParameterFlags.Constant, "@HTTP Put Wait")
            )
    {
    }

    /// <summary>
    /// Initialises the parameters of the action
    /// </summary>
    /// <param name="action"></param>
    public override void InitialiseParameters(Action action)
    {
        // Stored defaults only. Execute never reads them.
        action.Parameters[0].Value = string.Empty;
        action.Parameters[1].Value = string.Empty;
        action.Parameters[2].Value = "HTTPPutWait";
    }

    /// <summary>
    /// Executes the action.
    /// </summary>
    /// <param name="runtime"></param>
    /// <param name="macro"></param>
    /// <param name="action"></param>
    public override void Execute(MacroRuntime runtime, Macro macro, Action action)
    {
        // Always throws ActionNotSupportedException, so nothing is sent.
        throw new ActionNotSupportedException(action);
    }
}
