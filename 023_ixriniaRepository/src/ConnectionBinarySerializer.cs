/*
 * Turns paired connection items into bytes and back, leaving the byte format to Connection itself.
 * The two ready-made instances differ only in whether the items they deserialize are marked local.
 */
using ixrinia.Communications;

namespace ixrinia.Repository
{
  public class ConnectionBinarySerializer : IBinarySerializer<RepositoryPairedItem<Connection>>
  {

    public static ConnectionBinarySerializer LocalDefault { get; } = new ConnectionBinarySerializer()
    {
      CreateLocalConnections = true
    };

    public static ConnectionBinarySerializer SharedDefault { get; } = new ConnectionBinarySerializer()
    {
      CreateLocalConnections = false
    };


    public bool CreateLocalConnections { get; set; }

    public byte[] Serialize( RepositoryPairedItem<Connection> model )
    {
      return model.Item.Serialize();
    }

    public ( RepositoryPairedItem<Connection> Item, bool HadError ) Deserialize( byte[] data )
    {
      var conn = new Connection();
      conn.Deserialize(data);

      // HadError is false on this path; any failure inside Connection.Deserialize is not caught
      // here.
      return (new RepositoryPairedItem<Connection>(conn)
      {
        IsLocal = CreateLocalConnections
      }, false);
    }
  }
}
