/*
 * Declares reader callbacks: a buffer with a completion flag, in blocking and async forms, and a
 * message processor that returns a SenseErrorCode, where Proper is 0.
 */
using System.Threading;
using System.Threading.Tasks;

namespace ixrinia.Communications
{
    #region reader

    public delegate void ProcessData(byte[] buffer, bool complete);

    public delegate Task ProcessDataAsync(byte[] buffer, bool complete, CancellationToken cancellationToken);

    public delegate SenseErrorCode ProcessMessageDelegate(S5250DataStreamHeader workHeader, byte[] workBody);

    #endregion
}
