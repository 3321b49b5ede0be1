using System;
using System.IO;
using Autofac;
using ixrinia.ApplicationContext;
using ixrinia.Communications;
using ixrinia.License;
using ixrinia.NativeActions;
using ixrinia.Objects;
using ixrinia.Resources;
using ixrinia.Runtime;
using ixrinia.Utilities;
using Action = ixrinia.Runtime.Action;

namespace ixrinia.Actions;

/// <summary>
/// Autofac module that registers every action class in this assembly so the runtime can resolve
/// them all as ActionInfo.
/// </summary>
public class ActionsModule : Module
{
    /// <summary>
    /// Only public types that carry NewlookActionAttribute directly are registered. IsDefined is
    /// called with inherit false, so a subclass of an attributed action is not picked up unless it
    /// has the attribute itself.
    /// </summary>
    protected override void Load(ContainerBuilder builder)
    {
        base.Load(builder);
        // Register action infos.
        builder.RegisterAssemblyTypes(typeof(ActionsModule).Assembly)
            .PublicOnly()
            .As<ActionInfo>()
            .Where(
                type => type.IsDefined(typeof(NewlookActionAttribute), false)
            );
    }
}

/// <summary>
/// Implements the AppActivate command.
/// </summary>
[NewlookAction]
public class AppActivate : ActionInfo
{
    /// <summary>
    /// Constructs an AppActivateActionInfo
    /// </summary>
    public AppActivate()
        : base(
            "AppActivate",
            (uint)(ActionGroup.Generic),
            // Define the parameters of the action
            new ActionParameterInfo("Application", ActionParameterType.Text, ActionParameterFlags.Parameter1),
            new ActionParameterInfo("Wait", ActionParameterType.Numeric, ActionParameterFlags.Parameter4)
            )
    {
    }

    /// <summary>
    /// Executes the action.
    /// </summary>
    /// <param name="runtime"></param>
    /// <param name="macro"></param>
    /// <param name="action"></param>
    public override void Execute(MacroRuntime runtime, Macro macro, Action action)
    {
        // The application is brought to the front through the global system object, not the
        // application object used by the other commands.
        var AppObject = runtime.RuntimeEnvironment.Globals.SystemObject();
        // The application name is evaluated as text, with parameter index 0 used for error
        // reporting.
        Value app = runtime.CalculateText(action.Parameters[0].Value, 0);
        // Wait is evaluated as an expression and then truncated to int when it is passed on.
        Value wait = runtime.CalculateExpression(action.Parameters[1].Value, 1);
        // Any failure is reported as ActionFailed with the original message. The inner exception
        // of the failure, which may be null, is kept as the cause.
        try
        {
            AppObject.AppActivate(app, (int)wait);
        }
        catch (Exception ex)
        {
            throw new ActionException(RuntimeErrors.ActionFailed, ex.InnerException, ex.Message);
        }
    }
}

/// <summary>
/// Implements the Call command.
/// </summary>
[NewlookAction]
public class CallAction : ActionInfo
{
    /// <summary>
    /// Constructs an CallActionInfo
    /// </summary>
    public CallAction()
        : base(
            "Call",
            (uint)(ActionGroup.Logic),
            // Define the parameters of the action
            new ActionParameterInfo("Procedure", ActionParameterType.Text, ActionParameterFlags.Parameter1),
            new ActionParameterInfo("Arguments", ActionParameterType.Text, ActionParameterFlags.Parameter5),
            new ActionParameterInfo("Returns", ActionParameterType.Text, ActionParameterFlags.Parameter6)
            )
    {
    }

    /// <summary>
    /// Initialises the parameters of the action to an empty string.
    /// </summary>
    /// <param name="action"></param>
    public override void InitialiseParameters(Action action)
    {
        // All three parameters start empty, so a new Call names no procedure, passes no arguments
        // and binds no return value.
        action.Parameters[0].Value = string.Empty;
        action.Parameters[1].Value = string.Empty;
        action.Parameters[2].Value = string.Empty;
    }

    /// <summary>
    /// Executes the action.
    /// </summary>
    /// <param name="runtime"></param>
    /// <param name="macro"></param>
    /// <param name="action"></param>
    public override void Execute(MacroRuntime runtime, Macro macro, Action action)
    {
        // Temporarily set the working directory to the base path so that actions
        // invoked within the procedure use the correct base path for their file operations.
        // Use a lock because SetCurrentDirectory is process-global; concurrent Call actions
        // would otherwise race on the working directory.
        lock (s_WorkingDirectoryLock)
        {
            // The directory in effect before the call is captured under the lock, so another Call
            // cannot change it between the read and the restore.
            string savedDirectory = Directory.GetCurrentDirectory();
            try
            {
                // Only Call actions take this lock. Other code that changes the current directory
                // is not held off by it.
                Directory.SetCurrentDirectory(DataPathResolver.BasePath);
                // Monitor locks are re-entrant, so a Call nested inside the procedure on the same
                // thread does not deadlock. Each level restores its own saved directory as it
                // unwinds.
                ACall.ExecuteCall(runtime, macro, action);
            }
            finally
            {
                // Runs even when the procedure throws, so the process never stays in the base path
                // after a failed call.
                Directory.SetCurrentDirectory(savedDirectory);
            }
        }
    }

