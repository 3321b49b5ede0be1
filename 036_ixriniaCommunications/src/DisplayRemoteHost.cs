/*
 * Drives a display session on top of RemoteHost. By default the data stream is a 5250 stream built
 * by HostDataStreamFactory or an IBM3270DataStream, chosen by Connection.DeviceType. Screen reads,
 * cursor access and key sends all go through ActiveDataStream, which throws
 * HostException(NotConnected) while no stream exists. Outgoing input flows from SendString through
 * EnumerateSendString into SendKey, which turns mnemonics into key indexes via s_KeyIndexes and
 * types other text one character at a time. UpdatedAsync waits on the InternalDisplayAsync handler
 * and saves each update's Status, which ScreenData then reports. During telnet negotiation
 * OnNewEnvironmentAsync sends the sign-on and device variables.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;

namespace ixrinia.Communications
{
    /// <summary>
    /// A display session on a remote host: the telnet client carries the data stream (5250 or
    /// 3270) that keeps the screen; keys and strings go to the data stream, which answers the
    /// host.
    /// </summary>
    public class DisplayRemoteHost : RemoteHost, IDisplayHost
    {
        // New environment option markers.
        private const char m_chVar = '\u0000';
        /// <summary>
        /// OnNewEnvironmentAsync writes each variable as marker, name, m_chValue, value. USER is
        /// the only one introduced with m_chVar; the rest use m_chUserVar.
        /// </summary>
        private const char m_chValue = '\u0001';
        private const char m_chUserVar = '\u0003';

        /// <summary>
        /// Key mnemonics (as in KeyTable) and the data stream key index each one presses.
        /// </summary>
        private static readonly Dictionary<string, int> s_KeyIndexes = new Dictionary<string, int>
        {
            { "@B", HostDataStream.KC_BACKTAB }, { "@C", HostDataStream.KC_CLEAR }, { "@D", HostDataStream.KC_DELETE },
            { "@E", HostDataStream.KC_ENTER }, { "@S@E", HostDataStream.KC_ENTER }, { "@F", HostDataStream.KC_ERASEEOF },
            { "@H", HostDataStream.KC_HELP }, { "@I", HostDataStream.KC_INSERT }, { "@L", HostDataStream.KC_LEFT },
            { "@N", HostDataStream.KC_NEWLINE }, { "@0", HostDataStream.KC_HOME }, { "@q", HostDataStream.KC_END },
            { "@R", HostDataStream.KC_RESET }, { "@T", HostDataStream.KC_TAB }, { "@U", HostDataStream.KC_UP },
            { "@V", HostDataStream.KC_DOWN }, { "@Z", HostDataStream.KC_RIGHT }, { "@<", HostDataStream.KC_BACKSPACE },
            { "@u", HostDataStream.KC_ROLLDOWN }, { "@v", HostDataStream.KC_ROLLUP }, { "@P", HostDataStream.KC_PRTSCRN },
            { "@x", HostDataStream.KC_PA1 }, { "@y", HostDataStream.KC_PA2 }, { "@z", HostDataStream.KC_PA3 },
            { "@A@E", HostDataStream.KC_FIELDEXIT }, { "@A@F", HostDataStream.KC_ERASEINP }, { "@A@H", HostDataStream.KC_SYSREQ },
            { "@A@Q", HostDataStream.KC_ATTN }, { "@A@C", HostDataStream.KC_TESTREQ }, { "@A@<", HostDataStream.KC_RECBACKSPACE },
            { "@A@-", HostDataStream.KC_FIELDMINUS }, { "@A@+", HostDataStream.KC_FIELDPLUS }, { "@S@R", HostDataStream.KC_FIELDMARK },
            { "@S@x", HostDataStream.KC_DUP },
            { "@1", HostDataStream.KC_PF1 }, { "@2", HostDataStream.KC_PF2 }, { "@3", HostDataStream.KC_PF3 },
            { "@4", HostDataStream.KC_PF4 }, { "@5", HostDataStream.KC_PF5 }, { "@6", HostDataStream.KC_PF6 },
            { "@7", HostDataStream.KC_PF7 }, { "@8", HostDataStream.KC_PF8 }, { "@9", HostDataStream.KC_PF9 },
            { "@a", HostDataStream.KC_PF10 }, { "@b", HostDataStream.KC_PF11 }, { "@c", HostDataStream.KC_PF12 },
            { "@d", HostDataStream.KC_PF13 }, { "@e", HostDataStream.KC_PF14 }, { "@f", HostDataStream.KC_PF15 },
            { "@g", HostDataStream.KC_PF16 }, { "@h", HostDataStream.KC_PF17 }, { "@i", HostDataStream.KC_PF18 },
            { "@j", HostDataStream.KC_PF19 }, { "@k", HostDataStream.KC_PF20 }, { "@l", HostDataStream.KC_PF21 },
            { "@m", HostDataStream.KC_PF22 }, { "@n", HostDataStream.KC_PF23 }, { "@o", HostDataStream.KC_PF24 },
        };

        /// <summary>
        /// m_LoggerFactory is handed to the data streams that CreateDefaultDataStream builds.
        /// m_DataStreamLogger traces sent keys, sent strings and the device name.
        /// </summary>
        private readonly ILoggerFactory m_LoggerFactory;
        private readonly ILogger m_DataStreamLogger;
        private readonly CreateDataStreamDelegate m_CreateDataStream;

        /// <summary>
        /// NullLoggerFactory.Instance turns logging off.
        /// </summary>
        public DisplayRemoteHost(Connection connection)
            : this(connection, NullLoggerFactory.Instance)
        {
        }

        /// <summary>
        /// The telnet client factory captures loggerFactory, and the null data stream delegate
        /// selects CreateDefaultDataStream.
        /// </summary>
        public DisplayRemoteHost(Connection connection, ILoggerFactory loggerFactory)
            : this(connection, loggerFactory, (hostConnection, options) => new TelnetClient(hostConnection, loggerFactory, options), null)
        {
        }

        /// <summary>
        /// A null createDataStream makes the 5250 stream through HostDataStreamFactory and the
        /// 3270 stream directly.
        /// </summary>
        public DisplayRemoteHost(Connection connection, ILoggerFactory loggerFactory, CreateTelnetClientDelegate createTelnetClient, CreateDataStreamDelegate createDataStream)
            : base(connection, loggerFactory, createTelnetClient)
        {
            m_LoggerFactory = loggerFactory;
            m_DataStreamLogger = loggerFactory.CreateLogger(LogCategory.DataStream);
            // The delegate is only invoked later, by CreateDataStream, with Connection.DeviceType
            // and Client.
            m_CreateDataStream = createDataStream ?? CreateDefaultDataStream;
        }

        /// <summary>
        /// A null base stream stays null. Any base stream that is not a HostDataStream makes the
        /// cast throw InvalidCastException.
        /// </summary>
        public new HostDataStream DataStream => (HostDataStream)base.DataStream;

        /// <summary>
        /// Reads 0 while there is no telnet client.
        /// </summary>
        public int Columns => Client?.Columns ?? 0;

        public int Rows => Client?.Rows ?? 0;

        /// <summary>
        /// Like Cursor, this throws HostException(NotConnected) through ActiveDataStream when no
        /// stream exists.
        /// </summary>
        public uint[] PS => ActiveDataStream.getPS();

        public int Cursor
        {
            get => ActiveDataStream.getCursor();
            set => ActiveDataStream.setCursor(value);
        }

        public bool NonBusyKeySent => Client?.NonBusyKeySent ?? false;

        public RegionInfo RegionInfo => Connection.RegionInfo;

        /// <summary>
        /// A copy of the current screen: presentation space, field table, cursor and home
        /// position, marked as read from the host.
        /// </summary>
        public HostScreenData ScreenData
        {
            get
            {
                // Reads the stream once so every part of the snapshot comes from the same stream
                // object. Status is the value last saved by UpdatedAsync.
                var dataStream = ActiveDataStream;
                var presentationSpace = new PresentationSpace(Columns, Rows, dataStream.getPS());
                var screenData = new HostScreenData(presentationSpace, dataStream.FieldFormatTable, RegionInfo,
                    dataStream.getErrorLine(), dataStream.getCursor(), dataStream.getMasterICaddr());
                return new HostScreenData.Builder(screenData) { IsFromHost = true, Status = Status }.Build();
            }
        }

        public IDisposable BeginSendScope() => ActiveDataStream.BeginSendScope();

        /// <summary>
        /// Both the presentation space flag and the operator information area flag are cleared on
        /// the same stream.
        /// </summary>
        public void ClearUpdate()
        {
            var dataStream = ActiveDataStream;
            dataStream.clearPSUpdated();
            dataStream.clearOIAUpdated();
        }

        /// <summary>
        /// Waits for the next change of the screen or its status; a closed connection raises a
        /// HostDisconnectException.
        /// </summary>
        public async Task<HostDataStreamUpdate> UpdatedAsync(CancellationToken cancellationToken)
        {
            // Throws HostException(NotActive) while no async handler exists. A closed connection
            // surfaces from the handler as HostDisconnectException.
            var handler = InternalAsyncHandler ?? throw new HostException(HostError.NotActive);
            var update = await handler.UpdatedAsync(cancellationToken).ConfigureAwait(false);
            // Saving Status before returning lets ScreenData, read right after, report this
            // update's status.
            Status = update.Status;
            return update;
        }

        /// <summary>
        /// Sends one key mnemonic ("@E", "@A@E", "@@" for a literal '@'), or types the text.
        /// </summary>
        public void SendKey(string key)
        {
            var dataStream = ActiveDataStream;
            // Only strings of two or more characters that start with '@' and are not "@@" count as
            // a mnemonic. SendKey does not split input: "ab@E" types all four characters, while a
            // lone "@" is typed as text.
            if (key.Length > 1 && key[0] == '@' && key != "@@")
            {
                m_DataStreamLogger.Info("--- Sending Key \"{0}\"", key);
                // Mnemonics not in the table, such as "@A" on its own, are still sent, as
                // KC_UNDEFINED; key presses carry '\0' as their character.
                dataStream.sendKey('\0', s_KeyIndexes.TryGetValue(key, out var keyIndex) ? keyIndex : HostDataStream.KC_UNDEFINED);
                return;
            }

            foreach (var character in key == "@@" ? "@" : key)
            {
                dataStream.sendKey(character, HostDataStream.KC_TEXT);
            }
        }

        public void SendString(string data, bool writeDataToTrace)
        {
            // Each part is traced either as its text or, when writeDataToTrace is false, as
            // "hidden data", so values such as passwords stay out of the log.
            foreach (var (text, index, start) in EnumerateSendString(data))
            {
                if (writeDataToTrace)
                {
                    m_DataStreamLogger.Info("--- Sending \"{0}\"", text);
                }
                else
                {
                    m_DataStreamLogger.Info("--- Sending hidden data");
                }

                // Parts can have empty text, for example when "@@" opens the string or follows a
                // mnemonic.
                if (text.Length > 0)
                {
                    SendKey(text);
                }
                // The escaped '@' is typed after the text run it ended, which keeps the order of
                // the input.
                if (start)
                {
                    SendKey("@@");
                }
            }
        }

        /// <summary>
        /// Splits a send string into its parts: runs of text and key mnemonics ("@X", or
        /// "@A@X"/"@S@X" with the alt and shift prefixes), each with its index in the string. A
        /// run ended by "@@" (an escaped '@') comes with start set, and the caller sends "@@"
        /// after it.
        /// </summary>
        public static IEnumerable<(string text, int index, bool start)> EnumerateSendString(string data)
        {
            // Worked example: "ab@@c@Ed@A@E" yields ("ab",0,true), ("c",4,false), ("@E",5,false),
            // ("d",7,false), ("@A@E",8,false). SendString therefore types "ab@c", presses Enter,
            // types "d" and presses Field Exit.
            var text = new StringBuilder();
            int textIndex = 0;
            int i = 0;
            while (i < data.Length)
            {
                // An '@' in the last position has no key letter after it and is kept as text: "x@"
                // yields ("x@",0,false).
                if (data[i] != '@' || i + 1 >= data.Length)
                {
                    if (text.Length == 0)
                    {
                        textIndex = i;
                    }
                    text.Append(data[i++]);
                    continue;
                }

                if (data[i + 1] == '@')
                {
                    // With no pending text, the index is the position of the "@@" itself; "@@"
                    // alone yields ("",0,true).
                    yield return (text.ToString(), text.Length == 0 ? i : textIndex, true);
                    text.Clear();
                    i += 2;
                    continue;
                }

                if (text.Length > 0)
                {
                    yield return (text.ToString(), textIndex, false);
                    text.Clear();
                }

                // The four-character prefix form needs all four characters present. For "@A@" the
                // test fails, so "@A" is yielded with length 2 and the final '@' becomes text at
                // index 2.
                int length = (data[i + 1] == 'A' || data[i + 1] == 'S') && i + 3 < data.Length && data[i + 2] == '@' ? 4 : 2;
                yield return (data.Substring(i, length), i, false);
                i += length;
            }

            if (text.Length > 0)
            {
                yield return (text.ToString(), textIndex, false);
            }
        }

        protected override Task OnNewEnvironmentAsync(ITelnetClient telnetClient, string passwordSeed, CancellationToken cancellationToken)
        {
            var connection = telnetClient.Connection;
            var environment = new StringBuilder();
            // Sign-on needs both AutoSignon and a non-empty Username; otherwise empty user and
            // password values are sent.
            bool signOn = connection.AutoSignon && !string.IsNullOrEmpty(connection.Username);

            // Automatic sign-on sends the user and password; the password is then in clear text,
            // so no seed is sent back. Without it the host's seed is returned and both are empty.
            environment.Append(m_chVar).Append("USER").Append(m_chValue).Append(signOn ? connection.Username : string.Empty);
            if (!signOn)
            {
                environment.Append(m_chUserVar).Append("IBMRSEED").Append(passwordSeed);
            }
            environment.Append(m_chUserVar).Append("IBMSUBSPW").Append(m_chValue).Append(signOn ? connection.Password : string.Empty);
            environment.Append(m_chUserVar).Append("DEVNAME").Append(m_chValue).Append(telnetClient.DeviceName);
            environment.Append(m_chUserVar).Append("KBDTYPE").Append(m_chValue).Append("USB");
            environment.Append(m_chUserVar).Append("CHARSET").Append(m_chValue).Append("697");
            environment.Append(m_chUserVar).Append("CODEPAGE").Append(m_chValue).Append(telnetClient.HostCodePage);

            m_DataStreamLogger.Info("ProcessCmd, DeviceName {0}", telnetClient.DeviceName);
            // Encoding.ASCII replaces any non-ASCII character in the user name, password or device
            // name with '?'.
            return telnetClient.SendDataAsync(Encoding.ASCII.GetBytes(environment.ToString()), cancellationToken);
        }

        /// <summary>
        /// The data stream answers with its terminal type (screen size and code page decide).
        /// </summary>
        protected override string GetTerminalType() => ActiveDataStream.getTerminalType();

        protected override StatusIndicators GetDataStreamStatus()
        {
            // Unlike ActiveDataStream, this returns StatusIndicators.None instead of throwing when
            // there is no stream.
            return DataStream?.getStatusIndicators() ?? StatusIndicators.None;
        }

        protected override HostDataStreamBase CreateDataStream()
        {
            return m_CreateDataStream(Connection.DeviceType, Client);
        }

        private HostDataStream CreateDefaultDataStream(ConnectionDevices device, ITelnetClient client)
        {
            // Only Display5250 and Display3270 get a default stream; every other device type gets
            // null.
            switch (device)
            {
                case ConnectionDevices.Display5250:
                    return HostDataStreamFactory.Create(client, m_LoggerFactory);
                case ConnectionDevices.Display3270:
                    return new IBM3270DataStream(client, m_LoggerFactory);
            }
            return null;
        }

        protected override InternalAsync CreateInternalAsyncHandler(ITelnetClient client, HostDataStreamBase dataStream)
        {
            // UpdatedAsync reads this handler through the cast in the InternalAsyncHandler
            // property below.
            return new InternalDisplayAsync(client, dataStream);
        }

        protected new InternalDisplayAsync InternalAsyncHandler => (InternalDisplayAsync)base.InternalAsyncHandler;

        private HostDataStream ActiveDataStream => DataStream ?? throw new HostException(HostErrorCode.NotConnected);

        protected class InternalDisplayAsync : InternalAsync
        {
            public InternalDisplayAsync(ITelnetClient client, HostDataStreamBase dataStream)
                : base(client, dataStream)
            {
            }

            public async Task<HostDataStreamUpdate> UpdatedAsync(CancellationToken cancellationToken)
            {
                // A null update from ReadUpdateAsync is taken as a closed connection and becomes
                // HostDisconnectException.
                var update = await ((HostDataStream)DataStream).ReadUpdateAsync(cancellationToken).ConfigureAwait(false);
                return update ?? throw new HostDisconnectException();
            }
        }
    }
}
