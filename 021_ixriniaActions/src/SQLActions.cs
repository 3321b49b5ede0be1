using System;
using ixrinia.ApplicationContext;
using ixrinia.License;
using ixrinia.Objects;
using ixrinia.Resources;
using ixrinia.Runtime;
using ixrinia.Utilities;
using Action = ixrinia.Runtime.Action;

namespace ixrinia.Actions
{
    /// <summary>
    /// Database helper class
    /// </summary>
    public class DBHelper
    {
        /// <summary>
        /// Resolves a DB connection object based on the connection argument in the command
        /// that has invoked the action
        /// </summary>
        /// <param name="runtime">MacroRuntime within which the action is being executed</param>
        /// <param name="macro">the macro containing the action</param>
        /// <param name="action">ActionObject for the action being executed</param>
        /// <param name="iArg">Index of the argument to the action that will refer to the database object</param>
        /// <returns></returns>
        public static DbConnectionObject ResolveDbObjectFromCommand(
            MacroRuntime runtime, Macro macro, Action action, int iArg = 0)
        {
            // Extract database object reference from action arguments.
            string sDbObjName = action.Parameters[iArg].Value;
            // The parameter is used literally as a global name and is not evaluated as an
            // expression. Parameter iArg must exist on the action, or indexing throws.
            object objDatabase = runtime.RuntimeEnvironment.Globals[sDbObjName];
            // A missing global and a global of the wrong type both fail here, because "is" is
            // false for null. This method therefore never returns null.
            if (!(objDatabase is DbConnectionObject))
            {
                // The raw name is included in the error so the macro author can see which
                // reference failed.
                throw new ActionException(RuntimeErrors.NotDbObject, sDbObjName);
            }
            // The object returned is the one held in the globals, so later calls act on the shared
            // connection.
            return (DbConnectionObject)objDatabase;
        }

        /// <summary>
        /// Resolves a recordset object based on the recordset argument in the command
        /// that has invoked the action
        /// </summary>
        /// <param name="runtime">MacroRuntime within which the action is being executed</param>
        /// <param name="macro">the macro containing the action</param>
        /// <param name="action">ActionObject for the action being executed</param>
        /// <returns></returns>
        public static DbRecordSetObject ResolveRecordSetObjectFromCommand(
            MacroRuntime runtime, Macro macro, Action action)
        {
            // Extract db recordset reference from action arguments.
            string sDbRSName = action.Parameters[0].Value;
            // Always reads parameter 0 and uses it literally as a global name, so every recordset
            // command must keep the recordset name first.
            object objDbRecordSet = runtime.RuntimeEnvironment.Globals[sDbRSName];
            // A null or non-recordset global is rejected here, so callers never receive null.
            if (!(objDbRecordSet is DbRecordSetObject))
            {
                // Reports the unevaluated name that failed to resolve.
                throw new ActionException(RuntimeErrors.NotDbRsObject, sDbRSName);
            }
            // Returns the recordset held in the globals, so state changes are visible to later
            // commands.
            return (DbRecordSetObject)objDbRecordSet;
        }
    }

    /// <summary>
    /// Implements the DBConnect command
    /// </summary>
    [NewlookAction]
    public class DBConnectActionInfo : ActionInfo
    {
        /// <summary>
        /// Constructs a DBConnectActionInfo
        /// </summary>
        public DBConnectActionInfo()
            : base(
                "DBConnect",
                (uint)ActionGroup.Database,
                new ActionParameterInfo("Connection", ActionParameterType.Text,
                    ActionParameterFlags.Parameter1),
                new ActionParameterInfo("Server", ActionParameterType.Numeric,
                    ActionParameterFlags.Parameter4, "@Database Servers"),
                new ActionParameterInfo("Connection String", ActionParameterType.Text,
                    ActionParameterFlags.Parameter5 | ActionParameterFlags.Constant))
        {
        }

