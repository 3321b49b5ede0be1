/*
 * Declares the terminal-type query and the telnet-command callbacks. The command callback receives
 * command, option and sub-option bytes plus an iterator and a length, and the async form adds a
 * cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;
using ixrinia.Utilities;

namespace ixrinia.Communications
{
    #region delegates

    public delegate string TerminalTypeHandler();
    public delegate void ProcessTelnetCommand(byte command, byte option, byte subOption, BufferIterator<byte> iterator, int length);
    public delegate Task ProcessTelnetCommandAsync(byte command, byte option, byte subOption, BufferIterator<byte> iterator, int length, CancellationToken cancellationToken);

    #endregion
}
