/*
 * Base for telnet printer sessions. It sends printer settings to the host during environment
 * negotiation and reports when new print data has arrived. The constructor decides once whether
 * HPT is used: never for a double-byte host code page, otherwise as the connection asks. That
 * single flag then selects the terminal type, which settings are sent and how the data stream is
 * created. OnNewEnvironmentAsync sends each setting as its own packet, awaiting each send in turn.
 * CreateDataStream routes completed buffers to the derived class, and UpdatedAsync reads from the
 * client before reporting, then clearing, the stream's updated flag.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Threading;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;

namespace ixrinia.Communications
{
    public abstract class PrinterRemoteHost : RemoteHost, IPrinterRemoteHost
    {
        #region Format Names

        // environment option markers
        private const char m_chVar = '\u0003';
        private const char m_chVarValue = '\u0001';

        // variables sent from host
        private const string m_szVarDev = "DEVNAME";
        /// <summary>
        /// Variable names are sent verbatim as ASCII after m_chVar.
        /// </summary>
        private const string m_szVarMsgQName = "IBMMSGQNAME";
        private const string m_szVarMsgQLib = "IBMMSGQLIB";
        private const string m_szVarFont = "IBMFONT";
        private const string m_szVarFormFeed = "IBMFORMFEED";
        private const string m_szVarTransform = "IBMTRANSFORM";
        private const string m_szVarMfrTypMdl = "IBMMFRTYPMDL";
        private const string m_szVarIgcFeat = "IBMIGCFEAT";
        private const string m_szVarPprSrc1 = "IBMPPRSRC1";
        private const string m_szVarPprSrc2 = "IBMPPRSRC2";
        private const string m_szVarEnvelope = "IBMENVELOPE";
        private const string m_szVarAscii899 = "IBMASCII899";
        private const string m_szVarWscstName = "IBMWSCSTNAME";
        private const string m_szVarWscstLib = "IBMWSCSTLIB";

        // workstation customization manufacturer type
        private const string m_szWSCST = "*WSCST";

        // igc feature string
        private const string m_szIGC_Japanese = "2424J0";
        /// <summary>
        /// Sent as the value of m_szVarIgcFeat, chosen by host code page near the end of
        /// OnNewEnvironmentAsync.
        /// </summary>
        private const string m_szIGC_SimplifiedChinese = "2424S0";
        private const string m_szIGC_TraditionalChinese = "2424C0";
        private const string m_szIGC_Korean = "2424K0";

        // terminal type
        private const string m_szSbcs_PrinterType = "IBM-3812-1";
        /// <summary>
        /// Returned by GetTerminalType: this one only for a double-byte host page with SCS
        /// printing, the SBCS type otherwise.
        /// </summary>
        private const string m_szDbcs_PrinterType = "IBM-5553-B01";

        #endregion

        /// <summary>
        /// Fixed at construction and the only input to IsHPTPrinting and IsSCSPrinting, so a
        /// session is always exactly one of the two.
        /// </summary>
        private readonly bool m_UsePrinterHPT;

        /// <summary>
        /// Kept so CreateDataStream can pass it to P5250DataStream.
        /// </summary>
        protected readonly ILoggerFactory m_LoggerFactory;

        protected readonly ILogger m_PrinterLogger;

        /// <summary>
        /// Receives each buffer, with its length, that P5250DataStream reports through
        /// BufferComplete. The handler is attached in CreateDataStream.
        /// </summary>
        protected abstract void OnBufferComplete(byte[] buffer, int iLen);

        protected PrinterRemoteHost(Connection connection, ILoggerFactory loggerFactory, CreateTelnetClientDelegate createTelnetClient) 
            : base(connection, loggerFactory, createTelnetClient)
        {
            m_LoggerFactory = loggerFactory;
            m_PrinterLogger = loggerFactory.CreateLogger(LogCategory.ScsPrinter);

            // A double-byte host code page forces SCS and ignores the connection's UsePrinterHPT
            // setting.
            if (CodePage.IsDbcsECP((int)connection.RegionInfo.HostCodePage))
            {
                m_UsePrinterHPT = false;
            }
            else
            {
                m_UsePrinterHPT = connection.UsePrinterHPT;
            }
        }

        public bool IsSCSPrinting()
        {
            return !IsHPTPrinting();
        }

        public bool IsHPTPrinting()
        {
            return m_UsePrinterHPT;
        }

        protected override StatusIndicators GetDataStreamStatus()
        {
            return StatusIndicators.None;
        }

        #region IPrinterRemoteHost

        public Task<bool> UpdatedAsync(CancellationToken cancellationToken)
        {
            // Before the handler exists, returns a completed false instead of throwing. Once it
            // exists, its exceptions reach the caller.
            return InternalAsyncHandler?.UpdatedAsync(cancellationToken) ?? Task.FromResult(false);
        }

        #endregion

        /// <summary>
        /// Packets go out in a fixed order: device, message queue name and library, font, form feed
        /// and transform. Then, for HPT only, make and model, WSCST name and library, both paper
        /// sources, envelope, 899 support and the IGC feature. Cancelling part-way leaves the
        /// earlier packets already sent.
        /// </summary>
        protected override async Task OnNewEnvironmentAsync(ITelnetClient telnetClient, string passwordHash, CancellationToken cancellationToken)
        {
            var szDev = $"{m_chVar}{m_szVarDev}{m_chVarValue}{Client.DeviceName}";
            await telnetClient.SendDataAsync(Encoding.ASCII.GetBytes(szDev), cancellationToken);
            m_PrinterLogger.Info("ProcessCmd, DeviceName {0}", telnetClient.DeviceName);

            // message queue name
            var szqname = $"{m_chVar}{m_szVarMsgQName}{m_chVarValue}{telnetClient.Connection.PrinterMessageQueueName}";
            await telnetClient.SendDataAsync(Encoding.ASCII.GetBytes(szqname), cancellationToken);
            m_PrinterLogger.Info("ProcessCmd, MSGQName {0}", telnetClient.Connection.PrinterMessageQueueName);

            // message queue library
            var szqlib = $"{m_chVar}{m_szVarMsgQLib}{m_chVarValue}{telnetClient.Connection.PrinterMessageQueueLibrary}";
            m_PrinterLogger.Info("ProcessCmd, MSGQLib {0}", telnetClient.Connection.PrinterMessageQueueLibrary);
            await telnetClient.SendDataAsync(Encoding.ASCII.GetBytes(szqlib), cancellationToken);

            string szfont = null;
            if (IsSCSPrinting())
            {
                if (CodePage.IsDbcsECP((int)this.HostPage))
                {
                    // FONT not required for DBCS SCS
                    szfont = $"{m_chVar}{m_szVarFont}";
                    m_PrinterLogger.Info("ProcessCmd, Font ");
                }
                else
                {
                    // Zero or a negative size falls back to 9, so 0 sends "9" and 12 sends "12".
                    // SCS reads PrinterSCSFontSize, while HPT reads PrinterFontSize.
                    var font = telnetClient.Connection.PrinterSCSFontSize > 0 ? telnetClient.Connection.PrinterSCSFontSize : 9;
                    szfont = $"{m_chVar}{m_szVarFont}{m_chVarValue}{font}";
                    m_PrinterLogger.Info("ProcessCmd, Font {0}", font);
                }
            }
            else
            {
                var font = telnetClient.Connection.PrinterFontSize > 0 ? telnetClient.Connection.PrinterFontSize : 9;
                szfont = $"{m_chVar}{m_szVarFont}{m_chVarValue}{font}";
                m_PrinterLogger.Info("ProcessCmd, Font {0}", font);
            }
            await telnetClient.SendDataAsync(Encoding.ASCII.GetBytes(szfont), cancellationToken);

            string szfeed;
            // Continuous maps to "C", Uncut to "U", and any other value to "A".
            switch (telnetClient.Connection.PrinterFormFeed)
            {
                case PrinterFormFeeds.Continuous:
                    szfeed = "C";
                    break;
                case PrinterFormFeeds.Uncut:
                    szfeed = "U";
                    break;
                default:
                    szfeed = "A";
                    break;
            }

            string szform = null;
            if (IsSCSPrinting())
            {
                if (CodePage.IsDbcsECP((int)this.HostPage))
                {
                    // FORMFEED value not required for DBCS SCS
                    szform = $"{m_chVar}{m_szVarFormFeed}{m_chVarValue}";
                    m_PrinterLogger.Info("ProcessCmd, FormFeed ");
                }
                else
                {
                    szform = $"{m_chVar}{m_szVarFormFeed}{m_chVarValue}{szfeed}";
                    m_PrinterLogger.Info("ProcessCmd, FormFeed {0}", szfeed);
                }
            }
            else
            {
                szform = $"{m_chVar}{m_szVarFormFeed}{m_chVarValue}{szfeed}";
                m_PrinterLogger.Info("ProcessCmd, FormFeed {0}", szfeed);
            }
            await telnetClient.SendDataAsync(Encoding.ASCII.GetBytes(szform), cancellationToken);

            // szT is "1" for HPT and "2" otherwise. It is only sent for HPT, but it is logged in
            // both cases.
            string szT = IsHPTPrinting() ? "1" : "2";
            string sztrans;
            if (IsSCSPrinting())
            {
                // HOST PRINT TRANS not required for SCS
                sztrans = $"{m_chVar}{m_szVarTransform}";
            }
            else
            {
                sztrans = $"{m_chVar}{m_szVarTransform}{m_chVarValue}{szT}";
            }
            m_PrinterLogger.Info("ProcessCmd, HostPrintTransform {0}", szT);
            await telnetClient.SendDataAsync(Encoding.ASCII.GetBytes(sztrans), cancellationToken);

            // Every packet from here on is sent only when HPT is in use.
            if (IsHPTPrinting())
            {
                // send make model only if HPT enabled
                {
                    // MFGRTYPMDL required only for HPT
                    var szmake = $"{m_chVar}{m_szVarMfrTypMdl}{m_chVarValue}{telnetClient.Connection.PrinterManufacturerMakeModel}";
                    m_PrinterLogger.Info("ProcessCmd, MfrTypMdl {0}",
                        telnetClient.Connection.PrinterManufacturerMakeModel);
                    await telnetClient.SendDataAsync(Encoding.ASCII.GetBytes(szmake), cancellationToken);
                }

                // send workstation customization name and library only if WSCST
                if (string.CompareOrdinal(telnetClient.Connection.PrinterManufacturerMakeModel, m_szWSCST) == 0)
                {
                    // WSCSTNAME required only when HPT Manufacturer Type is *WSCST
                    var szWSCSTName = $"{m_chVar}{m_szVarWscstName}{m_chVarValue}{telnetClient.Connection.PrinterWorkstationCustomizationName}";
                    m_PrinterLogger.Info("ProcessCmd, WSCSTName {0}",
                        telnetClient.Connection.PrinterWorkstationCustomizationName);
                    await telnetClient.SendDataAsync(Encoding.ASCII.GetBytes(szWSCSTName), cancellationToken);

                    // WSCSTLIB required only when HPT Manufacturer Type is *WSCST
                    var szWSCSTLib = $"{m_chVar}{m_szVarWscstLib}{m_chVarValue}{telnetClient.Connection.PrinterWorkstationCustomizationLibrary}";
                    m_PrinterLogger.Info("ProcessCmd, WSCSTLib {0}",
                        telnetClient.Connection.PrinterWorkstationCustomizationLibrary);
                    await telnetClient.SendDataAsync(Encoding.ASCII.GetBytes(szWSCSTLib), cancellationToken);
                }

                // paper source 1
                string szppr1;
                // The value is encoded in one of three forms. 255 sends two 0xFF characters after
                // the marker. Values 0 to 3 send 0x02 followed by the value, so 1 gives 0x02 0x01.
                // Any other value is sent as a single character, so 10 gives 0x0A.
                var bPpr1 = (byte)telnetClient.Connection.PrinterPaperSource1;
                if (bPpr1 == 255)
                {
                    szppr1 = $"{m_chVar}{m_szVarPprSrc1}{m_chVarValue}{(char) 255}{(char) bPpr1}";
                }
                else if (bPpr1 <= 3)
                {
                    szppr1 = $"{m_chVar}{m_szVarPprSrc1}{m_chVarValue}{(char) 2}{(char) bPpr1}";
                }
                else
                {
                    szppr1 = $"{m_chVar}{m_szVarPprSrc1}{m_chVarValue}{(char) bPpr1}";
                }
                m_PrinterLogger.Info("ProcessCmd, PaperSource1 0x{0:X}", bPpr1);
                // Latin-1 keeps each character as one byte, so the 0xFF bytes and source values
                // of 128 or more reach the host as built.
                await telnetClient.SendDataAsync(Encoding.GetEncoding("iso-8859-1").GetBytes(szppr1), cancellationToken);

                // paper source 2
                string szppr2;
                // Same three-way encoding as paper source 1.
                var bPpr2 = (byte)telnetClient.Connection.PrinterPaperSource2;
                if (bPpr2 == 255)
                {
                    szppr2 = $"{m_chVar}{m_szVarPprSrc2}{m_chVarValue}{(char) 255}{(char) bPpr2}";
                }
                else if (bPpr2 <= 3)
                {
                    szppr2 = $"{m_chVar}{m_szVarPprSrc2}{m_chVarValue}{(char) 2}{(char) bPpr2}";
                }
                else
                {
                    szppr2 = $"{m_chVar}{m_szVarPprSrc2}{m_chVarValue}{(char) bPpr2}";
                }
                m_PrinterLogger.Info("ProcessCmd, PaperSource2 0x{0:X}", bPpr2);
                await telnetClient.SendDataAsync(Encoding.GetEncoding("iso-8859-1").GetBytes(szppr2), cancellationToken);

                // envelope
                string szenv;
                // Same three-way encoding as the paper sources, again sent as Latin-1 so the high
                // byte values survive.
                var bEnv = (byte)telnetClient.Connection.PrinterEnvelope;
                if (bEnv == 255)
                {
                    szenv = $"{m_chVar}{m_szVarEnvelope}{m_chVarValue}{(char) 255}{(char) bEnv}";
                }
                else if (bEnv <= 3)
                {
                    szenv = $"{m_chVar}{m_szVarEnvelope}{m_chVarValue}{(char) 2}{(char) bEnv}";
                }
                else
                {
                    szenv = $"{m_chVar}{m_szVarEnvelope}{m_chVarValue}{(char) bEnv}";
                }
                m_PrinterLogger.Info("ProcessCmd, Envelope 0x{0:X}", bEnv);
                await telnetClient.SendDataAsync(Encoding.GetEncoding("iso-8859-1").GetBytes(szenv), cancellationToken);

                // 899 support
                var ascii899 = telnetClient.Connection.PrinterCodePage899Support ? "1" : "2";
                var szastrdarg = $"{m_chVar}{m_szVarAscii899}{m_chVarValue}{ascii899}";
                m_PrinterLogger.Info("ProcessCmd, Ascii899 {0}", ascii899);
                await telnetClient.SendDataAsync(Encoding.ASCII.GetBytes(szastrdarg), cancellationToken);

                string szigcarg;
                // Only the listed host code pages send an IGC packet; any other page sends none.
                // For example, 930 selects m_szIGC_Japanese and 933 selects m_szIGC_Korean.
                switch (this.HostPage)
                {
                    case 290:
                    case 930:
                    case 939:
                    case 1027:
                        szigcarg = m_szIGC_Japanese;
                        break;
                    case 833:
                    case 933:
                    case 1364:
                        szigcarg = m_szIGC_Korean;
                        break;
                    case 836:
                    case 935:
                        szigcarg = m_szIGC_SimplifiedChinese;
                        break;
                    case 937:
                        szigcarg = m_szIGC_TraditionalChinese;
                        break;
                    default:
                        szigcarg = null;
                        break;
                }
                if (szigcarg != null)
                {
                    var szigc = $"{m_chVar}{m_szVarIgcFeat}{m_chVarValue}{szigcarg}";
                    m_PrinterLogger.Info("ProcessCmd, IGCFeature {0}", szigcarg);
                    await telnetClient.SendDataAsync(Encoding.ASCII.GetBytes(szigc), cancellationToken);
                }
            }
        }

        protected override string GetTerminalType()
        {
            // check for DBCS and SCS printing
            if (CodePage.IsDbcsECP((int)this.HostPage) && IsSCSPrinting())
            {
                return m_szDbcs_PrinterType;
            }

            // default back to SBCS type
            return m_szSbcs_PrinterType;
        }

        protected override HostDataStreamBase CreateDataStream()
        {
            // Only Printer5250 devices get a stream. For any other device type this returns null,
            // and UpdatedAsync then throws NotActive.
            if (ConnectionDevices.Printer5250 == Connection.DeviceType)
            {
                var printer = new P5250DataStream(Client, m_LoggerFactory, IsHPTPrinting());
                // Without this subscription, completed print buffers would never reach the derived
                // class.
                printer.BufferComplete += OnBufferComplete;
                return printer;
            }

            return null;
        }

        protected override InternalAsync CreateInternalAsyncHandler(ITelnetClient client, HostDataStreamBase dataStream)
        {
            return new InternalPrinterAsync(client, dataStream);
        }

        /// <summary>
        /// The cast holds because CreateInternalAsyncHandler returns an InternalPrinterAsync. A
        /// subclass that overrides it with another handler type would make this property throw.
        /// </summary>
        protected new InternalPrinterAsync InternalAsyncHandler => (InternalPrinterAsync) base.InternalAsyncHandler;

        protected class InternalPrinterAsync : InternalAsync
        {
            public InternalPrinterAsync(ITelnetClient client, HostDataStreamBase dataStream) 
                : base(client, dataStream)
            {
            }

            /// <summary>
            /// Reads once from the client, then reports whether the SCS stream was updated. The
            /// flag is cleared before returning true, so each update is reported once.
            /// </summary>
            public async Task<bool> UpdatedAsync(CancellationToken cancellationToken)
            {
                if (DataStream == null)
                {
                    throw new HostException(HostError.NotActive);
                }

                // ConfigureAwait(false) lets the rest of the method run on any thread after the
                // read.
                var ok = await Client.ReadAsync(cancellationToken).ConfigureAwait(false);
                if (!ok)
                {
                    throw new HostException(HostError.RdError);
                }

                // This cast relies on CreateDataStream, which only ever creates a P5250DataStream.
                var printStream = (P5250DataStream)DataStream;
                if (printStream.isSCSUpdated())
                {
                    printStream.setSCSUpdated(false);
                    return true;
                }

                return false;
            }
        }
    }
}