        /// <summary>
        /// Initialises the parameters of the action
        /// </summary>
        /// <param name="action">Action to initialise</param>
        public override void InitialiseParameters(Action action)
        {
            // New actions start with no name, no connection string and DBServerDDM as the symbolic
            // server, which is evaluated later.
            action.Parameters[0].Value = string.Empty;
            // The server is stored as a symbolic name and turned into a number by
            // CalculateExpression at run time.
            action.Parameters[1].Value = "DBServerDDM";
            // An empty connection string fails at run time with DbConnectionStringMissing.
            action.Parameters[2].Value = string.Empty;
        }

        /// <summary>
        /// Executes the action.
        /// </summary>
        /// <param name="runtime">MacroRuntime within which the action is being executed</param>
        /// <param name="macro">the macro containing the action</param>
        /// <param name="action">ActionObject for the action being executed</param>
        public override void Execute(MacroRuntime runtime, Macro macro, Action action)
        {
            // The licence is checked before any argument is evaluated, so an unlicensed run never
            // evaluates macro expressions.
            ThrowWhenLicenseExpiredOrFeatureNotSupported(license => license.IsDatabaseSupportAllowed);
            // Parse arguments.
            Value LueServer = runtime.CalculateExpression(action.Parameters[1].Value, 1);
            // The server is validated before the connection string, so when both are missing only
            // DbServerMissing is reported.
            if (LueServer.IsBlank)
            {
                // Server not specified.
                throw new ActionException(RuntimeErrors.DbServerMissing);
            }
            // The connection string is evaluated as text, so variables inside it are substituted.
            Value connectionString = runtime.CalculateText(action.Parameters[2].Value, 2);
            // A connection string that evaluates to blank is rejected before any connect is
            // attempted.
            if (connectionString.IsBlank)
            {
                // Connection string not specified.
                throw new ActionException(RuntimeErrors.DbConnectionStringMissing);
            }

            runtime.RuntimeEnvironment.Globals.AppObject().DbConnect(
                action.Parameters[0].Value, (int)LueServer, connectionString);
        }
    }

    /// <summary>
    /// Implements the DBDisconnect command
    /// </summary>
    [NewlookAction]
    public class DBDisconnectActionInfo : ActionInfo
    {
        /// <summary>
        /// Constructs a DbDisconnectActionInfo
        /// </summary>
        public DBDisconnectActionInfo()
            : base(
                "DBDisconnect",
                (uint)ActionGroup.Database,
                new ActionParameterInfo("Connection", ActionParameterType.Text,
                    ActionParameterFlags.Parameter1))
        {
        }

        /// <summary>
        /// Initialises the parameters of the action to an empty string.
        /// </summary>
        /// <param name="action">Action to initialise</param>
        public override void InitialiseParameters(Action action)
        {
            // A new DBDisconnect names no connection. Run as is, it fails to resolve with
            // NotDbObject.
            action.Parameters[0].Value = string.Empty;
        }

        /// <summary>
        /// Executes the action.
        /// </summary>
        /// <param name="runtime">MacroRuntime within which the action is being executed</param>
        /// <param name="macro">the macro containing the action</param>
        /// <param name="action">ActionObject for the action being executed</param>
        public override void Execute(MacroRuntime runtime, Macro macro, Action action)
        {
            // The licence check comes before the name is resolved.
            ThrowWhenLicenseExpiredOrFeatureNotSupported(license => license.IsDatabaseSupportAllowed);

            // Parameter 0 holds the connection name.
            DbConnectionObject databaseObject = DBHelper.ResolveDbObjectFromCommand(runtime, macro, action, 0);
            // The resolver throws rather than returning null, so this return is not reached
            // through it.
            if (databaseObject == null)
            {
                return;
            }
            // Execute action.
            databaseObject.Disconnect();
        }
    }

