/*
 * Factory delegate building a host data stream for a device and a telnet client.
 */
namespace ixrinia.Communications
{
    public delegate HostDataStream CreateDataStreamDelegate(ConnectionDevices connectionDevice, ITelnetClient telnetClient);
}