    /// <summary>
    /// Static, so a single lock covers every CallAction instance in the process.
    /// </summary>
    private static readonly object s_WorkingDirectoryLock = new();
}


/// <summary>
/// Implements the Cancel command.
/// </summary>
[NewlookAction]
public class CancelEvent : ActionInfo
{
    /// <summary>
    /// Constructs an CancelActionInfo
    /// </summary>
    public CancelEvent()
        : base(
            "CancelEvent",
            (uint)(ActionGroup.Execution),
            // Define the parameters of the action
            new ActionParameterInfo[]
            {
            }
            )
    {
    }
    /// <summary>
    /// Adds a fresh CancelEvent to the given manager, outside the assembly scan done by
    /// ActionsModule.
    /// </summary>
    public static void Register(ActionManager actionManager)
    {
        actionManager.RegisterAction(new CancelEvent());
    }

    /// <summary>
    /// Executes the action.
    /// </summary>
    /// <param name="runtime"></param>
    /// <param name="macro"></param>
    /// <param name="action"></param>
    public override void Execute(MacroRuntime runtime, Macro macro, Action action)
    {
        runtime.RuntimeEnvironment.Globals.AppObject().CancelEvent();
    }
}

/// <summary>
/// Implements the Connect command.
/// </summary>
[NewlookAction]
public class Connect : ActionInfo
{
    /// <summary>
    /// Constructs a ConnectActionInfo
    /// </summary>
    public Connect()
        : base(
            "Connect",
            (uint)(ActionGroup.CommunicationsGeneric),
            // Define the parameters of the action
            new ActionParameterInfo("Connection or URL", ActionParameterType.Text,
                ActionParameterFlags.Parameter1 | ActionParameterFlags.Constant,
                "@ListOfConnections"),
            new ActionParameterInfo("Already Connected", ActionParameterType.Numeric,
                ActionParameterFlags.Parameter4 | ActionParameterFlags.Constant,
                "@Connect")
        )
    {
    }

    /// <summary>
    /// The connection starts empty, and Already Connected starts as the symbolic name
    /// ConnTerminate, which is evaluated at run time.
    /// </summary>
    public override void InitialiseParameters(Action action)
    {
        action.Parameters[0].Value = string.Empty;
        action.Parameters[1].Value = "ConnTerminate";
    }

    /// <summary>
    /// Executes the action.
    /// </summary>
    /// <param name="runtime"></param>
    /// <param name="macro"></param>
    /// <param name="action"></param>
    public override void Execute(MacroRuntime runtime, Macro macro, Action action)
    {
        // An empty connection parameter is passed on as an empty value and is never evaluated.
        Value connectionString = new Value(string.Empty);
        if (!string.IsNullOrEmpty(action.Parameters[0].Value))
        {
            connectionString = runtime.CalculateText(action.Parameters[0].Value, 0);
        }

        // A blank Already Connected value falls back to 2 instead of raising a missing-parameter
        // error.
        Value already = (string.IsNullOrEmpty(action.Parameters[1].Value)
            ? Value.From(2)
            : runtime.CalculateExpression(action.Parameters[1].Value, 1));
        // Catch order matters here. Host errors get their error code put in front of the message,
        // for example "12 - Timeout". Runtime exceptions pass through unchanged. Anything else is
        // wrapped as ActionFailed.
        try
        {
            runtime.RuntimeEnvironment.Globals.AppObject()
            .Connect(connectionString, (int)already, string.Empty);
        }
        catch (HostException ex)
        {
            // The message is formatted as "<ErrorCode> - <Message>".
            var exceptionReason = string.Format("{0} - {1}", ex.ErrorCode, ex.Message);
            throw new ActionException(RuntimeErrors.ActionFailed, ex, exceptionReason);
        }
        catch (NewlookRuntimeException)
        {
            // Rethrown as is, so an error code already set by the runtime is not replaced by
            // ActionFailed.
            throw;
        }
        catch (Exception ex)
        {
            // The original exception is kept as the inner exception.
            throw new ActionException(RuntimeErrors.ActionFailed, ex, ex.Message);
        }
    }
}