    /// <summary>
    /// Implements the DBOpen command
    /// </summary>
    [NewlookAction]
    public class DBOpenActionInfo : ActionInfo
    {
        /// <summary>
        /// Constructs an DBOpenActionInfo
        /// </summary>
        public DBOpenActionInfo()
            : base(
                "DBOpen",
                (uint)ActionGroup.Database,
                new ActionParameterInfo("Recordset", ActionParameterType.Text,
                    ActionParameterFlags.Parameter1),
                new ActionParameterInfo("Connection", ActionParameterType.Text,
                    ActionParameterFlags.Parameter2),
                new ActionParameterInfo("Source", ActionParameterType.Text,
                    ActionParameterFlags.Parameter3),
                new ActionParameterInfo("Cursor Location", ActionParameterType.Numeric,
                    ActionParameterFlags.Parameter4, "@Database Cursor Locations"),
                new ActionParameterInfo("Cursor Type", ActionParameterType.Numeric,
                    ActionParameterFlags.Parameter4, "@Database Cursor Types"),
                new ActionParameterInfo("Lock Type", ActionParameterType.Numeric,
                    ActionParameterFlags.Parameter4, "@Database Lock Types"),
                new ActionParameterInfo("Command Type", ActionParameterType.Numeric,
                    ActionParameterFlags.Parameter4, "@Database Command Types"))
        {
        }

        /// <summary>
        /// Initialises the parameters of the action to an empty string.
        /// </summary>
        /// <param name="action">Action to initialise</param>
        public override void InitialiseParameters(Action action)
        {
            // The recordset, connection and source start empty. The four enum parameters start as
            // symbolic names that are evaluated at run time.
            action.Parameters[0].Value = string.Empty;
            action.Parameters[1].Value = string.Empty;
            action.Parameters[2].Value = string.Empty;
            action.Parameters[3].Value = "DBUseServer";
            action.Parameters[4].Value = "DBOpenForwardOnly";
            action.Parameters[5].Value = "DBLockReadOnly";
            action.Parameters[6].Value = "DBCmdUnknown";
        }

        /// <summary>
        /// Executes the action.
        /// </summary>
        /// <param name="runtime">MacroRuntime within which the action is being executed</param>
        /// <param name="macro">the macro containing the action</param>
        /// <param name="action">ActionObject for the action being executed</param>
        public override void Execute(MacroRuntime runtime, Macro macro, Action action)
        {
            // The licence check runs before any argument is evaluated.
            ThrowWhenLicenseExpiredOrFeatureNotSupported(license => license.IsDatabaseSupportAllowed);
            // Parse arguments.
            Value source = runtime.CalculateText(action.Parameters[2].Value, 2);
            // Arguments are checked in parameter order: source first, then each enum. Only the
            // first missing one is reported.
            if (source.IsBlank)
            {
                throw new ActionException(RuntimeErrors.DbSourceMissing);
            }
            // Each enum is evaluated as an expression, so a symbolic default such as DBUseServer
            // becomes its numeric value.
            Value cursorLocationEnum = runtime.CalculateExpression(action.Parameters[3].Value, 3);
            if (cursorLocationEnum.IsBlank)
            {
                throw new ActionException(RuntimeErrors.DbCursorLocationEnumMissing);
            }
            Value cursorTypeEnum = runtime.CalculateExpression(action.Parameters[4].Value, 4);
            if (cursorTypeEnum.IsBlank)
            {
                throw new ActionException(RuntimeErrors.DbCursorTypeEnumMissing);
            }
            Value lockTypeEnum = runtime.CalculateExpression(action.Parameters[5].Value, 5);
            if (lockTypeEnum.IsBlank)
            {
                throw new ActionException(RuntimeErrors.DbLockTypeEnumMissing);
            }
            Value cmdTypeEnum = runtime.CalculateExpression(action.Parameters[6].Value, 6);
            if (cmdTypeEnum.IsBlank)
            {
                throw new ActionException(RuntimeErrors.DbCmdEnumMissing);
            }

            // The connection is resolved only after every argument has passed. A bad connection
            // name is therefore reported only when all other arguments are present.
            var dbObj = DBHelper.ResolveDbObjectFromCommand(runtime, macro, action, 1);
            // The recordset name is passed unevaluated and becomes the name of the new recordset
            // object.
            dbObj?.Open(action.Parameters[0].Value, source, (int)cursorLocationEnum, (int)cursorTypeEnum, (int)lockTypeEnum, (int)cmdTypeEnum);
        }
    }

