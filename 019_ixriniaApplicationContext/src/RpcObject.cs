using ixrinia.Objects;
using ixrinia.Repository.Interfaces;
using ixrinia.License;
using ixrinia.Communications;
using ixrinia.Runtime;
using ixrinia.Utilities;
using ixrinia.Resources;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using ICredentialsProvider = ixrinia.Communications.ICredentialsProvider;
using LicenseException = ixrinia.License.LicenseException;

namespace ixrinia.ApplicationContext
{
    [DisplayName("RPC Connection")]
    public class RpcObject : ConnectObject, IDisposable
    {
        /// <summary>
        /// The RPC interface object.
        /// </summary>
        protected Rpc m_Rpc;

        private IRuntimeEnvironment m_RuntimeEnvironment;

        private ILicenseProvider m_LicenseProvider;

        private Func<ITcpClient> m_TcpClientFactory;

        private readonly IDispatcher m_Dispatcher;

        /// <summary>
        /// Gets the full connection string.
        /// </summary>
        /// <value>The connection string.</value>
        [PropertyCode(ConnectionPropertyCodes.CONNECTSTRING)]
        [ReadOnly(true)]
        [DefaultValue("")]
        public virtual string ConnectionString { get; protected set; } = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="RpcObject"/> class.
        /// </summary>
        public RpcObject(ICredentialsProvider credentialsProvider,
            IConnectionManager connectionManager,
            IRuntimeEnvironment runtimeEnvironment,
            ILicenseProvider licenseProvider,
            Func<ITcpClient> tcpClientFactory,
            IDispatcher dispatcher)
            : base(credentialsProvider, connectionManager)

        {
            m_RuntimeEnvironment = runtimeEnvironment;
            m_LicenseProvider = licenseProvider;
            m_TcpClientFactory = tcpClientFactory;
            m_Dispatcher = dispatcher;
            Response = new Collection();
        }

        /// <summary>
        /// Gets the type of the connection (e.g. CONN_DATABASE)
        /// </summary>
        /// <value>The type.</value>
        public override ConnectType Type => ConnectType.RPC;

        /// <summary>
        /// Gets or sets the NLV level.
        /// </summary>
        /// <value>The NLV.</value>
        [PropertyCode(ConnectionPropertyCodes.NLV)]
        [ReadOnly(true)]
        [DefaultValue(0)]
        public virtual int NLV => m_Rpc == null ? 0 : m_Rpc.NLV();

        /// <summary>
        /// Gets the server type (station, unit, etc)
        /// </summary>
        /// <value>The server.</value>
        public override ConnectServer Server
        {
            get
            {
                if (m_Rpc == null)
                {
                    return ConnectServer.NONE;
                }
                return ConnectServer.UNIT;
            }
        }

        private Collection CreateResultCollection(RpcException exception)
        {
            return new Collection(exception.Messages);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public void Dispose()
        {
            m_Rpc?.Dispose();
            m_Rpc = null;
        }


        protected override void PopulateParametersFromConnection(Connection connection, ConnectionParameters alteredConnectionParams)
        {
            base.PopulateParametersFromConnection(connection, alteredConnectionParams);
            // The port written depends on IsRPCSecure, so a secure connection uses RPCSecurePort
            // and the encryption flag is set to match.
            string value = ConnectionParameterConverter.ToString("Network Port", connection.IsRPCSecure ? connection.RPCSecurePort : connection.RPCPort);
            alteredConnectionParams["Network Port"] = value;
            value = ConnectionParameterConverter.ToString("Use Encryption for Data", connection.IsRPCSecure ? 1 : 0);
            alteredConnectionParams.Add("Use Encryption for Data", value);
        }

        /// <summary>
        /// Connects the specified RPC server using the specified database string.
        /// </summary>
        /// <param name="sName">The connection name.</param>
        /// <param name="server">The server type.</param>
        /// <param name="sConnectString">The connection string.</param>
        [NewlookMethod]
        public override void Connect(string sName, ConnectServer server, string sConnectString)
        {
            var connectionParams = ProcessConnectionString(sConnectString);
            var connection = new Connection(ConnectionDevices.Rpc, connectionParams);

            // A LicenseException raised while reading the license is rewrapped as a runtime
            // exception; an unlicensed feature throws FEATURE_NOT_LICENSED before any network work
            // starts.
            try
            {
                if (!m_LicenseProvider.License.IsRPCSupportAllowed)
                {
                    throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.FEATURE_NOT_LICENSED);
                }
            }
            catch (LicenseException ex)
            {
                throw new NewlookRuntimeException(ex.Message, ex);
            }

            // Any previous connection is disposed before a new Rpc replaces it, so calling Connect
            // twice does not leave the old client open.
            m_Rpc?.Dispose();
            m_Rpc = new Rpc(m_TcpClientFactory);
            // The connect call is asynchronous but is driven to completion through the dispatcher,
            // so Connect returns only once the connection attempt has finished or thrown; Name and
            // ConnectionString are set only after a successful connect.
            m_Dispatcher.Run(() => m_Rpc.ConnectAsync(connection), CancellationToken.None);
            Name = sName;
            // The password is masked before the parameters are turned into ConnectionString, so
            // the exposed property never carries the real password; the connection itself was
            // built earlier from the unmasked parameters.
            const string hiddenPassword = "***";
            connectionParams["Password"] = hiddenPassword;
            ConnectionString = connectionParams.ToString();
        }

