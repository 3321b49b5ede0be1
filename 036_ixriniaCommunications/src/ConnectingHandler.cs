/*
 * Delegate passing the connection when a connect attempt begins.
 */
namespace ixrinia.Communications
{
    public delegate void ConnectingHandler(Connection connection);
}
