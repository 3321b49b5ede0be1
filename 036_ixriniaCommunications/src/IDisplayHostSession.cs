/*
 * Session contract for a display host. On top of the general host session it adds screen, batch,
 * open, close and update events, local and remote connection flags, system-request and file
 * operations, and the sending of keys and strings.
 */
using System;
using System.Threading.Tasks;

namespace ixrinia.Communications
{
    public interface IDisplayHostSession : IHostSession, IDisposable
    {
        event NextScreenHandler NextScreen;

        event BatchStartReachedHandler BatchStartReached;

        event BatchEndReachedHandler BatchEndReached;

        event OpenedHandler Opened;

        event ClosedHandler Closed;

        event UpdateHandler Updated;

        /// <summary>
        /// Hides the base Host property with the display-specific host type.
        /// </summary>
        new IDisplayHost Host { get; }

        bool IsConnectedLocally { get; }

        bool IsConnectedRemotely { get; }

        int Cursor { get; set; }

        uint[] PS { get; }

        ixrinia.Utilities.RegionInfo RegionInfo { get; }

        string BatchFile { get; }

        string ScreenFile { get; }

        void SysReq(SysReqOptions option);

        Task OpenFileAsync(string filename);

        void CloseFile();

        IDisposable BeginSendScope();

        void SendKey(string key);

        void SendKey(ixrinia.Utilities.VirtualKey virtualKey);

        void SendString(string data, bool writeDataToTrace);
    }
}
