/*
 * Delegate type for a parameterless factory that returns an ITcpClient.
 */
using ixrinia.Communications;

namespace as400recio
{
    public delegate ITcpClient CreateTcpClientDelegate();
}