        /// <summary>
        /// Disconnects the RPC connection, cleans up system resources.
        /// </summary>
        [NewlookMethod]
        public override void Disconnect()
        {
            try
            {
                m_Rpc?.Disconnect();
            }
            finally
            {
                // Removal from the globals runs even if Disconnect throws, and per the existing
                // note is what disposes this object.
                m_RuntimeEnvironment.Globals.Remove(this); // This will cause it to be disposed.
            }
        }


        [NewlookMethod]
        public virtual void Declare(string sLibrary, string sProcedure, string sAlias, string sReturns, string sArgs)
        {
            if (m_Rpc == null)
            {
                throw new InvalidOperationException();
            }
            m_Rpc.Declare(m_RuntimeEnvironment, sLibrary, sProcedure, sAlias, sReturns, sArgs);
        }

        [NewlookMethod]
        public virtual void Call(string procedure, string argsAsString, string returns)
        {
            if (m_Rpc == null)
            {
                throw new InvalidOperationException();
            }
            var lvalues = new List<LValue>();
            RemoteProc remoteProc;
            if ((remoteProc = m_Rpc.GetProc(procedure)) == null)
            {
                throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.UNKNOWN_PROCEDURE, procedure);
            }

            var parmList = remoteProc.pParmList;

            // With no declared parameters the argument string is not parsed at all, so any text
            // passed in argsAsString is ignored.
            var iter = parmList.Count > 0 ? new StringIterator(argsAsString.ToCharArray()) : StringIterator.Null;
            var i = 0;
            while (iter)
            {
                // More comma-separated arguments than declared parameters is an error; fewer are
                // allowed and leave the remaining parameters untouched.
                if (i > remoteProc.pParmList.Count - 1)
                {
                    throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.RETURNED_TOO_MANY_ARGUMENTS, procedure);
                }

                bool kvbInQuote = false; //flag: have we seen a " which starts a quote?

                // Find the ending "," or "". For the quotes ("), we need to handle it specially:
                // if we have seen an opening quote, awe need to look for the closing quote before
                // looking for any commas. We use a flag to signal if we have skipped an opening
                // quote.
                var advancer = iter;
                // Scans to the next comma outside quotes or to the terminator; each quote toggles
                // the in-quote flag, so "a,b",c yields two arguments.
                while (true)
                {
                    if ((char)advancer == '\"')
                    {
                        kvbInQuote = !kvbInQuote;  //skip past quotation marks
                    }
                    else if ((char)advancer == '\0' || ((char)advancer == ',' && !kvbInQuote))
                    {
                        break;
                    }
                    advancer++;
                }

                // Ending the string while still inside a quote means an unbalanced quote; the
                // error reports the argument as a 1-based position.
                if (kvbInQuote)
                {
                    throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.INVALID_ARG, procedure, Convert.ToString(i + 1));
                }

                if ((char)advancer == '\0')
                {
                    //Do not want to override the value with a value that would result iter being one more than the end of the array.
                    advancer = StringIterator.Null;
                }
                else
                {
                    // Writing a terminator over the comma ends the current argument in place, so
                    // iter.ToString() below yields only this argument's text.
                    advancer.Value = '\0';
                    advancer++; //skip null character
                }

                //At this point we now have a string that can be sent into the expression calculation:
                //   iter -> point to the start of the expression

                //Skip over leading whitespace.
                while (char.IsWhiteSpace((char)iter))
                {
                    iter++;
                }

