/*
 * Delegate reporting a failed connect with a rethrowable captured exception.
 */
using System.Runtime.ExceptionServices;

namespace ixrinia.Communications
{
    public delegate void ConnectFailedHandler(Connection connection, ExceptionDispatchInfo exception);
}
