// Stand-in for ADODB._Connection / Connection / ConnectionClass (ADODB interop, not available
// here): the members ixrinia calls, passed late-bound to an "ADODB.Connection" COM object.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Interop.MSDASC")]

namespace ADODB
{
    public interface _Connection
    {
        string ConnectionString { get; set; }
        string DefaultDatabase { get; set; }
        IsolationLevelEnum IsolationLevel { get; set; }
        ConnectModeEnum Mode { get; set; }
        string Provider { get; set; }
        string Version { get; }
        int Attributes { get; set; }
        int State { get; }
        Properties Properties { get; }
        void Open(string ConnectionString = "", string UserID = "", string Password = "", int Options = -1);
        Recordset OpenSchema(SchemaEnum Schema, object Restrictions, object SchemaID);
        void Close();
    }

    /// <summary>
    /// Unlike the interop assembly, where Connection carries a CoClass attribute so that new
    /// Connection() makes a ConnectionClass, this interface has none; code built against this stub
    /// has to create ConnectionClass itself.
    /// </summary>
    public interface Connection : _Connection
    {
    }

    public class ConnectionClass : Connection
    {
        internal readonly dynamic Com;

        public ConnectionClass()
        {
            Com = ComObject.Create("ADODB.Connection");
        }

        internal ConnectionClass(object com)
        {
            Com = com;
        }

        public string ConnectionString { get => (string)Com.ConnectionString; set => Com.ConnectionString = value; }
        public string DefaultDatabase { get => (string)Com.DefaultDatabase; set => Com.DefaultDatabase = value; }
        public IsolationLevelEnum IsolationLevel { get => (IsolationLevelEnum)(int)Com.IsolationLevel; set => Com.IsolationLevel = (int)value; }
        public ConnectModeEnum Mode { get => (ConnectModeEnum)(int)Com.Mode; set => Com.Mode = (int)value; }
        public string Provider { get => (string)Com.Provider; set => Com.Provider = value; }
        public string Version => (string)Com.Version;
        public int Attributes { get => (int)Com.Attributes; set => Com.Attributes = value; }
        public int State => (int)Com.State;
        public Properties Properties => new Properties(Com.Properties);

        public void Open(string ConnectionString = "", string UserID = "", string Password = "", int Options = -1)
        {
            Com.Open(ConnectionString, UserID, Password, Options);
        }

        public Recordset OpenSchema(SchemaEnum Schema, object Restrictions, object SchemaID)
        {
            return new RecordsetClass((object)Com.OpenSchema((int)Schema, Restrictions, SchemaID));
        }

        public void Close()
        {
            Com.Close();
        }
    }
}
