/*
 * Implements the RPCCall action, which calls a procedure on a named RPC connection. Execute checks
 * the RPC licence, resolves the connection through RpcHelper and evaluates the procedure name. If
 * a Returns variable is named, it resolves that variable as an assignable target. CallWithRuntime
 * then splits the Arguments text on commas outside double quotes and turns each piece into an
 * LValue according to the declared parameter's usage. It checks the argument count against the
 * declaration and then calls the procedure directly. RPC failures either propagate or, when
 * Returns is set, are stored in that variable as a collection of messages.
 */
using System;
using System.Collections.Generic;
using ixrinia.ApplicationContext;
using ixrinia.Communications;
using ixrinia.License;
using ixrinia.Objects;
using ixrinia.Resources;
using ixrinia.Runtime;
using ixrinia.Utilities;


namespace ixrinia.Actions
{
  [NewlookAction]
  public class RPCCallActionInfo : ActionInfo
  {
    public RPCCallActionInfo()
      : base("RPCCall",
        0,
        new ActionParameterInfo("Connection", ParameterUsage.Input, 0, 0),
        new ActionParameterInfo("Procedure", ParameterUsage.Input, 0,
          0),
        new ActionParameterInfo("Arguments", ParameterUsage.Input, 0,
          0x0008),
        new ActionParameterInfo("Returns", ParameterUsage.Input, 0,
          0x0009))
    {
    }

    public override void InitialiseParameters(ixrinia.Runtime.Action action)
    {
      action.Parameters[0].Value = "";
      action.Parameters[1].Value = "";
      action.Parameters[2].Value = "";
      action.Parameters[3].Value = "";
    }

    public override void Execute(MacroRuntime runtime, Macro macro, ixrinia.Runtime.Action action)
    {
      ThrowWhenLicenseExpiredOrFeatureNotSupported(license => license.IsRPCSupportAllowed);
      var rpcConnection = RpcHelper.ResolveRpcObjectFromCommand(runtime, macro, action);
      if (rpcConnection == null)
      {
        throw new ActionException(RuntimeErrors.NO_RPC_CONNECT_OBJECT, action.Parameters[0].Value);
      }

      // The procedure name is evaluated as text; the second argument is the parameter's position
      // in the action.
      var procedure = runtime.CalculateText(action.Parameters[1].Value, 1);
      var arguments = action.Parameters[2].Value;
      var returnParm = action.Parameters[3].Value;

      LValue lvReturn = null;
      // Returns is optional. When it is blank, lvReturn stays null and CallWithRuntime rethrows
      // RPC errors instead of capturing them.
      if (!String.IsNullOrEmpty(returnParm))
      {
        lvReturn = runtime.CalculateLValue(returnParm);
      }

      CallWithRuntime(rpcConnection, runtime, procedure, arguments, lvReturn);

    }

    /// <summary>
    /// Every argument is parsed and checked against the procedure's declared parameter list before
    /// CallDirect runs, so a malformed list throws without making the call.
    /// </summary>
    private void CallWithRuntime(RpcObject rpcObject,  MacroRuntime runtime,  String procedure,  String args,  LValue lvReturns)
    {
      var paramArray1 = new List<LValue>();
      bool bFoundString = false;
      int j = 0;
      if (rpcObject == null)
        throw new InvalidOperationException();
      RemoteProc proc = rpcObject.FindProcedure(procedure);
      if (proc == null)
      {
        throw new ActionException(RuntimeErrors.PROCEDURE_NOT_EXISTS, procedure);
      }

      // parse the arguments
      var parms = new RPCParameterList(proc.pParmList);
      // When the procedure declares no parameters, any Arguments text is ignored entirely, and the
      // final count check passes with j = 0.
      var argsIterator = parms.Count > 0
        ? new StringIterator(args.ToCharArray(), 0)
        : StringIterator.Null; //if there are no arguments, argsIterator is set to null, to skip the following while loop.

      while ((bool)argsIterator)
      {
        // Each pass of the loop consumes one argument. With two declared parameters, a third
        // segment arrives with j = 2 and raises TOO_MANY_PARAMS.
        if (j > parms.Count - 1)
        {
          throw new ActionException(RuntimeErrors.TOO_MANY_PARAMS, procedure);
        }
        bFoundString = false;
        var index = argsIterator;
        // Scans from the start of the current argument to its end. A double quote toggles
        // bFoundString, and only an unquoted comma or the '\0' terminator ends the argument. For
        // "a,b",X the quoted comma is passed over, and the scan stops at the comma before X.
        while (true)
        {
          if ((char)index == '\"')
          {
            bFoundString = !bFoundString;
          }
          else if ((char)index == '\0' || ((char)index == ',' && !bFoundString))
          {
            break;
          }
          index++;
        }
        // A quote still open when the terminator is reached raises an error that carries the
        // 1-based argument number, j + 1.
        if (bFoundString)
        { // unmatched quote
          throw new ActionException(RuntimeErrors.INCOMPLETE_PARAM_LIST, procedure, Convert.ToString(j + 1));
        }
        // For the last argument, index becomes Null. Otherwise the separating comma is overwritten
        // in place with '\0' to end the current argument, and index steps past it to the next one.
        if ((char)index == '\0') //set to null to exit the while loop
          index = StringIterator.Null;
        else
        {
          index.Value = '\0';
          index++;
        }
        // Only leading whitespace is skipped; spaces before the comma stay in the text handed to
        // the evaluator.
        while (Char.IsWhiteSpace((char)argsIterator))
        {
          argsIterator++;
        }
        // Parameters declared with usage 2 or 3 must name something assignable, so their text is
        // resolved as an LValue. All others are evaluated as expressions, and the value is wrapped
        // in an unnamed Variable. Parser errors in either branch become INCOMPLETE_PARAM_LIST with
        // the argument number.
        if (parms[j].ParmUsage == 2 ||
            parms[j].ParmUsage == 3)
        {
          try
          {
            var lvpValue = runtime.CalculateLValue(argsIterator.ToString());
            paramArray1.Add(lvpValue);
          }
          catch (ActionParserException ape)
          {
            throw new ActionException(RuntimeErrors.INCOMPLETE_PARAM_LIST, ape, procedure, Convert.ToString(j + 1));
          }
        }
        else
        {
          Value val;
          LValue lvpValue;
          try
          {
            val = runtime.CalculateExpression(argsIterator.ToString(), j);
          }
          catch (ActionParserException ape)
          {
            throw new ActionException(RuntimeErrors.INCOMPLETE_PARAM_LIST, ape, procedure, Convert.ToString(j + 1));
          }
          lvpValue = new LValue(new Variable(string.Empty, val), null);
          paramArray1.Add(lvpValue);
        }
        // Moves to the next argument, or to Null after the last one, which ends the loop.
        argsIterator = index;
        j++;
      }
      // Compares against Count, so any argument fewer than declared fails this check.
      if (j < parms.Count)
      {
        throw new ActionException(RuntimeErrors.NOT_ENOUGH_PARAMS, procedure);
      }
      // CallDirect takes an array, so the collected LValues are copied into one in argument order.
      var paramArray2 = new LValue[paramArray1.Count];
      paramArray1.CopyTo(paramArray2, 0);
      try
      {
        rpcObject.CallDirect(procedure, paramArray2);
      }
      catch (RpcException rpce)
      {
        // Without a Returns variable, the RpcException is rethrown unchanged. With one, its
        // messages are stored there as a Collection and the action completes normally. A
        // successful call leaves the Returns variable untouched.
        if (lvReturns == null)
          throw;

        lvReturns.Set(Value.From(new Collection(rpce.Messages)));
      }
    }
  }
}
