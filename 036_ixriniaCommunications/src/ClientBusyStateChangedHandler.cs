/*
 * Delegate reporting a change of the client busy state as a boolean.
 */
namespace ixrinia.Communications
{
    public delegate void ClientBusyStateChangedHandler(bool busy);
}