                // Return parameters must be assignable targets, so their text is resolved as an
                // lvalue; other parameters are evaluated once and wrapped in an unnamed variable.
                if (parmList[i].ParmUsage == RPCParameter.PRM_INOUT || parmList[i].ParmUsage == RPCParameter.PRM_OUTPUT)
                {
                    // calculate lvalue
                    var expression = iter.ToString();
                    LValue lvalue;

                    bool res = m_RuntimeEnvironment.TryCalculateLValue(expression, out lvalue);
                    if (!res)
                    {
                        throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.INVALID_ARG, procedure, Convert.ToString(i + 1));
                    }
                    lvalues.Add(lvalue);
                }
                else
                {
                    var expression = iter.ToString();
                    var result = 0;
                    if (!m_RuntimeEnvironment.TryCalculateExpression(expression, out Value value, out result))
                    {
                        throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.INVALID_ARG, procedure, Convert.ToString(i + 1));
                    }
                    var variable = new Variable(string.Empty, value, null);
                    var lvalue = new LValue(variable);
                    lvalues.Add(lvalue);
                }

                iter = advancer;
                i++;
            }

            var convertedArgs = new LValue[lvalues.Count];
            lvalues.CopyTo(convertedArgs, 0);
            // Exceptions from the hardware can be used as a return value by passing a
            // the returns field as a nonempty string
            try
            {
                Call(procedure, convertedArgs);
            }
            catch (RpcException ex)
            {
                // An empty or whitespace returns string rethrows the RPC failure; otherwise the
                // error messages are stored into the returns target and the call completes
                // normally. If that target cannot be resolved, the error is dropped silently.
                if (string.IsNullOrWhiteSpace(returns))
                {
                    throw;
                }
                if (m_RuntimeEnvironment.TryCalculateLValue(returns, out LValue lvalue))
                {
                    lvalue.Set(Value.From(new Collection(ex.Messages)));
                }
            }
        }

        /// <summary>
        /// Calls a procedure and returns the results in the LValues
        /// whose expressions are passed in as args
        /// </summary>
        /// <param name="procedure">The procedure.</param>
        /// <param name="argsArray">The args.</param>
        public void CallDirect(string procedure, params LValue[] argsArray)
        {
            try
            {
                if (m_Rpc == null)
                {
                    throw new InvalidOperationException();
                }
                Call(procedure, argsArray);
                // Response is cleared on success and filled with the error messages on failure, so
                // it always reflects the most recent call.
                Response = new Collection();
            }
            catch (RpcException ex)
            {
                Response = CreateResultCollection(ex);
                throw;
            }
        }

        /// <summary>
        /// Commands the specified s command.
        /// </summary>
        /// <param name="sCommand">The s command.</param>
        [NewlookMethod]
        public virtual void Command(string sCommand)
        {
            try
            {
                if (m_Rpc == null)
                {
                    throw new InvalidOperationException();
                }
                m_Dispatcher.Run(() => m_Rpc.CallRemoteCommandAsync(sCommand, true), CancellationToken.None);
                Response = new Collection();
            }
            catch (RpcException ex)
            {
                Response = CreateResultCollection(ex);
                throw;
            }
        }

        /// <summary>
        /// Finds the procedure.
        /// </summary>
        /// <param name="sProcName">Name of the s proc.</param>
        /// <returns>ixrinia.Communications.RemoteProc.</returns>
        public RemoteProc FindProcedure(string sProcName)
        {
            if (m_Rpc == null)
            {
                throw new InvalidOperationException();
            }
            return m_Rpc.GetProc(sProcName);
        }

        /// <summary>
        /// Callers check m_Rpc for null before reaching this method.
        /// </summary>
        private void Call(string sProcedure, params LValue[] args)
        {
            RemoteProc pProcedure = null, tempProcedure;
            if ((tempProcedure = m_Rpc.GetProc(sProcedure)) == null)
            {
                throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.UNKNOWN_PROCEDURE, sProcedure);
            }
            pProcedure = tempProcedure;

            var pParmList = CreateParameterList(args, pProcedure);

            m_Dispatcher.Run(() => m_Rpc.CallRemoteProcedureAsync(pProcedure, pParmList, true), CancellationToken.None);

            // Values of Return and ReturnEmpty parameters are copied back into the caller's
            // lvalues only after the remote call completes.
            UpdateLValuesFromParameterList(args, pParmList);
        }
        /// <summary>
        /// Arguments map to parameters by position; more arguments than parameters would index past
        /// the list.
        /// </summary>
        private static RPCParameterList CreateParameterList(LValue[] args, RemoteProc pProcedure)
        {
            var result = new RPCParameterList(pProcedure.pParmList);
            int j = 0, i = 0;
            foreach (var lvalue in args)
            {
                j = i;
                i++;
                Value value = lvalue.Get();
                result[j].Val = value;
            }
            return result;
        }

        private void UpdateLValuesFromParameterList(LValue[] args, RPCParameterList pParmList)
        {
            int j = 0, i = 0;
            foreach (var lvalue in args)
            {
                j = i;
                i++;
                var parm = pParmList[j];
                if (parm.ParmUsage == RPCParameter.PRM_INOUT || parm.ParmUsage == RPCParameter.PRM_OUTPUT)
                {
                    lvalue.Set(parm.Val);
                }
            }
        }
    }
}