    /// <summary>
    /// Implements the DBClose command
    /// </summary>
    [NewlookAction]
    public class DBCloseActionInfo : ActionInfo
    {
        /// <summary>
        /// Constructs an DBCloseActionInfo
        /// </summary>
        public DBCloseActionInfo()
            : base(
                "DBClose",
                (uint)ActionGroup.Database,
                new ActionParameterInfo("Recordset", ActionParameterType.Text,
                    ActionParameterFlags.Parameter1))
        {
        }

        /// <summary>
        /// Initialises the parameters of the action to an empty string.
        /// </summary>
        /// <param name="action">Action to initialise</param>
        public override void InitialiseParameters(Action action)
        {
            // An empty recordset name fails to resolve with NotDbRsObject.
            action.Parameters[0].Value = string.Empty;
        }

        /// <summary>
        /// Executes the action.
        /// </summary>
        /// <param name="runtime">MacroRuntime within which the action is being executed</param>
        /// <param name="macro">the macro containing the action</param>
        /// <param name="action">ActionObject for the action being executed</param>
        public override void Execute(MacroRuntime runtime, Macro macro, Action action)
        {
            // The licence check runs before the recordset is resolved.
            ThrowWhenLicenseExpiredOrFeatureNotSupported(license => license.IsDatabaseSupportAllowed);

            // The resolver throws on a bad name, so the null-conditional call never skips the
            // Close.
            DbRecordSetObject databaseObject = DBHelper.ResolveRecordSetObjectFromCommand(runtime, macro, action);
            // Execute action.
            databaseObject?.Close();
        }
    }

    /// <summary>
    /// Implements the DBMove command
    /// </summary>
    [NewlookAction]
    public class DBMoveActionInfo : ActionInfo
    {
        /// <summary>
        /// Constructs a DBMoveActionInfo
        /// </summary>
        public DBMoveActionInfo()
            : base(
                "DBMove",
                (uint)ActionGroup.Database,
                new ActionParameterInfo("Recordset", ActionParameterType.Text,
                    ActionParameterFlags.Parameter1),
                new ActionParameterInfo("Move Option", ActionParameterType.Numeric,
                    ActionParameterFlags.Parameter4, "@DBMove Options"))
        {
        }

        /// <summary>
        /// Initialises the parameters of the action to an empty string.
        /// </summary>
        /// <param name="action">Action to initialise</param>
        public override void InitialiseParameters(Action action)
        {
            // The move option defaults to the symbolic DBMoveFirst, which is evaluated at run
            // time.
            action.Parameters[0].Value = string.Empty;
            action.Parameters[1].Value = "DBMoveFirst";
        }

        /// <summary>
        /// Executes the action.
        /// </summary>
        /// <param name="runtime">MacroRuntime within which the action is being executed</param>
        /// <param name="macro">the macro containing the action</param>
        /// <param name="action">ActionObject for the action being executed</param>
        public override void Execute(MacroRuntime runtime, Macro macro, Action action)
        {
            // The licence check comes first.
            ThrowWhenLicenseExpiredOrFeatureNotSupported(license => license.IsDatabaseSupportAllowed);

            // The recordset is resolved before the move option, so a bad recordset name is
            // reported ahead of a missing option.
            DbRecordSetObject databaseObject = DBHelper.ResolveRecordSetObjectFromCommand(runtime, macro, action);
            // The resolver throws rather than returning null, so this return is not reached
            // through it.
            if (databaseObject == null)
            {
                return;
            }
            // Parse arguments.
            Value moveOption = runtime.CalculateExpression(action.Parameters[1].Value, 1);
            // A blank move option raises DbMoveTypeMissing instead of defaulting.
            if (moveOption.IsBlank)
            {
                throw new ActionException(RuntimeErrors.DbMoveTypeMissing);
            }
            // Execute action.
            databaseObject.Move((int)moveOption);
        }
    }

