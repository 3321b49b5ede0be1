/*
 * Runs remote procedure calls for a runtime environment by declaring procedure signatures on an
 * NLRPC connection and then calling them with arguments parsed from text or passed as l-values.
 * Connect checks the license and opens a fresh NLRPC, and every other automation method requires
 * that connection first. Declare parses an argument list such as "Input count As Integer, Output
 * name As String 20" into RPCParameter entries on a RemoteProc. Call and CallWithRuntime split a
 * comma-separated argument string, evaluate each piece as an l-value or an expression according to
 * the declared usage, and hand the results to DoCall. DoCall binds the arguments to the parameter
 * list by position and invokes the remote procedure.
 */
using System;
using System.Collections.Generic;
using ixrinia.Communications;
using ixrinia.License;
using ixrinia.Objects;
using ixrinia.Resources;
using ixrinia.Runtime;
using ixrinia.Utilities;

namespace ixrinia.ApplicationContext
{
	public class RpcRuntime : IDisposable
	{
    #region Automation Methods

    /// <summary>
    /// Rejects the connection when the license disallows RPC, wrapping any LicenseException as a
    /// NewlookRuntimeException, and replaces any existing NLRPC rather than reusing it, so
    /// declarations made on an earlier connection are disposed with it.
    /// </summary>
    public void Connect(Connection connection)
    {
      try
      {
        if (!m_LicenseProvider.License.IsRPCSupportAllowed)
          throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.RPCNotAllowed);
      }
      catch (global::ixrinia.License.LicenseException ex)
      {
        throw new NewlookRuntimeException(ex.Message, ex);
      }

      if (m_pRpc != null)
      {
        m_pRpc.Dispose();
        m_pRpc = null;
      }
      m_pRpc = new NLRPC();
      m_pRpc.Connect(connection);
    }


    /// <summary>
    /// The finally block removes this object from the environment's globals even when the remote
    /// disconnect throws.
    /// </summary>
    public void Disconnect()
    {
      try
      {
        m_pRpc.Disconnect();
      }
      finally
      {
        m_RuntimeEnvironment.Globals.Remove(this);
      }

    }

