/*
 * Declares the asynchronous operations a client runs against a host job identified by its number:
 * reading and posting screens, sending commands, leaving the mode, and fetching messages, record
 * formats and subfile rows, each cancellable.
 */
using ixrinia.Communications;
using System.Threading;
using System.Threading.Tasks;

namespace ixrinia.OpenAccess
{
    //interface for openaccess
    public interface IOpenAccessWebServices
    {
        Connection Connection { get; set; }
        string BaseUrl { get; set; }
        string MakeUrl(string suffix);

        Task<string> GetScreenAsync(string jobNumber, CancellationToken cancellationToken);
        Task<string> PostScreenAsync(string jobNumber, string screenInputXml, CancellationToken cancellationToken);
        Task<string> PostCommandAsync(string jobNumber, string command, CancellationToken cancellationToken);
        Task ExitOpenAccessModeAsync(string jobNumber, CancellationToken cancellationToken);
        /// <summary>
        /// Only this call returns a typed Message; the screen and command calls return raw strings.
        /// </summary>
        Task<Message> GetMessageAsync(string jobNumber, string msgFile, string msgId, CancellationToken cancellationToken);
        /// <summary>
        /// Unlike the other calls, this one takes a relative URL instead of a job number.
        /// </summary>
        Task<string> GetRecordFormatAsync(string relativeUrl, CancellationToken cancelToken);
        Task<string> GetSubfileRowsAsync(string jobNumber, RecordFormat recordFormat, int fromRecord, 
            int recordsToRead, System.Collections.Generic.List<string> hiddenColumnsToPopulate, CancellationToken cancelToken);
    }
}
