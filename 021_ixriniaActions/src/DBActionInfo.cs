/*
 * Two macro actions that act on a database recordset named by their single Recordset parameter:
 * DBUpdate calls Update on it and DBCancelUpdate calls CancelUpdate. Each first requires the
 * licence to allow database support, then lets DBHelper resolve the recordset from the action.
 * When that yields null, the null-conditional call is skipped and the action ends without an
 * error.
 */
namespace ixrinia.Actions;

using ixrinia.Objects;
using ixrinia.Runtime;

[NewlookAction]
public class DBUpdateActionInfo : ActionInfo
{
    public override void Execute(MacroRuntime runtime, Macro macro, Action action)
    {
        // The licence check runs before the recordset is resolved, so an unlicensed macro fails
        // before any database object is touched.
        ThrowWhenLicenseExpiredOrFeatureNotSupported(license => license.IsDatabaseSupportAllowed);

        var recordset = DBHelper.ResolveRecordSetObjectFromCommand(runtime, macro, action);

        recordset?.Update();
    }

    public override void InitialiseParameters(Action action)
    {
        action.Parameters[0].Value = string.Empty;
    }

    public DBUpdateActionInfo()
        : base(
            "DBUpdate",
            0,
            new ActionParameterInfo("Recordset", 0, 0, ActionParameterType.None))
    {
    }
}

[NewlookAction]
public class DBCancelUpdateActionInfo : ActionInfo
{
    public override void Execute(MacroRuntime runtime, Macro macro, Action action)
    {
        ThrowWhenLicenseExpiredOrFeatureNotSupported(license => license.IsDatabaseSupportAllowed);

        var recordset = DBHelper.ResolveRecordSetObjectFromCommand(runtime, macro, action);

        recordset?.CancelUpdate();
    }

    public override void InitialiseParameters(Action action)
    {
        action.Parameters[0].Value = string.Empty;
    }

    public DBCancelUpdateActionInfo()
        : base(
            "DBCancelUpdate",
            0,
            new ActionParameterInfo("Recordset", 0, 0, ActionParameterType.None))
    {
    }
}