    /// <summary>
    /// Implements the DBSeekActionInfo command.
    /// </summary>
    [NewlookAction]
    public class DBSeekActionInfo : ActionInfo
    {
        /// <summary>
        /// Constructs an DBSeekActionInfo
        /// </summary>
        public DBSeekActionInfo()
            : base(
                "DBSeek",
                (uint)ActionGroup.Database,
                new ActionParameterInfo("Recordset", ActionParameterType.Text,
                    ActionParameterFlags.Parameter1),
                new ActionParameterInfo("Key Value", ActionParameterType.Text,
                    ActionParameterFlags.Parameter5),
                new ActionParameterInfo("Seek Option", ActionParameterType.Numeric,
                    ActionParameterFlags.Parameter4, "@DBSeek Options"))
        {
        }

        /// <summary>
        /// Initialises the parameters of the action to an empty string.
        /// </summary>
        /// <param name="action">Action to initialise</param>
        public override void InitialiseParameters(Action action)
        {
            // The key list starts empty and the seek option defaults to the symbolic
            // DBSeekFirstEqual.
            action.Parameters[0].Value = string.Empty;
            action.Parameters[1].Value = string.Empty;
            action.Parameters[2].Value = "DBSeekFirstEqual";
        }

        /// <summary>
        /// Executes the action.
        /// </summary>
        /// <param name="runtime">MacroRuntime within which the action is being executed</param>
        /// <param name="macro">the macro containing the action</param>
        /// <param name="action">ActionObject for the action being executed</param>
        public override void Execute(MacroRuntime runtime, Macro macro, Action action)
        {
            // The licence check comes first.
            ThrowWhenLicenseExpiredOrFeatureNotSupported(license => license.IsDatabaseSupportAllowed);

            // The recordset is resolved before any key is evaluated.
            DbRecordSetObject databaseObject = DBHelper.ResolveRecordSetObjectFromCommand(runtime, macro, action);
            // The resolver throws rather than returning null, so this return is not reached
            // through it.
            if (databaseObject == null)
            {
                return;
            }
            // Parse arguments.
            Value keyValue = Value.From(action.Parameters[1].Value);
            // The key parameter is taken literally at this point. Each part of it is evaluated
            // only in the loop below.
            if (keyValue.IsBlank)
            {
                throw new ActionException(RuntimeErrors.DbDbKeyValueMissing);
            }
            // The seek option is evaluated before the keys. A missing option is therefore reported
            // even when the key expressions are valid.
            Value seekOption = runtime.CalculateExpression(action.Parameters[2].Value, 2);
            if (seekOption.IsBlank)
            {
                throw new ActionException(RuntimeErrors.DbSeekTypeMissing);
            }

            // The key text is a ';'-separated list of expressions. Each one is evaluated on its
            // own and the results are joined with ';'. For example, "A;B+1" with A=5 and B=2
            // becomes "5;3".
            string sValues = keyValue;
            // Stays null until the first value is appended.
            string sValueList = null;
            {
                // Works on a char-array copy, so writing into it leaves the parameter string
                // unchanged.
                for (var iter = new StringIterator(sValues.ToCharArray(), 0); iter; )
                {
                    // iter2 is false when there is no further ';'. The current piece is then the
                    // last one and the loop ends.
                    StringIterator iter2 = iter.Find(';');
                    if (iter2)
                    {
                        // The separator is overwritten with '\0' and iter2 steps past it to the
                        // start of the next piece.
                        iter2.Value = '\0';
                        ++iter2;
                    }
                    // Every piece is reported as parameter 1 if evaluation fails.
                    Value value = runtime.CalculateExpression(iter.ToString(), 1);
                    // A ';' is added only once the list is non-empty, so the result does not start
                    // with a separator.
                    if (!string.IsNullOrEmpty(sValueList))
                    {
                        sValueList += ";";
                    }
                    sValueList += value;

                    // Moves on to the next piece, or to a false iterator that ends the loop.
                    iter = iter2;
                }
            }

            // The seek option is truncated to int. The joined key string is passed on as one
            // value.
            databaseObject.Seek(sValueList, (int)seekOption);
        }
    }

