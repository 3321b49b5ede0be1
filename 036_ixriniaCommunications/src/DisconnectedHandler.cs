/*
 * Delegate reporting a disconnect with the connection and a captured exception.
 */
using System.Runtime.ExceptionServices;

namespace ixrinia.Communications
{
    public delegate void DisconnectedHandler(Connection connection, ExceptionDispatchInfo exception);
}
