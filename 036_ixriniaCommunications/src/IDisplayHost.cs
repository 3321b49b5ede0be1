/*
 * Contract for a host display: screen rows and columns, a PS array of uint values, cursor, region
 * and screen data, sending keys and strings, a send scope, and an awaitable next update.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ixrinia.Communications
{
    public interface IDisplayHost : IHost, IDisposable
    {
        int Columns { get; }

        int Rows { get; }

        uint[] PS { get; }

        int Cursor { get; set; }

        bool NonBusyKeySent { get; }

        ixrinia.Utilities.RegionInfo RegionInfo { get; }

        HostScreenData ScreenData { get; }

        IDisposable BeginSendScope();

        void SendKey(string key);

        void SendString(string data, bool writeDataToTrace);

        void ClearUpdate();

        Task<HostDataStreamUpdate> UpdatedAsync(CancellationToken cancellationToken);
    }
}