    /// <summary>
    /// Implements the DBFind command.
    /// </summary>
    [NewlookAction]
    public class DBFindActionInfo : ActionInfo
    {
        /// <summary>
        /// Constructs an DBFindActionInfo
        /// </summary>
        public DBFindActionInfo()
            : base(
                "DBFind",
                (uint)ActionGroup.Database,
                new ActionParameterInfo("Recordset", ActionParameterType.Text,
                    ActionParameterFlags.Parameter1),
                new ActionParameterInfo("Search Criteria", ActionParameterType.Text,
                    ActionParameterFlags.Parameter5),
                new ActionParameterInfo("Find Option", ActionParameterType.Numeric,
                    ActionParameterFlags.Parameter4, "@DBFind Options"))
        {
        }

        /// <summary>
        /// Initialises the parameters of the action to an empty string.
        /// </summary>
        /// <param name="action">Action to initialise</param>
        public override void InitialiseParameters(Action action)
        {
            // The criteria start empty. The find option defaults to the symbolic DBFindForward.
            action.Parameters[0].Value = string.Empty;
            action.Parameters[1].Value = string.Empty;
            action.Parameters[2].Value = "DBFindForward";
        }

        /// <summary>
        /// Executes the action.
        /// </summary>
        /// <param name="runtime">MacroRuntime within which the action is being executed</param>
        /// <param name="macro">the macro containing the action</param>
        /// <param name="action">ActionObject for the action being executed</param>
        public override void Execute(MacroRuntime runtime, Macro macro, Action action)
        {
            // The licence check comes first.
            ThrowWhenLicenseExpiredOrFeatureNotSupported(license => license.IsDatabaseSupportAllowed);

            // The recordset is resolved before the criteria are evaluated.
            DbRecordSetObject databaseObject = DBHelper.ResolveRecordSetObjectFromCommand(runtime, macro, action);
            // The resolver throws rather than returning null, so this return is not reached
            // through it.
            if (databaseObject == null)
            {
                return;
            }
            // Parse arguments.
            Value criteria = runtime.CalculateText(action.Parameters[1].Value, 1);
            // The criteria are evaluated as text, not split into a list as DBSeek keys are, and a
            // blank result is rejected.
            if (criteria.IsBlank)
            {
                throw new ActionException(RuntimeErrors.DbDbSearchCriteriaMissing);
            }
            // The find option is evaluated after the criteria, so blank criteria are reported
            // first.
            Value findOption = runtime.CalculateExpression(action.Parameters[2].Value, 2);
            if (findOption.IsBlank)
            {
                throw new ActionException(RuntimeErrors.DbFindOptionMissing);
            }

            // Execute action.
            databaseObject.Find(criteria, (int)findOption);
        }
    }

    /// <summary>
    /// Implements the DBBeginTrans command
    /// </summary>
    [NewlookAction]
    public class DBBeginTransActionInfo : ActionInfo
    {
        /// <summary>
        /// Constructs a DBBeginTransActionInfo
        /// </summary>
        public DBBeginTransActionInfo()
            : base(
                "DBBeginTrans",
                (uint)ActionGroup.Database,
                new ActionParameterInfo("Connection", ActionParameterType.Text,
                    ActionParameterFlags.Parameter1))
        {
        }