    /// <summary>
    /// Builds a RemoteProc from the clause text, then reconciles it with any procedure already
    /// registered under the same lookup key, which is the alias when one is given and otherwise the
    /// procedure name.
    /// </summary>
    public void Declare(string sLibrary, string sProcedure, string sAlias, string sReturns, string sArgs)
    {
      RemoteProc pProc = null;
      RemoteProc pProcback = null;

      if (m_pRpc == null)
        throw new InvalidOperationException();

      if (!string.IsNullOrEmpty(sAlias))
        pProc = m_pRpc.GetProc(sAlias);
      else if (!string.IsNullOrEmpty(sProcedure))
        pProc = m_pRpc.GetProc(sProcedure);

      // When a procedure already exists, the new signature is parsed into a temporary proc under a
      // fixed internal name so it can be compared with the existing one before either is removed.
      if (pProc != null)
      {
        pProcback = m_pRpc.CreateProc("DL$47&#Gz", "DL$47&#Gz", "DL$47&#Gz");
        if (pProcback == null)
          throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.OutOfMemory);
      }
      else
      {
        pProcback = m_pRpc.CreateProc(sProcedure, sAlias, sLibrary);
        if (pProcback == null)
          throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.OutOfMemory);
      }

      // The return type is given as text and converted to its integer code through Value.
      if (!string.IsNullOrEmpty(sReturns))
        pProcback.iReturns = (int)new Value(sReturns);

      // Each comma-separated clause yields one parameter, for example "Output name As String 20"
      // gives usage 2, name "name", type 9 and length 20.
      if (!string.IsNullOrEmpty(sArgs))
      {
        StringIterator pPos, pPos2;
        StringIterator pChr = new StringIterator(sArgs.ToCharArray());

        int i = 0;
        while (pChr)
        {
          string sVariable = string.Empty;
          int iType = 0;

          // find the next Comma
          pPos = pChr.Find(',');
          // Writing a terminator at the comma ends the current clause in the shared char buffer,
          // and pPos moves to the start of the next clause; with no comma pPos stays Null, so the
          // outer loop ends after this clause.
          if (pPos != StringIterator.Null)
          {
            pPos.Value = '\0';
            pPos++;
          }

          // remove leading white-space
          while (pChr.Value <= ' ')
          {
            pChr++;
          }

          // parse the arg clause
          bool bRef = false;
          int iState = 0;
          int iUsage = 0;
          int iLen = 0;

          StringIterator pWord = pChr;
          // Walks the clause word by word, splitting on single spaces; runs of spaces produce
          // empty words, which the check below skips without changing state.
          while (pWord)
          {
            pPos2 = pWord.Find(' ');
            if (pPos2 != StringIterator.Null)
            {
              pPos2.Value = '\0';
              pPos2++;
            }

            while (pWord.Value <= ' ' && pWord.Value > '\0')
              pWord++;

            if (pWord.Value == 0)
            {
              pWord = pPos2;
              continue;
            }

            // The state machine accepts an optional access word, then a name, then an optional
            // "As", then a type, and for type code 9 a length.
            switch (iState)
            {
              // Expect Access | Name | Type
              case STATE_REFERENCE:
                if (string.Compare("Input", pWord.ToString(), StringComparison.OrdinalIgnoreCase) == 0)
                {
                  iUsage = 1;
                  iState = STATE_NAME;
                }
                else if (string.Compare("Output", pWord.ToString(), StringComparison.OrdinalIgnoreCase) == 0)
                {
                  iUsage = 2;
                  iState = STATE_NAME;
                }
                else if (string.Compare("InputOutput", pWord.ToString(), StringComparison.OrdinalIgnoreCase) == 0)
                {
                  iUsage = 3;
                  iState = STATE_NAME;
                }
                else if (string.Compare("Input", pWord.ToString(), StringComparison.OrdinalIgnoreCase) == 0 ||
                      string.Compare("Output", pWord.ToString(), StringComparison.OrdinalIgnoreCase) == 0 ||
                      string.Compare("InputOutput", pWord.ToString(), StringComparison.OrdinalIgnoreCase) == 0 ||
                      string.Compare("As", pWord.ToString(), StringComparison.OrdinalIgnoreCase) == 0)
                {
                  m_pRpc.DeleteProc(pProcback);
                  throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.CallDeclareArgInvalid, sProcedure, Convert.ToString(i + 1));
                }
                else
                {
                  sVariable = pWord.ToString();
                  iState = STATE_TYPE;
                }
                break;

              // Expect Name | Type
              case STATE_NAME:
                if (string.Compare("Input", pWord.ToString(), StringComparison.OrdinalIgnoreCase) == 0 ||
                   string.Compare("Output", pWord.ToString(), StringComparison.OrdinalIgnoreCase) == 0 ||
                   string.Compare("InputOutput", pWord.ToString(), StringComparison.OrdinalIgnoreCase) == 0 ||
                   string.Compare("As", pWord.ToString(), StringComparison.OrdinalIgnoreCase) == 0)
                {
                  m_pRpc.DeleteProc(pProcback);
                  throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.CallDeclareArgInvalid, sProcedure, Convert.ToString(i + 1));
                }
                else
                {
                  sVariable = pWord.ToString();
                  iState = STATE_TYPE;
                }
                break;

              // expect Type
              case STATE_TYPE:
                if (string.Compare("Input", pWord.ToString(), StringComparison.OrdinalIgnoreCase) == 0 ||
                   string.Compare("Output", pWord.ToString(), StringComparison.OrdinalIgnoreCase) == 0 ||
                   string.Compare("InputOutput", pWord.ToString(), StringComparison.OrdinalIgnoreCase) == 0)
                {
                  m_pRpc.DeleteProc(pProcback);
                  throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.CallDeclareArgInvalid, sProcedure, Convert.ToString(i + 1));
                }
                else if (string.Compare("As", pWord.ToString(), StringComparison.OrdinalIgnoreCase) != 0)
                {
                  iType = 0;
                  // Type names are matched case-insensitively against the RemoteDataTypes table,
                  // which supplies both the type code and its fixed length.
                  foreach (REMOTEDATATYPE rdt in RemoteDataTypes.DataTypes)
                  {
                    if (string.Compare(rdt.pszDescription, pWord.ToString(), StringComparison.OrdinalIgnoreCase) == 0)
                    {
                      iType = rdt.iCode;
                      iLen = rdt.iLen;
                      break;
                    }
                  }

                  // A name not in the table may still be a user-defined record type from the
                  // runtime environment, which gets code 15.
                  if (iType == 0)
                  {
                    if (m_RuntimeEnvironment.UserTypes.FindIgnoreCase(pWord.ToString()) != (VRecordDefinition)null)
                      iType = 15; // record Type
                  }

                  if (iType == 0)
                  {
                    m_pRpc.DeleteProc(pProcback);
                    throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.CallDeclareArgInvalid, sProcedure, Convert.ToString(i + 1));
                  }

                  // Only type code 9, the "String" entry, expects a following length word, because
                  // its table length is 0.
                  if (iType != 9)
                    iState = STATE_DONE;
                  else
                    iState = STATE_LENGTH;
                }
                break;

              // function length specifer
              case STATE_LENGTH:
                // A '*' marks the parameter as passed by reference; "*20" reads 20 as the length,
                // while a lone "*" leaves the length from the type table.
                if (pWord.Value == '*')
                {
                  bRef = true;
                  pWord++;
                  if (pWord.Value == 0)
                    break;
                }

                // The length must parse as a positive integer, so "0", "-5" or "abc" all reject
                // the clause.
                if (!int.TryParse(pWord.ToString(), out iLen) || iLen <= 0)
                {
                  m_pRpc.DeleteProc(pProcback);
                  throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.CallDeclareArgInvalid, sProcedure, Convert.ToString(i + 1));
                }
                iState = STATE_DONE;
                break;

              default:
                m_pRpc.DeleteProc(pProcback);
                throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.CallDeclareArgInvalid, sProcedure, Convert.ToString(i + 1));
            }
            pWord = pPos2;
          }

          // Because STATE_LENGTH is numerically above STATE_DONE, a clause ending right after a
          // String type passes this check with the table length of 0.
          if (iState < STATE_DONE)
          {
            m_pRpc.DeleteProc(pProcback);
            throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.CallDeclareArgInvalid, sProcedure, Convert.ToString(i + 1));
          }

          // initialize the Parm 
          RPCParameter Parm = new RPCParameter();
          Parm.Name = sVariable;					// Valuesh as 'name'
          Parm.ParmType = iType;					// Type
          Parm.ParmLen = iLen;					// Length
          Parm.ParmUsage = (ushort)iUsage;			// In/Out/Output

          // Reference parameters start with a POINTER-typed value.
          if (bRef)
            Parm.Val = new Value(ixrinia.Objects.ValueType.POINTER);


          // append the Parm
          pProcback.pParmList.AddParameter(Parm);

          // Mext Parm
          pChr = pPos;
          i++;
        }
      }

        if (pProc != null)
        {

          // The existing procedure is replaced only when return type, library, name, alias and
          // parameter list all compare equal; the placeholder is then renamed to the real name,
          // alias and library, with empty alias or library stored as null.
          if (pProc.iReturns == pProcback.iReturns &&
             pProc.LibName == sLibrary &&
             pProc.Name == sProcedure &&
             pProc.Alias == sAlias &&
             pProc.pParmList == pProcback.pParmList)
          {
            m_pRpc.DeleteProc(pProc);
            pProcback.Name = sProcedure;
            if (!string.IsNullOrEmpty(sAlias))
              pProcback.Alias = sAlias;
            else
              pProcback.Alias = null;
            if (!string.IsNullOrEmpty(sLibrary))
            {
              pProcback.LibName = sLibrary;
            }
            else
            {
              pProcback.LibName = null;
            }
          }

          else
          {
            // On a mismatch both procs are deleted, so the earlier declaration is removed as well
            // as the new one before the exists error is raised.
            m_pRpc.DeleteProc(pProcback);
            m_pRpc.DeleteProc(pProc);
            if (!string.IsNullOrEmpty(sAlias))
              throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.CallDeclareExists, sAlias);
            else throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.CallDeclareExists, sProcedure);
          }
        }
    }

    /// <summary>
    /// Turns each message of a failed call into one entry of a runtime collection so a script can
    /// read the errors instead of receiving an exception.
    /// </summary>
    private ixrinia.Objects.Collection CreateResultCollection(RpcException exception)
    {
      ixrinia.Objects.Collection resultCollection = new ixrinia.Objects.Collection();
      foreach (string message in exception.Messages)
        resultCollection.Add(message);
      return resultCollection;
    }

    /// <summary>
    /// Parses argsAsString into l-values, calls the procedure, and when returns names a target,
    /// stores any RpcException messages there instead of throwing.
    /// </summary>
    public void Call(string procedure, string argsAsString, string returns)
    {
      System.Collections.Generic.List<LValue> args = new System.Collections.Generic.List<LValue>();

      if (m_pRpc == null)
        throw new InvalidOperationException();

      RemoteProc pProc = null;
      if ((pProc = m_pRpc.GetProc(procedure)) == null)
        throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.CallDeclareUndeclared, procedure);

      RPCParameterList Parmlist = pProc.pParmList;

      // A procedure with no declared parameters skips parsing entirely, so any argument text is
      // ignored.
      StringIterator pChr = (Parmlist.Count > 0) ? new StringIterator(argsAsString.ToCharArray()) : StringIterator.Null;
      StringIterator pPos;
      int nCount = 0;
      while (pChr)
      {
        // More argument pieces than declared parameters is an error, checked before each piece is
        // parsed.
        if (nCount > pProc.pParmList.Count - 1)
          throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.CallCallArgCountMismatch, procedure);

        bool bString = false;
        pPos = pChr;
        // Scans to the next comma outside double quotes, so "\"a,b\", x" splits into "\"a,b\"" and
        // " x"; a quote left open at the end makes the argument invalid.
        while (true)
        {

          if (pPos.Value == '"')
            bString = !bString;
          else
            if (pPos.Value == 0 || (pPos.Value == ',' && !bString))
            break;
          pPos++;
        }

        if (bString)
        {
          throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.CallDeclareArgInvalid, procedure, Convert.ToString(nCount + 1));
        }

        if (pPos.Value == 0)
          pPos = StringIterator.Null;
        else
        {
          pPos.Value = '\0';
          pPos++;
        }

        while (char.IsWhiteSpace(pChr.Value))
          pChr++;

        // Output and InputOutput parameters (usage 2 or 3) need an assignable l-value; any
        // evaluation failure becomes an invalid-argument error numbered from 1.
        if (Parmlist[nCount].ParmUsage == 2 ||
           Parmlist[nCount].ParmUsage == 3)
        {
          try
          {
            LValue lv;
            m_RuntimeEnvironment.CalculateLValue(pChr.ToString(), out lv);
            args.Add(lv);
          }
          catch (System.Exception)
          {
            throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.CallDeclareArgInvalid, procedure, Convert.ToString(nCount + 1));
          }
        }
        else
        {
          Value v;
          try
          {
            int count = 0;

            m_RuntimeEnvironment.CalculateExpression(pChr.ToString(), out v, out count);
          }
          catch (System.Exception)
          {
            throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.CallDeclareArgInvalid, procedure, Convert.ToString(nCount + 1));
          }
          // Input arguments are evaluated once and wrapped in an unnamed Variable so every
          // argument travels as an LValue.
          LValue lv = new LValue(new Variable(string.Empty, v), null);
          args.Add(lv);
        }

        pChr = pPos;
        nCount++;
      }

      LValue[] argsArray = new Runtime.LValue[args.Count];
      args.CopyTo(argsArray, 0);

      try
      {
        DoCall(procedure, argsArray);
      }
      catch (RpcException ex)
      {
        if (string.IsNullOrWhiteSpace(returns))
        {
          throw;
        }

        LValue value;
        m_RuntimeEnvironment.CalculateLValue(returns, out value);
        value.Set(Value.From(CreateResultCollection(ex)));
      }

    }

    /// <summary>
    /// Skips string parsing and passes already built l-values straight to DoCall.
    /// </summary>
    public void CallDirect(string procedure, params LValue[] argsArray)
    {
      DoCall(procedure, argsArray);
    }

    /// <summary>
    /// Binds arguments to the declared parameters by position; argument k goes to Parmlist[k].
    /// </summary>
    protected void DoCall(string sProcedure, params LValue[] args)
    {
      RemoteProc pProc = null;

      if (m_pRpc == null)
        throw new InvalidOperationException();

      if ((pProc = m_pRpc.GetProc(sProcedure)) == null)
        throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.CallDeclareUndeclared, sProcedure);

      RPCParameterList Parmlist = pProc.pParmList;

      int nCount = 0;
      int nIndex = 0;
      foreach (LValue arg in args)
      {
        nCount = nIndex;
        nIndex = nCount + 1;

        // Output and InputOutput parameters keep the LValue itself, while input parameters receive
        // the value that arg.Get() returns at call time.
        if (Parmlist[nCount].ParmUsage == 2 ||
           Parmlist[nCount].ParmUsage == 3)
        {
          Parmlist[nCount].lv = arg;
        }
        else
        {
          Value v = arg.Get();

          Parmlist[nCount].Val = v;
        }
      }

      m_pRpc.CallRemoteProcedure(pProc, true);
    }

    /// <summary>
    /// Follows the same parsing as Call but evaluates through the given MacroRuntime, raises
    /// ActionException, passes the argument index to CalculateExpression, and also rejects fewer
    /// arguments than declared.
    /// </summary>
    public void CallWithRuntime(MacroRuntime runtime, string procedure, string args, LValue lvReturns)
    {
      System.Collections.Generic.List<LValue> arrParameters = new System.Collections.Generic.List<LValue>();
      // FindProcedure throws InvalidOperationException when there is no connection, so that case
      // surfaces here before the null check below.
      RemoteProc pProc = FindProcedure(procedure);

      bool bString = false;

      if (m_pRpc == null)
        throw new InvalidOperationException();

      if (pProc == null)
        throw new ActionException(RuntimeErrors.CallDeclareUndeclared, procedure);

      RPCParameterList Parmlist = pProc.pParmList;

      StringIterator pChr = (Parmlist.Count > 0) ? new StringIterator(args.ToCharArray()) : StringIterator.Null;
      StringIterator pPos;
      int nCount = 0;

      while (pChr)
      {

        if (nCount > Parmlist.Count - 1)
          throw new ActionException(RuntimeErrors.CallCallArgCountMismatch, procedure);

        bString = false;
        pPos = pChr;
        while (true)
        {
          if (pPos.Value == '"')
            bString = !bString;
          else
            if (pPos.Value == 0 || (pPos.Value == ',' && !bString))
            break;
          pPos++;
        }


        if (bString)
          throw new ActionException(RuntimeErrors.CallDeclareArgInvalid, procedure, Convert.ToString(nCount + 1));

        if (pPos.Value == 0)
          pPos = StringIterator.Null;
        else
        {
          pPos.Value = '\0';
          pPos++;
        }

        while (char.IsWhiteSpace(pChr.Value))
          pChr++;

        if (Parmlist[nCount].ParmUsage == 2 ||
           Parmlist[nCount].ParmUsage == 3)
        {
          try
          {
            LValue arg;
            runtime.CalculateLValue(pChr.ToString(), out arg);
            arrParameters.Add(arg);
          }
          catch (ActionParserException ex)
          {
            throw new ActionException(RuntimeErrors.CallDeclareArgInvalid, ex, procedure, Convert.ToString(nCount + 1));
          }
        }
        else
        {
          Value v;
          try
          {
            runtime.CalculateExpression(pChr.ToString(), nCount, out v);
          }
          catch (ActionParserException ex)
          {
            throw new ActionException(RuntimeErrors.CallDeclareArgInvalid, ex, procedure, Convert.ToString(nCount + 1));
          }
          LValue arg = new LValue(new Variable(string.Empty, v), null);
          arrParameters.Add(arg);
        }

        pChr = pPos;
        nCount++;
      }

      // For example, three declared parameters with "a, b" given leaves nCount at 2 and raises the
      // too-few error before any remote call.
      if (nCount < Parmlist.Count)
        throw new ActionException(RuntimeErrors.CallCallArgCountTooFew, procedure);

      LValue[] argsArray = new Runtime.LValue[arrParameters.Count];
      arrParameters.CopyTo(argsArray, 0);

      try
      {
        DoCall(procedure, argsArray);
      }
      catch (RpcException ex)
      {
        // Without a target l-value the RpcException is rethrown; otherwise its messages are stored
        // there as a collection and the call returns normally.
        if (lvReturns == null)
        {
          throw;
        }

        lvReturns.Set(Value.From(CreateResultCollection(ex)));
      }

    }

    /// <summary>
    /// Sends raw command text through the connection, with no declaration or argument parsing.
    /// </summary>
    public void Command(string sCommand)
    {
      if (m_pRpc == null)
        throw new InvalidOperationException();

      m_pRpc.CallRemoteCommand(sCommand, true);
    }

    /// <summary>
    /// Returns null when no procedure is declared under the name, but throws when not connected.
    /// </summary>
    public RemoteProc FindProcedure(string sProcName)
    {
      if (m_pRpc == null)
        throw new InvalidOperationException();

      return m_pRpc.GetProc(sProcName);
    }

    #endregion

    #region RPC control methods

    public void Dispose()
    {
      Dispose(true);
    }

    /// <summary>
    /// Only an explicit Dispose releases the NLRPC; the finalizer path passes false and releases
    /// nothing.
    /// </summary>
    protected void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (this.m_pRpc != null)
        {
          this.m_pRpc.Dispose();
          this.m_pRpc = null;
        }
      }
    }

    ~RpcRuntime()
    {
      Dispose(false);
    }

    #endregion

    #region Constructors

    public RpcRuntime(IRuntimeEnvironment runtimeEnvironment, ILicenseProvider licenseProvider)
    {
      m_RuntimeEnvironment = runtimeEnvironment;
      m_LicenseProvider = licenseProvider;
    }

    #endregion

    #region Declarations

    /// <summary>
    /// Parser states for Declare; STATE_DONE is compared with less-than, so the numeric order of
    /// these values matters.
    /// </summary>
    private const int STATE_REFERENCE = 0;
    private const int STATE_NAME = 1;
    private const int STATE_TYPE = 2;
    private const int STATE_DONE = 3;
    private const int STATE_LENGTH = 4;

    /// <summary>
    /// The active connection, null before Connect and after Dispose; the automation methods check
    /// it and throw InvalidOperationException when it is null, except Disconnect.
    /// </summary>
    protected NLRPC m_pRpc;
    private IRuntimeEnvironment m_RuntimeEnvironment;
    private ILicenseProvider m_LicenseProvider;

    #endregion

    #region Public Properties

    /// <summary>
    /// Returns the value reported by the connection, or 0 when not connected.
    /// </summary>
    public int NLV
    {
      get
      {
        if (m_pRpc != null)
          return m_pRpc.NLV();
        return 0;
      }
    }

    /// <summary>
    /// Reports 20 while a connection object exists and 0 otherwise.
    /// </summary>
    public int Server
    {
      get
      {
        if (m_pRpc != null)
          return 20;
        return 0;
      }
    }

    #endregion

    #region Internal Classes

    /// <summary>
    /// One row of the type table: the code sent for a parameter type, its fixed byte length (0 for
    /// the string types), and the name used in declarations.
    /// </summary>
    public struct REMOTEDATATYPE
    {
      public int iCode;
      public int iLen;
      public string pszDescription;

      public REMOTEDATATYPE(int typeCode, int size, string description)
      {
        iCode = typeCode;
        iLen = size;
        pszDescription = description;
      }
    }

    public class RemoteDataTypes
    {
      /// <summary>
      /// Declare searches these entries in order and takes the first case-insensitive name match.
      /// </summary>
      public static REMOTEDATATYPE[] DataTypes = new REMOTEDATATYPE[]{
			new REMOTEDATATYPE(4096, 1, "Byte"),
			new REMOTEDATATYPE(2, 4, "Boolean"),
			new REMOTEDATATYPE(4098, 2, "Integer"),
			new REMOTEDATATYPE(4100, 4, "Long"),
			new REMOTEDATATYPE(4102, 4, "Single"),
			new REMOTEDATATYPE(5, 8, "Double"),
			new REMOTEDATATYPE(9, 0, "String"),
			new REMOTEDATATYPE(14, 0, "WString")};
    }

    #endregion
  }
}
