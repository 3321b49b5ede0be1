/*
 * Merges connections from a shared and a local repository view into one paired collection and
 * presents them as a read-only list of Connection objects. Lookups go by name, compared ordinally
 * and ignoring case. The pair's IsLocal flag decides which view a save, delete or permission check
 * goes to. Export writes only shared connections, and Import always feeds the shared view,
 * treating two items as equal when their wrapped connections are equal.
 */
using ixrinia.Communications;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace ixrinia.Repository
{

  public class ConnectionManager : ReadOnlyObservableCastCollection<RepositoryPairedItem<Connection>, Connection>, IConnectionManager
  {
    private readonly IDispatcher m_Dispatcher;
    private readonly RepositoryItemCollection<RepositoryPairedItem<Connection>> m_RepositoryItemCollection;
    private IRepositoryView<RepositoryPairedItem<Connection>> SharedRepositoryView { get; }
    private IRepositoryView<RepositoryPairedItem<Connection>> LocalRepositoryView { get; }

    public ConnectionManager( IRepositoryView<RepositoryPairedItem<Connection>> sharedRepositoryView,
                              IRepositoryView<RepositoryPairedItem<Connection>> localRepositoryView,
                              IDispatcher dispatcher ) : this(new RepositoryPairedItemCollection<Connection>(new RepositoryPairedItemView<Connection>(sharedRepositoryView, localRepositoryView)))
    {
      SharedRepositoryView = sharedRepositoryView;
      LocalRepositoryView = localRepositoryView;
      m_Dispatcher = dispatcher;
    }

    private ConnectionManager( RepositoryItemCollection<RepositoryPairedItem<Connection>> repositoryItemCollection )
      : base(repositoryItemCollection, item => item.Item)
    {
      m_RepositoryItemCollection = repositoryItemCollection;
    }

    IEnumerable<Connection> IConnectionManager.Connections
    {
      get { return Connections; }
    }

    IEnumerable<Connection> IConnectionManager.SharedConnections
    {
      get { return m_RepositoryItemCollection.Where(c => !c.IsLocal).Select(c => c.Item); }
    }

    private RepositoryPairedItem<Connection> InternalFind( string name )
    {
      // When a shared and a local connection have the same name, whichever comes first in the
      // collection is returned.
      return m_RepositoryItemCollection.FirstOrDefault(c => string.Compare(name, c.Item.Name, System.StringComparison.OrdinalIgnoreCase) == 0);
    }

    public Connection Find( string name )
    {
      var item = InternalFind(name);
      return item?.Item;
    }

    bool IConnectionManager.CanSave( Connection connection )
    {
      var connectionItem = InternalFind(connection.Name);
      if (connectionItem == null)
      {
        return false;
      }
      // An unknown name cannot be saved; otherwise the answer is whether the view matching the
      // pair's locality is writable.
      return !connectionItem.IsLocal ? !SharedRepositoryView.IsReadOnly : !LocalRepositoryView.IsReadOnly;
    }

    public Connection NewConnection( string name, bool sharedConnection = true )
    {
      var connection = new Connection
      {
        Name = name
      };
      m_RepositoryItemCollection.Add(new RepositoryPairedItem<Connection>(connection)
      {
        IsLocal = !sharedConnection
      });
      return connection;
    }

    /// <summary>
    /// It's much more efficient to create a read only connections list rather than issuing a query each time the property is
    /// accessed
    /// </summary>
    private IReadOnlyList<Connection> m_ReadOnlyConnections;
    public IReadOnlyList<Connection> Connections
    {
      get
      {
        // Built on first read and reused after that.
        return m_ReadOnlyConnections ?? ( m_ReadOnlyConnections = CreateReadOnlyConnectionsList() );
      }
    }

    private IReadOnlyList<Connection> CreateReadOnlyConnectionsList()
    {
      return new ReadOnlyObservableCastCollection<RepositoryPairedItem<Connection>, Connection>(m_RepositoryItemCollection,
                                                                                                item => item.Item);
    }

    public void Delete( Connection connection )
    {
      var connectionItem = InternalFind(connection.Name);
      // A name with no match is ignored.
      if (connectionItem != null)
      {
        if (connectionItem.IsLocal)
        {
          LocalRepositoryView.Delete(connectionItem);
        }
        else
        {
          SharedRepositoryView.Delete(connectionItem);
        }
      }
    }

    public void Save( Connection connection )
    {
      // Without a locality argument, the connection is saved as shared.
      Save(connection, false);
    }

    public void Save( Connection connection, bool localConnection )
    {
      var connectionItem = InternalFind(connection.Name);
      // A match with the other locality does not count: saving a shared "Prod" with
      // localConnection true saves a new local pair and does not update the shared one.
      if (connectionItem != null && connectionItem.IsLocal == localConnection)
      {
        connectionItem.CopyFrom(connection);
        m_RepositoryItemCollection.Save(connectionItem);
      }
      else
      {
        m_RepositoryItemCollection.Save(new RepositoryPairedItem<Connection>(connection)
        {
          IsLocal = localConnection
        });
      }
    }

    public void Save()
    {
      m_RepositoryItemCollection.Save();
    }

    public XElement Export()
    {
      var result = new XElement("Connections", new XAttribute("version", "10.0"));
      foreach (var connection in m_RepositoryItemCollection)
      {
        if (!connection.IsLocal)
        {
          result.Add(connection.Item.ToXElement());
        }
      }
      return result;
    }

    public void Import(XElement element, ImportCallback callback)
    {
      if (element.Name != "Connections")
      {
        throw new XmlException("Expecting <Connections> XML tag");
      }
      // Descendants finds Connection elements at any depth, and the lazy Select builds each pair
      // only as Importer reads it.
      var importConnections = element.Descendants("Connection").Select(x => new RepositoryPairedItem<Connection>(new Connection(x)));
      Importer.Import(SharedRepositoryView, importConnections, callback, m_Dispatcher, (item1, item2) => item1.Item.Equals(item2.Item));
    }
  }
}