        /// <summary>
        /// Initialises the parameters of the action to an empty string.
        /// </summary>
        /// <param name="action">Action to initialise</param>
        public override void InitialiseParameters(Action action)
        {
            // An empty connection name fails to resolve with NotDbObject.
            action.Parameters[0].Value = string.Empty;
        }

        /// <summary>
        /// Executes the action.
        /// </summary>
        /// <param name="runtime">MacroRuntime within which the action is being executed</param>
        /// <param name="macro">the macro containing the action</param>
        /// <param name="action">ActionObject for the action being executed</param>
        public override void Execute(MacroRuntime runtime, Macro macro, Action action)
        {
            // The licence check comes before the connection is resolved.
            ThrowWhenLicenseExpiredOrFeatureNotSupported(license => license.IsDatabaseSupportAllowed);

            // The resolver throws on a bad name, so the transaction call is never skipped
            // silently.
            DbConnectionObject databaseObject = DBHelper.ResolveDbObjectFromCommand(runtime, macro, action, 0);
            // Execute action through physical database object.
            databaseObject?.BeginTransaction();
        }
    }

    /// <summary>
    /// Implements the DBCommitTrans command
    /// </summary>
    [NewlookAction]
    public class DBCommitTransActionInfo : ActionInfo
    {
        /// <summary>
        /// Constructs a DBCommitTransActionInfo
        /// </summary>
        public DBCommitTransActionInfo()
            : base(
                "DBCommitTrans",
                (uint)ActionGroup.Database,
                new ActionParameterInfo("Connection", ActionParameterType.Text,
                    ActionParameterFlags.Parameter1))
        {
        }

        /// <summary>
        /// Initialises the parameters of the action to an empty string.
        /// </summary>
        /// <param name="action">Action to initialise</param>
        public override void InitialiseParameters(Action action)
        {
            // An empty connection name fails to resolve with NotDbObject.
            action.Parameters[0].Value = string.Empty;
        }

        /// <summary>
        /// Executes the action.
        /// </summary>
        /// <param name="runtime">MacroRuntime within which the action is being executed</param>
        /// <param name="macro">the macro containing the action</param>
        /// <param name="action">ActionObject for the action being executed</param>
        public override void Execute(MacroRuntime runtime, Macro macro, Action action)
        {
            // The licence check comes before the connection is resolved.
            ThrowWhenLicenseExpiredOrFeatureNotSupported(license => license.IsDatabaseSupportAllowed);

            // The commit is made on the connection object held in the globals.
            DbConnectionObject databaseObject = DBHelper.ResolveDbObjectFromCommand(runtime, macro, action, 0);
            // Execute action through physical database object.
            databaseObject?.CommitTransaction();
        }
    }

    /// <summary>
    /// Implements the DBRollbackTrans command
    /// </summary>
    [NewlookAction]
    public class DBRollbackTransActionInfo : ActionInfo
    {
        /// <summary>
        /// Constructs a DBRollbackTransActionInfo
        /// </summary>
        public DBRollbackTransActionInfo()
            : base(
                "DBRollbackTrans",
                (uint)ActionGroup.Database,
                new ActionParameterInfo("Connection", ActionParameterType.Text,
                    ActionParameterFlags.Parameter1))
        {
        }

        /// <summary>
        /// Initialises the parameters of the action to an empty string.
        /// </summary>
        /// <param name="action">Action to initialise</param>
        public override void InitialiseParameters(Action action)
        {
            // An empty connection name fails to resolve with NotDbObject.
            action.Parameters[0].Value = string.Empty;
        }

