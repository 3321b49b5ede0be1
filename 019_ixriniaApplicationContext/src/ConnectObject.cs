using System.ComponentModel;
using ixrinia.Communications;
using ixrinia.Objects;
using ixrinia.Repository.Interfaces;
using ixrinia.Resources;
using ixrinia.Runtime;
using ixrinia.Utilities;
using ICredentialsProvider = ixrinia.Communications.ICredentialsProvider;

namespace ixrinia.ApplicationContext
{
    /// <summary>
    /// Base of the script connection objects (FTP and RPC): the name, type, server and response
    /// collection they share, and the connection string handling. A connection string may name a
    /// repository connection ("Connection=name"); its address, port and credentials are then
    /// filled in, and the other entries of the string override them.
    /// </summary>
    public abstract class ConnectObject
    {
        protected ConnectObject(ICredentialsProvider credentialsProvider, IConnectionManager connectionManager)
        {
            CredentialsProvider = credentialsProvider;
            ConnectionManager = connectionManager;
        }

        protected ICredentialsProvider CredentialsProvider { get; }

        protected IConnectionManager ConnectionManager { get; }

        [PropertyCode(ConnectionPropertyCodes.NAME)]
        [ReadOnly(true)]
        [DefaultValue("")]
        public virtual string Name { get; protected set; } = string.Empty;

        [PropertyCode(ConnectionPropertyCodes.RESPONSE)]
        [ReadOnly(true)]
        public virtual Collection Response { get; protected set; }

        [PropertyCode(ConnectionPropertyCodes.TYPE)]
        [ReadOnly(true)]
        public abstract ConnectType Type { get; }

        [PropertyCode(ConnectionPropertyCodes.SERVER)]
        [ReadOnly(true)]
        public abstract ConnectServer Server { get; }

        public abstract void Connect(string name, ConnectServer server, string connectString);

        public abstract void Disconnect();

        /// <summary>
        /// Parses the connection string. When it names a repository connection, the parameters
        /// of that connection come first and the entries of the string replace them.
        /// </summary>
        protected virtual ConnectionParameters ProcessConnectionString(string connectString)
        {
            var given = new ConnectionParameters(connectString ?? string.Empty);
            if (!given.TryGetValue(Connection.CSP_CONNECTION, out var connectionName) || string.IsNullOrWhiteSpace(connectionName))
            {
                return given;
            }

            var connection = ConnectionManager?.Find(connectionName);
            if (connection == null)
            {
                throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.NO_SUCH_CONNECTION, connectionName);
            }

            var result = new ConnectionParameters();
            PopulateParametersFromConnection(connection, result);
            PopulateParametersWithCredentials(connection, result);
            foreach (var parameter in given)
            {
                if (parameter.Key != Connection.CSP_CONNECTION)
                {
                    result[parameter.Key] = parameter.Value;
                }
            }
            return result;
        }

        /// <summary>
        /// Fills the address and host parameters of a repository connection.
        /// </summary>
        protected virtual void PopulateParametersFromConnection(Connection connection, ConnectionParameters alteredConnectionParams)
        {
            alteredConnectionParams[Connection.CSP_NETWORKADDRESS] = connection.InternetAddress;
            alteredConnectionParams[Connection.CSP_NLV] = ConnectionParameterConverter.ToString(Connection.CSP_NLV, connection.NLV);
        }

        /// <summary>
        /// Fills the user and password of a repository connection: its own, or the common
        /// credentials from the credentials provider.
        /// </summary>
        protected virtual void PopulateParametersWithCredentials(Connection connection, ConnectionParameters connectionParams)
        {
            string user = connection.Username, password = connection.Password;
            if (connection.UseCommonCredentials && CredentialsProvider != null
                && CredentialsProvider.GetCredentials(connection.Name, connection, out Credentials credentials))
            {
                user = credentials.Username;
                password = credentials.Password;
            }
            if (!string.IsNullOrEmpty(user))
            {
                connectionParams[Connection.CSP_USERID] = user;
            }
            if (!string.IsNullOrEmpty(password))
            {
                connectionParams[Connection.CSP_PASSWORD] = password;
            }
        }
    }
}
