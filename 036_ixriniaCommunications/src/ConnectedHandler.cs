/*
 * Delegate passing the connection once it is reported as connected.
 */
namespace ixrinia.Communications
{
    public delegate void ConnectedHandler(Connection connection);
}