        /// <summary>
        /// Executes the action.
        /// </summary>
        /// <param name="runtime">MacroRuntime within which the action is being executed</param>
        /// <param name="macro">the macro containing the action</param>
        /// <param name="action">ActionObject for the action being executed</param>
        public override void Execute(MacroRuntime runtime, Macro macro, Action action)
        {
            // The licence check comes before the connection is resolved.
            ThrowWhenLicenseExpiredOrFeatureNotSupported(license => license.IsDatabaseSupportAllowed);

            // The rollback is made on the connection object held in the globals.
            DbConnectionObject databaseObject = DBHelper.ResolveDbObjectFromCommand(runtime, macro, action, 0);
            // Execute action through physical database object.
            databaseObject?.RollbackTransaction();
        }
    }

    /// <summary>
    /// Implements the DBAddNew command
    /// </summary>
    [NewlookAction]
    public class DBAddNewActionInfo : ActionInfo
    {
        /// <summary>
        /// Constructs a DBAddNewActionInfo
        /// </summary>
        public DBAddNewActionInfo()
            : base(
                "DBAddNew",
                (uint)ActionGroup.Database,
                new ActionParameterInfo("Recordset", ActionParameterType.Text,
                    ActionParameterFlags.Parameter1))
        {
        }

        /// <summary>
        /// Initialises the parameters of the action to an empty string.
        /// </summary>
        /// <param name="action">Action to initialise</param>
        public override void InitialiseParameters(Action action)
        {
            // An empty recordset name fails to resolve with NotDbRsObject.
            action.Parameters[0].Value = string.Empty;
        }

        /// <summary>
        /// Executes the action.
        /// </summary>
        /// <param name="runtime">MacroRuntime within which the action is being executed</param>
        /// <param name="macro">the macro containing the action</param>
        /// <param name="action">ActionObject for the action being executed</param>
        public override void Execute(MacroRuntime runtime, Macro macro, Action action)
        {
            // The licence check comes before the recordset is resolved.
            ThrowWhenLicenseExpiredOrFeatureNotSupported(license => license.IsDatabaseSupportAllowed);

            // The resolver throws on a bad name, so AddNew is never skipped silently.
            DbRecordSetObject databaseObject = DBHelper.ResolveRecordSetObjectFromCommand(runtime, macro, action);
            // Execute action.
            databaseObject?.AddNew();
        }
    }

    /// <summary>
    /// Implements the DBDelete command
    /// </summary>
    [NewlookAction]
    public class DBDeletetActionInfo : ActionInfo
    {
        /// <summary>
        /// Constructs a DBDeletetActionInfo
        /// </summary>
        public DBDeletetActionInfo()
            : base(
                "DBDelete",
                (uint)ActionGroup.Database,
                new ActionParameterInfo("Recordset", ActionParameterType.Text,
                    ActionParameterFlags.Parameter1))
        {
        }

        /// <summary>
        /// Initialises the parameters of the action to an empty string.
        /// </summary>
        /// <param name="action">Action to initialise</param>
        public override void InitialiseParameters(Action action)
        {
            // An empty recordset name fails to resolve with NotDbRsObject.
            action.Parameters[0].Value = string.Empty;
        }

        /// <summary>
        /// Executes the action.
        /// </summary>
        /// <param name="runtime">MacroRuntime within which the action is being executed</param>
        /// <param name="macro">the macro containing the action</param>
        /// <param name="action">ActionObject for the action being executed</param>
        public override void Execute(MacroRuntime runtime, Macro macro, Action action)
        {
            // The licence check comes before the recordset is resolved.
            ThrowWhenLicenseExpiredOrFeatureNotSupported(license => license.IsDatabaseSupportAllowed);

            // The resolver throws on a bad name, so Delete is never skipped silently.
            DbRecordSetObject databaseObject = DBHelper.ResolveRecordSetObjectFromCommand(runtime, macro, action);
            // Execute action.
            databaseObject?.Delete();
        }
    }
}
