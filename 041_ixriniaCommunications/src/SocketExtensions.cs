namespace ixrinia.Communications
{
    using System;
    using System.Net.Sockets;

    using ixrinia.Utilities;

    /// <summary>
    /// Defines the <see cref="SocketExtensions" />.
    /// </summary>
    public static class SocketExtensions
    {
        /// <summary>
        /// The SetKeepAlive.
        /// </summary>
        /// <param name="socket">The socket<see cref="Socket"/>.</param>
        /// <param name="time">The time<see cref="TimeSpan"/>.</param>
        /// <param name="interval">The interval<see cref="TimeSpan?"/>.</param>
        public static void SetKeepAlive(this Socket socket, TimeSpan time, TimeSpan? interval = null)
        {
            // With no interval given, probes after the first are sent one second apart.
            var t = interval ?? TimeSpan.FromSeconds(1);
            byte[] _keepAlive = MarshalHelper.RawSerialize(new SIO_KEEPALIVE_VALS()
            {
                OnOff = 1,
                KeepAliveTime = (uint)time.TotalMilliseconds,
                KeepAliveInterval = (uint)t.TotalMilliseconds
            });

            // The struct is serialized field by field into the three unsigned 32-bit values that
            // the keep-alive IOControl reads; a TimeSpan of over about 49.7 days does not fit in
            // those milliseconds.
            socket.IOControl(IOControlCode.KeepAliveValues, _keepAlive, null);
        }

        /// <summary>
        /// Defines the <see cref="SIO_KEEPALIVE_VALS" />.
        /// </summary>
        public struct SIO_KEEPALIVE_VALS
        {
            /// <summary>
            /// Defines the OnOff.
            /// </summary>
            public UInt32 OnOff;

            /// <summary>
            /// Defines the KeepAliveTime.
            /// </summary>
            public UInt32 KeepAliveTime;

            /// <summary>
            /// Defines the KeepAliveInterval.
            /// </summary>
            public UInt32 KeepAliveInterval;
        }
    }
}
