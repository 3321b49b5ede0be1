/*
 * Factory delegate creating a telnet client from a connection and options.
 */
namespace ixrinia.Communications
{
    public delegate ITelnetClient CreateTelnetClientDelegate(Connection connection, TelnetClientOptions options);
}
