using System.Collections.Generic;
using System.Linq;
using ixrinia.Communications;
using ixrinia.Repository;
using ixrinia.Utilities;

namespace ixrinia.Designer
{
    /// <summary>
    /// Edits the two arguments of a property value =SQL("connection", "statement"): a connection
    /// defined in the repository and the SQL text. The connection named on opening is preselected;
    /// OK needs a connection.
    /// </summary>
    public class SQLFunctionDialogViewModel : ObservableObject
    {
        private Connection m_Connection;
        private string m_SQL;

        public SQLFunctionDialogViewModel(string connectionName, string sql, IDispatcher dispatcher)
        {
            Connections = ServiceProvider.Current.GetService<SidRepository>()?.ConnectionManager.Connections ?? new List<Connection>();
            m_Connection = Connections.FirstOrDefault(connection => connection.Name == connectionName);
            m_SQL = sql ?? string.Empty;
        }

        public IReadOnlyList<Connection> Connections { get; }

        public Connection Connection
        {
            get { return m_Connection; }
            set
            {
                if (value == m_Connection)
                    return;
                m_Connection = value;
                OnPropertyChanged("Connection");
                OnPropertyChanged("CanOk");
            }
        }

        public string SQL
        {
            get { return m_SQL; }
            set
            {
                if (value == m_SQL)
                    return;
                m_SQL = value ?? string.Empty;
                OnPropertyChanged("SQL");
            }
        }

        public bool CanOk
        {
            get { return Connection != null; }
        }
    }
}
