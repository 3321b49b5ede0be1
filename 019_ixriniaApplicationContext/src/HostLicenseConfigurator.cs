/*
 * Sets up a licensed program on an IBM i host over a remote-command connection, then adds license
 * keys for the features whose counts or keys have been set. Callers fill the serial, processor and
 * per-feature count, key and expiry fields through the accessor pairs, then call setLicense.
 * setLicense connects once, runs a fixed sequence of CL commands and host API program calls, and
 * returns false on any exception. Each API parameter is encoded with the host code page recorded
 * at connect time and sent through the dispatcher-run Rpc, so Connect must succeed before any call
 * helper runs. Progress and host messages build up in one status string that getStatus returns.
 */
using ixrinia.Communications;
using ixrinia.Utilities;
using System;
using System.Net.Sockets;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace ixrinia.ApplicationContext
{

    /// <summary>
    /// Holds the license settings between the setters and setLicense. Every remote step reads the
    /// shared m_Rpc and m_sHostPage fields, so one instance drives one setLicense run at a time.
    /// </summary>
    public class HostLicenseConfigurator
    {
        /// <summary>
        /// An 8-byte key/length header that precedes each variable-length record in CHGOBJINFO.
        /// Pack = 1 keeps the two 4-byte arrays next to each other with no padding.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 8)]
        public struct VARLENREC
        {
            /// <summary>
            /// Record key as a 4-byte big-endian integer; callQLICOBJD sets only the last byte, for
            /// example 0,0,0,13.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] key;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] length;
        }

        /// <summary>
        /// Byte image of the object-information parameter that callQLICOBJD serialises. The size
        /// adds up as 4 (numkey) + 8+4 (product ID record) + 8+4 (load ID record) + 8+13 (licensed
        /// program record) = 49, matching Size = 49.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 49)]
        public struct CHGOBJINFO
        {
            /// <summary>
            /// Number of records that follow, big-endian; callQLICOBJD sets 3 for the three
            /// header/data pairs below.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] numkey;
            /// <summary>
            /// Header for prdid; its length field must match the 4-byte prdid array.
            /// </summary>
            public VARLENREC prdid_rec;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] prdid;
            /// <summary>
            /// Header for prdlodid, also declaring 4 bytes.
            /// </summary>
            public VARLENREC prdlodid_rec;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] prdlodid;
            /// <summary>
            /// Header for licprog; declares 13 bytes, the encoded length of PRODID + VERSION (7 + 6
            /// characters).
            /// </summary>
            public VARLENREC licprog_rec;
            /// <summary>
            /// Holds PRODID followed by VERSION; ByValArray with SizeConst 13 expects exactly 13
            /// encoded bytes here.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 13)]
            public byte[] licprog;
        }

        /// <summary>
        /// Library name padded to 10 characters, so PRODDFN + LIBRARY forms the 20-character
        /// qualified name that the QSZ and QLICOBJD calls send.
        /// </summary>
        private const string LIBRARY = "NEWLOOK   ";
        private const string LIBRARY_SHORT = "NEWLOOK";
        /// <summary>
        /// Seven-character product ID; QLZAGENK lays out its product field on the assumption that
        /// this ID fills positions 0–6.
        /// </summary>
        private const string PRODID = "1NWLOOK";
        /// <summary>
        /// Product definition name, 10 characters, used as the first half of the qualified name.
        /// </summary>
        private const string PRODDFN = "NEWLOOK100";
        private const string PRODLOAD = "NEWLOOK100";
        /// <summary>
        /// Six-character version that follows PRODID in every product-ID string. For example,
        /// PRODID + VERSION + a 4-character feature makes the 17 characters QLZADDLI receives.
        /// </summary>
        private const string VERSION = "V0R0M0";
        /// <summary>
        /// Release text for the LICTRM keyword of ADDLICKEY, padded to six characters.
        /// </summary>
        private const string RELEASE = "V0R0  ";
        private const string VENDPWD = "SIMPLICITY";
        /// <summary>
        /// Eight blanks used both as the VNDDTA value in ADDLICKEY and as the vendor-data bytes at
        /// offset 37 of the QLZAGENK key area.
        /// </summary>
        private const string VENDDATA = "        ";
        /// <summary>
        /// Product text padded to a fixed width and sent as the description to both QSZCRTPD and
        /// QSZCRTPL.
        /// </summary>
        private const string OBJDESC = "ixrinia product suite version 10.0           ";
        private const string ZERODISTRIBUTORKEY = "000000000000000000";
        /// <summary>
        /// Feature code of the base option; QSZCRTPD, QSZCRTPL, QLICOBJD and QSZPKGPO all refer to
        /// it.
        /// </summary>
        private const string BASEFEATURE	= "0000";
        /// <summary>
        /// Feature codes, four characters each. The product-ID parameters built from them therefore
        /// keep one length, which lets callQLZADDLI swap ParmVal without changing ParmLen.
        /// </summary>
        private const string SMARTCLIENT	= "5001";
        private const string STANDARD		= "5002";
        private const string ENTERPRISE		= "5003";
        private const string SOARCHITECT	= "5004";
        private const string LITECLIENT     = "5005";
        private const string ILOOK          = "5006";
        private const string LOOKDIRECT     = "5010";
        private const string OPENLOOK       = "5011";
        // General.
        private Rpc m_Rpc;
        /// <summary>
        /// Runs each asynchronous Rpc call to completion. The default constructor sets it to
        /// NullDispatcher.Instance, and the two-argument constructor replaces it.
        /// </summary>
        private readonly IDispatcher m_Dispatcher;
        /// <summary>
        /// Factory passed to Rpc, which uses it to create the TCP client for the connection.
        /// </summary>
        private readonly Func<ITcpClient> m_CreateTcpClient;
        /// <summary>
        /// Host code page, copied from the connection in Connect. Every EBCDICTranscoders call
        /// reads it, and it stays 0 until Connect has run.
        /// </summary>
        private short m_sHostPage;

        /// <summary>
        /// Serial number for ADDLICKEY, "*LOCAL" by default. callAddLicKey keeps at most its last
        /// seven characters.
        /// </summary>
        private string m_strSerial;
        private string m_strProcessor;
        /// <summary>
        /// User count for the feature. For the features gated on count, setLicense adds a key only
        /// when this is above 0. callAddLicKey turns -1 into *NOMAX.
        /// </summary>
        private int m_lLiteclient;
        private string m_strLiteclientKey;
        private string m_strLiteclientExpiry;
        private int m_lSmartClient;
        private string m_strSmartClientKey;
        private string m_strSmartClientExpiry;
        private int m_lStandard;
        private string m_strStandardKey;
        private string m_strStandardExpiry;
        private int m_lEnterprise;
        private string m_strEnterpriseKey;
        private string m_strEnterpriseExpiry;
        private int m_lSoarchitect;
        private string m_strSoarchitectKey;
        private string m_strSoarchitectExpiry;
        private int m_lLookdirect;
        private string m_strLookdirectKey;
        private string m_strLookdirectExpiry;
        private int m_lIlook;
        private string m_strIlookKey;
        private string m_strIlookExpiry;
        private int m_lOpenLook;
        private string m_strOpenLookKey;
        private string m_strOpenLookExpiry;


        /// <summary>
        /// Text built up by message during setLicense and cleared at its start; getStatus exposes
        /// it so callers can show the log even after a false return.
        /// </summary>
        private string m_strStatus;

        /// <summary>
        /// Sets every feature to a count of 0, a ZERODISTRIBUTORKEY key and an empty expiry. It
        /// also sets up a NullDispatcher and a TelnetTcpClient factory, so an instance built this
        /// way can connect without further setup.
        /// </summary>
        public HostLicenseConfigurator()
        {
            this.m_strStatus = "";

            this.m_strSerial = "*LOCAL";
            this.m_strProcessor = "*ANY";
            this.m_lLiteclient = 0;
            this.m_strLiteclientKey = ZERODISTRIBUTORKEY;
            this.m_strLiteclientExpiry = "";
            this.m_lSmartClient = 0;
            this.m_strSmartClientKey = ZERODISTRIBUTORKEY;
            this.m_strSmartClientExpiry = "";
            this.m_lStandard = 0;
            this.m_strStandardKey = ZERODISTRIBUTORKEY;
            this.m_strStandardExpiry = "";
            this.m_lEnterprise = 0;
            this.m_strEnterpriseKey = ZERODISTRIBUTORKEY;
            this.m_strEnterpriseExpiry = "";
            this.m_lSoarchitect = 0;
            this.m_strSoarchitectKey = ZERODISTRIBUTORKEY;
            this.m_strSoarchitectExpiry = "";
            this.m_lLookdirect = 0;
            this.m_strLookdirectKey = ZERODISTRIBUTORKEY;
            this.m_strLookdirectExpiry = "";
            this.m_lIlook = 0;
            this.m_strIlookKey = ZERODISTRIBUTORKEY;
            this.m_strIlookExpiry = "";
            this.m_lOpenLook = 0;
            this.m_strOpenLookKey = ZERODISTRIBUTORKEY;
            this.m_strOpenLookExpiry = "";

            this.m_Dispatcher = NullDispatcher.Instance;
            this.m_CreateTcpClient = () => new TelnetTcpClient(DebugSingleton.LoggerFactory);
        }

        /// <summary>
        /// The calls run through the given dispatcher (which keeps a UI thread responsive while
        /// they wait) over TCP clients of the given factory.
        /// </summary>
        public HostLicenseConfigurator(IDispatcher dispatcher, Func<ITcpClient> createTcpClient)
            : this()
        {
            // Runs after this() has filled in the defaults and replaces them; a null dispatcher or
            // factory throws ArgumentNullException instead of leaving a default in place.
            this.m_Dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
            this.m_CreateTcpClient = createTcpClient ?? throw new ArgumentNullException(nameof(createTcpClient));
        }

        /// <summary>
        /// The finalizer passes disposing false, and Dispose(bool) releases nothing in that case.
        /// </summary>
        ~HostLicenseConfigurator()
        {
            this.Dispose(disposing: false);
        }

        /// <summary>
        /// Releases the Rpc held in m_Rpc, if any; calling it again does nothing once the field is
        /// null.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(disposing: true);
        }

        /// <summary>
        /// Only the disposing path touches m_Rpc; the field is cleared after disposal so repeated
        /// calls skip it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && m_Rpc != null)
            {
                m_Rpc.Dispose();
                m_Rpc = null;
            }
        }

        /// <summary>
        /// Returns everything message has appended since the last setLicense began, including host
        /// messages from failed steps.
        /// </summary>
        public string getStatus()
        {
            return this.m_strStatus;
        }

        public String getHostSerialNo()
        {
            return this.m_strSerial;
        }

        /// <summary>
        /// Any length is accepted here; callAddLicKey later uses only the last seven characters and
        /// keeps only letters, digits and '*'.
        /// </summary>
        public void setHostSerialNo(String strSerial)
        {
            this.m_strSerial = strSerial;
        }

        public String getHostProcessor()
        {
            return this.m_strProcessor;
        }

        public void setHostProcessor(String strProcessor)
        {
            this.m_strProcessor = strProcessor;
        }

        public int getLiteclientCount()
        {
            return this.m_lLiteclient;
        }

        /// <summary>
        /// A count of 0 or less means setLicense adds no LITECLIENT key, whatever key is set.
        /// </summary>
        public void setLiteclientCount(int lCount)
        {
            this.m_lLiteclient = lCount;
        }

        public string getLiteclientKey()
        {
            return this.m_strLiteclientKey;
        }

        /// <summary>
        /// callAddLicKey cuts the key into three groups at offsets 0, 6 and 12, so a key shorter
        /// than 18 characters throws there and setLicense returns false.
        /// </summary>
        public void setLiteclientKey(String strKey)
        {
            this.m_strLiteclientKey = strKey;
        }

        public string getLiteclientExpiry()
        {
            return this.m_strLiteclientExpiry;
        }

        /// <summary>
        /// Passed to callAddLicKey; empty, "*NONE" or "9999999" leaves out EXPDATE, and any other
        /// value is quoted into the command.
        /// </summary>
        public void setLiteclientExpiry(String strExpiry)
        {
            this.m_strLiteclientExpiry = strExpiry;
        }

        public int getSmartClientCount()
        {
            return this.m_lSmartClient;
        }

        /// <summary>
        /// SMARTCLIENT keys are gated on the key, not on this count, so a count of 0 with a key
        /// containing a non-'0' character still sends USGLMT(0).
        /// </summary>
        public void setSmartClientCount(int lCount)
        {
            this.m_lSmartClient = lCount;
        }

        public string getSmartClientKey()
        {
            return this.m_strSmartClientKey;
        }

        /// <summary>
        /// setLicense adds this key only when it is non-empty and has at least one character other
        /// than '0'.
        /// </summary>
        public void setSmartClientKey(String strKey)
        {
            this.m_strSmartClientKey = strKey;
        }

        public string getSmartClientExpiry()
        {
            return this.m_strSmartClientExpiry;
        }

        public void setSmartClientExpiry(String strExpiry)
        {
            this.m_strSmartClientExpiry = strExpiry;
        }

        public int getStandardCount()
        {
            return this.m_lStandard;
        }

        public void setStandardCount(int lCount)
        {
            this.m_lStandard = lCount;
        }

        public string getStandardKey()
        {
            return this.m_strStandardKey;
        }

        public void setStandardKey(String strKey)
        {
            this.m_strStandardKey = strKey;
        }

        public string getStandardExpiry()
        {
            return this.m_strStandardExpiry;
        }

        public void setStandardExpiry(String strExpiry)
        {
            this.m_strStandardExpiry = strExpiry;
        }

        public int getEnterpriseCount()
        {
            return this.m_lEnterprise;
        }

        public void setEnterpriseCount(int lCount)
        {
            this.m_lEnterprise = lCount;
        }

        public string getEnterpriseKey()
        {
            return this.m_strEnterpriseKey;
        }

        public void setEnterpriseKey(String strKey)
        {
            this.m_strEnterpriseKey = strKey;
        }

        public string getEnterpriseExpiry()
        {
            return this.m_strEnterpriseExpiry;
        }

        public void setEnterpriseExpiry(String strExpiry)
        {
            this.m_strEnterpriseExpiry = strExpiry;
        }

        public int getSoarchitectCount()
        {
            return this.m_lSoarchitect;
        }

        public void setSoarchitectCount(int lCount)
        {
            this.m_lSoarchitect = lCount;
        }

        public string getSoarchitectKey()
        {
            return this.m_strSoarchitectKey;
        }

        public void setSoarchitectKey(String strKey)
        {
            this.m_strSoarchitectKey = strKey;
        }

        public string getSoarchitectExpiry()
        {
            return this.m_strSoarchitectExpiry;
        }

        public void setSoarchitectExpiry(String strExpiry)
        {
            this.m_strSoarchitectExpiry = strExpiry;
        }

        public int getLookdirectCount()
        {
            return this.m_lLookdirect;
        }

        public void setLookdirectCount(int lCount)
        {
            this.m_lLookdirect = lCount;
        }

        public string getLookdirectKey()
        {
            return this.m_strLookdirectKey;
        }

        public void setLookdirectKey(String strKey)
        {
            this.m_strLookdirectKey = strKey;
        }

        public string getLookdirectExpiry()
        {
            return this.m_strLookdirectExpiry;
        }

        public void setLookdirectExpiry(String strExpiry)
        {
            this.m_strLookdirectExpiry = strExpiry;
        }

        public int getIlookCount()
        {
            return this.m_lIlook;
        }

        public void setIlookCount(int lCount)
        {
            this.m_lIlook = lCount;
        }

        public string getIlookKey()
        {
            return this.m_strIlookKey;
        }

        public void setIlookKey(String strKey)
        {
            this.m_strIlookKey = strKey;
        }

        public string getIlookExpiry()
        {
            return this.m_strIlookExpiry;
        }

        public void setIlookExpiry(String strExpiry)
        {
            this.m_strIlookExpiry = strExpiry;
        }

        public int getOpenLookCount()
        {
            return this.m_lOpenLook;
        }

        public void setOpenLookCount(int lCount)
        {
            this.m_lOpenLook = lCount;
        }

        public string getOpenLookKey()
        {
            return this.m_strOpenLookKey;
        }

        public void setOpenLookKey(String strKey)
        {
            this.m_strOpenLookKey = strKey;
        }

        public string getOpenLookExpiry()
        {
            return this.m_strOpenLookExpiry;
        }

        public void setOpenLookExpiry(String strExpiry)
        {
            this.m_strOpenLookExpiry = strExpiry;
        }

        /// <summary>
        /// Connects, rebuilds the product objects, registers license information for all eight
        /// features, then adds keys feature by feature. Any exception from any step ends the run
        /// and returns false; the status text keeps what was logged up to that point. A true return
        /// means every step and every attempted key addition completed.
        /// </summary>
        public bool setLicense(Connection connection)
        {
            // Clears the log from a previous run so getStatus reflects only this call.
            m_strStatus = "";

            message("Initializing TCP/IP.\r\n");

            try
            {
                // Connect stores the new Rpc in m_Rpc for the helpers and also returns it. The
                // using block disposes it when the sequence ends or throws, so each setLicense
                // opens and closes its own connection.
                using (var rpc = m_Rpc = this.Connect(connection))
                {
                    // Order matters. The library and message file with its descriptions come
                    // first, because the product definition built in callQSZCRTPD names message
                    // file NLMSG and those message IDs. Each delete step runs before its matching
                    // create, so the create starts with no existing object of that name. Packaging
                    // and license information follow once the definition and load exist.
                    callCrtLib();
                    callDltMsgF();
                    callCrtMsgF();
                    callAddMsgD();
                    callQSZDLTPD();
                    callQSZCRTPD();
                    callQSZDLTPL();
                    callQSZCRTPL();
                    callQLICOBJD();
                    callQSZPKGPO();
                    // QLZADDLI registers license information for all eight features, whatever
                    // their counts, before any ADDLICKEY below.
                    callQLZADDLI();

                    // Count-gated features: ILOOK, LITECLIENT, STANDARD, ENTERPRISE and
                    // SOARCHITECT are added only when their count is above 0. For example,
                    // m_lStandard = 0 skips STANDARD even if a key was set.
                    if (m_lIlook > 0)
                    {
                        callAddLicKey(ILOOK, m_strIlookKey, m_lIlook, m_strSerial, m_strProcessor, m_strIlookExpiry);
                    }

                    if (m_lLiteclient > 0)
                    {
                        callAddLicKey(LITECLIENT, m_strLiteclientKey, m_lLiteclient, m_strSerial, m_strProcessor, m_strLiteclientExpiry);
                    }

                    // Key-gated features: SMARTCLIENT, LOOKDIRECT and OPENLOOK are added when the
                    // key is non-empty and contains any character other than '0', whatever the
                    // count.
                    if (!String.IsNullOrEmpty(m_strSmartClientKey))
                    {
                        if (m_strSmartClientKey.Any(ch => ch != '0'))
                        {
                            callAddLicKey(SMARTCLIENT, m_strSmartClientKey, m_lSmartClient, m_strSerial, m_strProcessor, m_strSmartClientExpiry);
                        }

                    }

                    if (m_lStandard > 0)
                    {
                        callAddLicKey(STANDARD, m_strStandardKey, m_lStandard, m_strSerial, m_strProcessor, m_strStandardExpiry);
                    }

                    if (m_lEnterprise > 0)
                    {
                        callAddLicKey(ENTERPRISE, m_strEnterpriseKey, m_lEnterprise, m_strSerial, m_strProcessor, m_strEnterpriseExpiry);
                    }

                    if (m_lSoarchitect > 0)
                    {
                        callAddLicKey(SOARCHITECT, m_strSoarchitectKey, m_lSoarchitect, m_strSerial, m_strProcessor, m_strSoarchitectExpiry);
                    }

                    if (!String.IsNullOrEmpty(m_strLookdirectKey))
                    {
                        if (m_strLookdirectKey.Any(ch => ch != '0'))
                        {
                            callAddLicKey(LOOKDIRECT, m_strLookdirectKey, m_lLookdirect, m_strSerial, m_strProcessor, m_strLookdirectExpiry);
                        }

                    }

                    if (!String.IsNullOrEmpty(m_strOpenLookKey))
                    {
                        if (m_strOpenLookKey.Any(ch => ch != '0'))
                        {
                            callAddLicKey(OPENLOOK, m_strOpenLookKey, m_lOpenLook, m_strSerial, m_strProcessor, m_strOpenLookExpiry);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Connect and the call helpers have already logged details before rethrowing, so
                // the only signal here is the false result plus the status text.
                return false;
            }

            // Reached only when the using block finished without an exception.
            this.message("Finished.\r\n");
            return true;
        }

        /// <summary>
        /// Creates a new Rpc, waits for ConnectAsync through the dispatcher, and records the host
        /// code page the later encoding depends on. On failure it disposes the partial Rpc, clears
        /// m_Rpc, logs diagnostics for an RpcException, and rethrows so setLicense returns false.
        /// </summary>
        private Rpc Connect(Connection connection)
        {
            try
            {
                // Assigned to the field before connecting, so the catch blocks can dispose this
                // same instance.
                m_Rpc = new Rpc(m_CreateTcpClient);
                // Blocks until the asynchronous connect completes; exceptions from it surface here
                // and reach the catch blocks.
                m_Dispatcher.Run(() => m_Rpc.ConnectAsync(connection), CancellationToken.None);
                // Set only after a successful connect; every later EBCDICTranscoders call uses
                // this value.
                m_sHostPage = (short)(int)connection.HostCodePage;
                this.message("Connected as '{0}'.\r\n", connection.Username);
            }
            catch (RpcException ex)
            {
                // Disposes the half-open Rpc before logging, so nothing keeps a reference to it
                // after the rethrow.
                m_Rpc.Dispose();
                m_Rpc = null;
                this.message(ex.Message);
                // Socket error 10061 is a refused connection; the text that follows tells the user
                // how to start and locate the remote command server.
                if (ex.SockError == 10061)
                {
                    this.message("\r\n");
                    this.message("The connection has been refused by IBM i. This\r\n");
                    this.message("usually means that the TCP/IP Remote Command Server\r\n");
                    this.message("has not been started or the port specified is incorrect.\r\n");
                    this.message("\r\n");
                    this.message("Ensure the Remote Command Server is started by issuing\r\n");
                    this.message("the command:\r\n");
                    this.message("    STRHOSTSVR *RMTCMD\r\n");
                    this.message("\r\n");
                    this.message("Check the port the Remote Command Server is using by\r\n");
                    this.message("issuing the command:\r\n");
                    this.message("    WRKTCPSTS OPTION(*CNN)\r\n");
                    this.message("and then press F14 to display the port for as-rmtcmd.\r\n");
                    this.message("\r\n");
                }
                else if (ex.SockError != 0)
                {
                    // Any other non-zero socket error is logged as its number and then as its
                    // SocketError name, for example 10060 prints as TimedOut.
                    this.message("Unable to connect - ({0}).\r\n", ex.SockError);
                    this.message("        {0}.\r\n", (SocketError)ex.SockError);
                }
                // Host messages attached to the exception are added as they are, after the socket
                // details.
                if (ex.Messages != null)
                {
                    foreach (string message in ex.Messages)
                    {
                        this.message(message);
                    }
                }
                // Rethrows the original exception, keeping its stack, so setLicense's catch sees
                // the failure.
                throw;
            }
            catch (Exception)
            {
                // Errors that are not RpcException skip the diagnostic text but still release the
                // connection.
                m_Rpc.Dispose();
                m_Rpc = null;
                throw;
            }
            // Reached only after a successful connect; the same object is also in m_Rpc.
            return m_Rpc;
        }

        // Specific program calls.
        private void callCrtLib()
        {
            // Uses wantMessages false.
            this.message("Create library.\r\n");
            // Runs before any message file or product object is created in this library.
            this.callRemoteCommand("CRTLIB NEWLOOK TEXT('newlook')", false);
        }

        private void callDltMsgF()
        {
            // Uses wantMessages false, like the other delete steps.
            this.message("Delete message file.\r\n");
            this.callRemoteCommand("DLTMSGF MSGF(NEWLOOK/NLMSG)", false);
        }

        private void callCrtMsgF()
        {
            this.message("Create message file.\r\n");
            // Uses the default wantMessages of true, so a failure here is logged with the host's
            // messages and ends setLicense.
            this.callRemoteCommand("CRTMSGF MSGF(NEWLOOK/NLMSG) TEXT('newlook message file')");
        }

        private void callAddMsgD()
        {
            // Adds one description per feature; the message IDs NL05001 to NL05011 must match
            // those named in the option table that callQSZCRTPD sends.
            this.message("Add message descriptions.\r\n");

            // Each ADDMSGD runs separately, so a failure in one stops the rest and, through
            // setLicense, the whole run.
            this.callRemoteCommand("ADDMSGD MSGID(NL05001) MSGF(NEWLOOK/NLMSG) MSG('smartclient')");
            this.callRemoteCommand("ADDMSGD MSGID(NL05002) MSGF(NEWLOOK/NLMSG) MSG('newlook standard')");
            this.callRemoteCommand("ADDMSGD MSGID(NL05003) MSGF(NEWLOOK/NLMSG) MSG('newlook enterprise')");
            this.callRemoteCommand("ADDMSGD MSGID(NL05004) MSGF(NEWLOOK/NLMSG) MSG('soarchitect')");
            this.callRemoteCommand("ADDMSGD MSGID(NL05005) MSGF(NEWLOOK/NLMSG) MSG('liteclient')");
            this.callRemoteCommand("ADDMSGD MSGID(NL05010) MSGF(NEWLOOK/NLMSG) MSG('lookdirect')");
            this.callRemoteCommand("ADDMSGD MSGID(NL05006) MSGF(NEWLOOK/NLMSG) MSG('ilook')");
            this.callRemoteCommand("ADDMSGD MSGID(NL05011) MSGF(NEWLOOK/NLMSG) MSG('openlook')");
        }

        /// <summary>
        /// Deletes the product definition named by the 20-character PRODDFN + LIBRARY. It passes
        /// wantMessages false.
        /// </summary>
        private void callQSZDLTPD()
        {
            var call = new HostProgramCall()
            {
                Name = "QSZDLTPD",
                LibName = "*LIBL"
            };
            // Ten-character name followed by the ten-character library, the qualified form the QSZ
            // APIs take.
            byte[] prodDfn = EBCDICTranscoders.ToBytes(m_sHostPage, $"{PRODDFN}{LIBRARY}");

            call.pParmList.AddParameter(new RPCParameter()
            {
                ParmUsage = 1,
                ParmVal = prodDfn,
                ParmLen = prodDfn.Length
            });

            // The error-code area is zeroed. Its first four bytes, the bytes-provided field, are
            // therefore 0, so the API signals errors rather than writing them here.
            byte[] errorCode = new byte[16];
            call.pParmList.AddParameter(new RPCParameter()
            {
                ParmUsage = 3,
                ParmVal = errorCode,
                ParmLen = errorCode.Length
            });

            this.message("Delete product definition.\r\n");
            // wantMessages false, unlike the create step that follows.
            this.callRemoteProcedure(call, false);
        }

        /// <summary>
        /// Creates the product definition with the parameters in the order this API takes them:
        /// qualified name, product information, option table, option count, language entry,
        /// language count, description, authority and error code.
        /// </summary>
        private void callQSZCRTPD()
        {
            var call = new HostProgramCall()
            {
                Name = "QSZCRTPD",
                LibName = "*LIBL"
            };

            this.message("Create product definition.\r\n");

            byte[] prodDfn = EBCDICTranscoders.ToBytes(m_sHostPage, $"{PRODDFN}{LIBRARY}");
            call.pParmList.AddParameter(new RPCParameter()
            {
                ParmUsage = 1,
                ParmVal = prodDfn,
                ParmLen = prodDfn.Length
            });

            // Fixed-width product information starting with PRODID and VERSION and naming message
            // file NLMSG; field widths are set by the padding inside the literal.
            byte[] prod_info = EBCDICTranscoders.ToBytes(m_sHostPage, $"{PRODID}{VERSION}NLMSG     1995      *CURRENT  971001*YES*PHONE    61355501234                                ");
            call.pParmList.AddParameter(new RPCParameter()
            {
                ParmUsage = 1,
                ParmVal = prod_info,
                ParmLen = prod_info.Length
            });

            // Eight option entries. Each pairs an option number with a message ID from callAddMsgD
            // and a feature code that matches one of the feature constants.
            byte[] lic_options = EBCDICTranscoders.ToBytes(m_sHostPage, "0000NL05001*ALWDYNNAM5001                0001NL05002*ALWDYNNAM5002                0002NL05003*ALWDYNNAM5003                0003NL05004*ALWDYNNAM5004                0004NL05005*ALWDYNNAM5005                0005NL05010*ALWDYNNAM5010                0006NL05006*ALWDYNNAM5006                0007NL05011*ALWDYNNAM5011                ");
            call.pParmList.AddParameter(new RPCParameter()
            {
                ParmUsage = 1,
                ParmVal = lic_options,
                ParmLen = lic_options.Length
            });

            // Must equal the number of entries in lic_options; it is sent as a 4-byte big-endian
            // integer with only the last byte set, so it holds values up to 255.
            int iNbOptions = 8;
            byte[] nb_options = new byte[]
            {
                0,
                0,
                0,
                (byte)iNbOptions
            };
            call.pParmList.AddParameter(new RPCParameter()
            {
                ParmUsage = 1,
                ParmVal = nb_options,
                ParmLen = nb_options.Length
            });

            // One language entry naming BASEFEATURE, padded to the fixed width; nb_prd_lang below
            // must stay 1 to match.
            byte[] prdlang = EBCDICTranscoders.ToBytes(m_sHostPage, $"*IBMLNG {BASEFEATURE}        ");
            call.pParmList.AddParameter(new RPCParameter()
            {
                ParmUsage = 1,
                ParmVal = prdlang,
                ParmLen = prdlang.Length
            });

            // Count of entries in prdlang, encoded the same big-endian way as nb_options.
            int iPrdLang = 1;
            byte[] nb_prd_lang = new byte[]
            {
                0,
                0,
                0,
                (byte)iPrdLang
            };
            call.pParmList.AddParameter(new RPCParameter()
            {
                ParmUsage = 1,
                ParmVal = nb_prd_lang,
                ParmLen = nb_prd_lang.Length
            });

            // Same padded description that callQSZCRTPL sends.
            byte[] prddesc = EBCDICTranscoders.ToBytes(m_sHostPage, $"{OBJDESC}");
            call.pParmList.AddParameter(new RPCParameter()
            {
                ParmUsage = 1,
                ParmVal = prddesc,
                ParmLen = prddesc.Length
            });

            // Authority value padded to 10 characters, as are the other name fields in these
            // calls.
            byte[] auttrn = EBCDICTranscoders.ToBytes(m_sHostPage, "*USE      ");
            call.pParmList.AddParameter(new RPCParameter()
            {
                ParmUsage = 1,
                ParmVal = auttrn,
                ParmLen = auttrn.Length
            });

            byte[] errorCode = new byte[16];
            call.pParmList.AddParameter(new RPCParameter()
            {
                ParmUsage = 3,
                ParmVal = errorCode,
                ParmLen = errorCode.Length
            });

            // Uses wantMessages true; if the definition cannot be created, setLicense stops before
            // the load steps.
            this.callRemoteProcedure(call);
        }

        /// <summary>
        /// Deletes the product load using the same qualified definition name as callQSZDLTPD, ahead
        /// of recreating it.
        /// </summary>
        private void callQSZDLTPL()
        {
            var call = new HostProgramCall()
            {
                Name = "QSZDLTPL",
                LibName = "*LIBL"
            };

            this.message("Delete product load.\r\n");

            // Set PRDDFN and Library.
            byte[] prodDfn = EBCDICTranscoders.ToBytes(m_sHostPage, $"{PRODDFN}{LIBRARY}");

            call.pParmList.AddParameter(new RPCParameter()
            {
                ParmUsage = 1,
                ParmVal = prodDfn,
                ParmLen = prodDfn.Length
            });

            // Set error code. Allocate the required size with no content.
            byte[] errorCode = new byte[16];
            call.pParmList.AddParameter(new RPCParameter()
            {
                ParmUsage = 3,
                ParmVal = errorCode,
                ParmLen = errorCode.Length
            });

            // wantMessages false, matching the other delete steps.
            this.callRemoteProcedure(call, false);
        }

        /// <summary>
        /// Creates the product load for BASEFEATURE under PRODDFN. The parameters are positional,
        /// so each block below must keep its place and length.
        /// </summary>
        private void callQSZCRTPL()
        {
            var call = new HostProgramCall()
            {
                Name = "QSZCRTPL",
                LibName = "*LIBL"
            };
            this.message("Create product load.\r\n");

            // Set PRDDFN name.
            byte[] prodDdn = EBCDICTranscoders.ToBytes(m_sHostPage, $"{PRODLOAD}");
            // Only the 10-character load name is sent here, with no library.
            call.pParmList.AddParameter(new RPCParameter()
            {
                ParmUsage = 1,
                ParmVal = prodDdn,
                ParmLen = prodDdn.Length
            });

            // Set product attributes
            byte[] prodAttr = EBCDICTranscoders.ToBytes(m_sHostPage, $"{PRODID}{VERSION}{BASEFEATURE}*CODE     *CODEDFT*PHONE    61355501234   V3R1M0                      ");
            // Product ID, version and BASEFEATURE lead the fixed-width attribute string; the
            // remaining fields come from the literal's padding.
            call.pParmList.AddParameter(new RPCParameter()
            {
                ParmUsage = 1,
                ParmVal = prodAttr,
                ParmLen = prodAttr.Length
            });

            // Set blank field.
            byte[] blank10 = EBCDICTranscoders.ToBytes(m_sHostPage, "          ");
            call.pParmList.AddParameter(new RPCParameter()
            {
                ParmUsage = 1,
                ParmVal = blank10,
                ParmLen = blank10.Length
            });

            // Set library information.
            byte[] libInfo = EBCDICTranscoders.ToBytes(m_sHostPage, "*PRDDFN   *DVLLIB   *NONE     ");
            call.pParmList.AddParameter(new RPCParameter()
            {
                ParmUsage = 1,
                ParmVal = libInfo,
                ParmLen = libInfo.Length
            });

            // Set blank field.
            byte[] blank30 = EBCDICTranscoders.ToBytes(m_sHostPage, "                              ");
            call.pParmList.AddParameter(new RPCParameter()
            {
                ParmUsage = 1,
                ParmVal = blank30,
                ParmLen = blank30.Length
            });

            // Set length of S1TXD buffer
            byte[] buff1Asp = new byte[4];
            // Four zero bytes give a length of 0 for the text buffer that follows.
            call.pParmList.AddParameter(new RPCParameter()
            {
                ParmUsage = 1,
                ParmVal = buff1Asp,
                ParmLen = buff1Asp.Length
            });

            // Set buffer of Step 1 Text
            byte[] buff1Txt = EBCDICTranscoders.ToBytes(m_sHostPage, "                    ");
            call.pParmList.AddParameter(new RPCParameter()
            {
                ParmUsage = 1,
                ParmVal = buff1Txt,
                ParmLen = buff1Txt.Length
            });

            // Set length of S1VALD buffer
            byte[] buff1Len = new byte[4];
            call.pParmList.AddParameter(new RPCParameter()
            {
                ParmUsage = 1,
                ParmVal = buff1Len,
                ParmLen = buff1Len.Length
            });

            // Set buffer of validation Routine
            byte[] buff1Vld = EBCDICTranscoders.ToBytes(m_sHostPage, "                                                                                                                      ");
            call.pParmList.AddParameter(new RPCParameter()
            {
                ParmUsage = 1,
                ParmVal = buff1Vld,
                ParmLen = buff1Vld.Length
            });

            // Set number of IBM prestart jobs.
            byte[] iJobs = new byte[4];
            // Four zero bytes, a count of 0, sent as a big-endian integer like the other counts.
            call.pParmList.AddParameter(new RPCParameter()
            {
                ParmUsage = 1,
                ParmVal = iJobs,
                ParmLen = iJobs.Length
            });

            // Set product load description.
            byte[] prddesc = EBCDICTranscoders.ToBytes(m_sHostPage, $"{OBJDESC}");
            call.pParmList.AddParameter(new RPCParameter()
            {
                ParmUsage = 1,
                ParmVal = prddesc,
                ParmLen = prddesc.Length
            });

            // Set the authority source.
            byte[] auttrn = EBCDICTranscoders.ToBytes(m_sHostPage, "*USE      ");
            call.pParmList.AddParameter(new RPCParameter()
            {
                ParmUsage = 1,
                ParmVal = auttrn,
                ParmLen = auttrn.Length
            });

            // Set error code. Allocate the required size with no content.
            byte[] errorCode = new byte[16];
            call.pParmList.AddParameter(new RPCParameter()
            {
                ParmUsage = 3,
                ParmVal = errorCode,
                ParmLen = errorCode.Length
            });

            this.callRemoteProcedure(call);
        }

        /// <summary>
        /// Changes object information for the product in two calls that share one parameter list.
        /// The first targets the product load and the second the product definition, each with the
        /// same three records built in CHGOBJINFO.
        /// </summary>
        private void callQLICOBJD()
        {
            var call = new HostProgramCall()
            {
                Name = "QLICOBJD",
                LibName = "*LIBL"
            };
            // default() leaves every array null; each one is assigned below before RawSerialize
            // reads the struct.
            CHGOBJINFO info = default(CHGOBJINFO);

            message("Change product description.\r\n");

            // Space for the length of the return buffer
            byte[] retBufLen = new byte[10];
            // Ten-byte output area for a returned length; its content is not read afterwards.
            call.pParmList.AddParameter(new RPCParameter()
            {
                ParmUsage = (byte)2,
                ParmVal = retBufLen,
                ParmLen = retBufLen.Length
            });

            // Product and load used by this call
            byte[] prodDfn = EBCDICTranscoders.ToBytes(m_sHostPage, PRODDFN + LIBRARY);
            var prodDfnRec = new RPCParameter()
            {
                ParmUsage = (byte)1,
                ParmVal = prodDfn,
                ParmLen = prodDfn.Length
            };
            // Kept in a variable so the second call can change its value after the list is built.
            call.pParmList.AddParameter(prodDfnRec);

            byte[] prodLoad = EBCDICTranscoders.ToBytes(m_sHostPage, "*PRDLOD   ");
            var prodLoadRec = new RPCParameter()
            {
                ParmUsage = (byte)1,
                ParmVal = prodLoad,
                ParmLen = prodLoad.Length
            };
            // Also kept in a variable. The replacement value "*PRDDFN   " has the same
            // 10-character length as "*PRDLOD   ", so the unchanged ParmLen still fits.
            call.pParmList.AddParameter(prodLoadRec);

            // Three records follow: product ID (key 13), load ID (key 12) and licensed program
            // (key 5).
            info.numkey = new byte[]
            {
                (byte)0,
                (byte)0,
                (byte)0,
                (byte)3
            };
            // BASEFEATURE encodes to 4 bytes, matching both SizeConst 4 and the record length of 4
            // below.
            info.prdid = EBCDICTranscoders.ToBytes(m_sHostPage, BASEFEATURE);
            info.prdid_rec.key = new byte[]
            {
                (byte)0,
                (byte)0,
                (byte)0,
                (byte)13
            };
            info.prdid_rec.length = new byte[]
            {
                (byte)0,
                (byte)0,
                (byte)0,
                (byte)4
            };
            // The load ID record carries SMARTCLIENT, also 4 bytes.
            info.prdlodid = EBCDICTranscoders.ToBytes(m_sHostPage, SMARTCLIENT);
            info.prdlodid_rec.key = new byte[]
            {
                (byte)0,
                (byte)0,
                (byte)0,
                (byte)12
            };
            info.prdlodid_rec.length = new byte[]
            {
                (byte)0,
                (byte)0,
                (byte)0,
                (byte)4
            };
            // Thirteen characters, PRODID (7) plus VERSION (6), matching SizeConst 13 and the
            // length 13 set below.
            info.licprog = EBCDICTranscoders.ToBytes(m_sHostPage, PRODID + VERSION);
            info.licprog_rec.key = new byte[]
            {
                (byte)0,
                (byte)0,
                (byte)0,
                (byte)5
            };
            info.licprog_rec.length = new byte[]
            {
                (byte)0,
                (byte)0,
                (byte)0,
                (byte)13
            };

            // Flattens the struct into its 49-byte sequential layout so it can go out as a plain
            // byte parameter.
            byte[] ci_info = MarshalHelper.RawSerialize(info, true);


            call.pParmList.AddParameter(new RPCParameter()
            {
                ParmUsage = (byte)1,
                ParmVal = ci_info,
                ParmLen = ci_info.Length
            });

            // Set error code. Allocate the required size with no content.
            byte[] errorCode = new byte[16];
            call.pParmList.AddParameter(new RPCParameter()
            {
                ParmUsage = (byte)3,
                ParmVal = errorCode,
                ParmLen = errorCode.Length
            });

            // First pass applies the records to the product load.
            callRemoteProcedure(call);

            // Now set using the *PRDDFN data.

            // Product and load used by this call
            prodDfnRec.ParmVal = EBCDICTranscoders.ToBytes(m_sHostPage, PRODDFN + LIBRARY);

            // The second call works only because the list holds these same RPCParameter objects,
            // so changing ParmVal here changes what gets sent.
            prodLoadRec.ParmVal = EBCDICTranscoders.ToBytes(m_sHostPage, "*PRDDFN   ");

            // Second pass applies the same records to the product definition; a failure in either
            // pass ends setLicense.
            callRemoteProcedure(call);
        }

        /// <summary>
        /// Packages option BASEFEATURE of PRODID + VERSION with three fixed inputs and the standard
        /// error-code area.
        /// </summary>
        private void callQSZPKGPO()
        {
            var call = new HostProgramCall()
            {
                Name = "QSZPKGPO",
                LibName = "*LIBL"
            };

            this.message("Package product option.\r\n");

            // The option number comes first, then product ID and version, then the padded "*ALL"
            // field.
            byte[] prodInfo = EBCDICTranscoders.ToBytes(m_sHostPage, $"{BASEFEATURE}{PRODID}{VERSION}*ALL              ");
            call.pParmList.AddParameter(new RPCParameter()
            {
                ParmUsage = (byte)1,
                ParmVal = prodInfo,
                ParmLen = prodInfo.Length
            });

            byte[] chgDtaba = EBCDICTranscoders.ToBytes(m_sHostPage, "*YES");
            call.pParmList.AddParameter(new RPCParameter()
            {
                ParmUsage = (byte)1,
                ParmVal = chgDtaba,
                ParmLen = chgDtaba.Length
            });

            byte[] keepObjs = EBCDICTranscoders.ToBytes(m_sHostPage, "*NO  ");
            call.pParmList.AddParameter(new RPCParameter()
            {
                ParmUsage = (byte)1,
                ParmVal = keepObjs,
                ParmLen = keepObjs.Length
            });

            // Set error code. Allocate the required size with no content.
            byte[] errorCode = new byte[16];
            call.pParmList.AddParameter(new RPCParameter()
            {
                ParmUsage = (byte)3,
                ParmVal = errorCode,
                ParmLen = errorCode.Length
            });
            // Runs after both product-information passes of callQLICOBJD.
            this.callRemoteProcedure(call);
        }

        /// <summary>
        /// Registers license information once per feature. The parameter list is built once, and
        /// between calls only the product-ID parameter changes: the first call uses SMARTCLIENT and
        /// the next seven use the other feature codes.
        /// </summary>
        private void callQLZADDLI()
        {
            var call = new HostProgramCall()
            {
                Name = "QLZADDLI",
                LibName = "*LIBL"
            };

            this.message("Add license information.\r\n");

            // PRODID + VERSION + feature is 17 characters for every feature code, so this
            // parameter's ParmLen stays right when ParmVal is replaced below.
            byte[] prodId = EBCDICTranscoders.ToBytes(m_sHostPage, $"{PRODID}{VERSION}{SMARTCLIENT}");
            var prodIdRec = new RPCParameter()
            {
                ParmUsage = (byte)1,
                ParmVal = prodId,
                ParmLen = prodId.Length
            };
            // Held in prodIdRec so later calls can replace its value in place.
            call.pParmList.AddParameter(prodIdRec);

            byte[] licp = EBCDICTranscoders.ToBytes(m_sHostPage, "LICP0100");
            call.pParmList.AddParameter(new RPCParameter()
            {
                ParmUsage = (byte)1,
                ParmVal = licp,
                ParmLen = licp.Length
            });

            // The parts are joined below with 4-byte zero gaps. For a single-byte code page the
            // result is 4 + 4 + 12 + 4 + 1 = 25 bytes, with the 12 coming from "20" plus the ten
            // characters of VENDPWD.
            byte[] numStd = EBCDICTranscoders.ToBytes(m_sHostPage, "0103"); // number of supported standards.

            // The actual standards.
            byte[] stdLic = EBCDICTranscoders.ToBytes(m_sHostPage, $"20{VENDPWD}");

            // Always mark as non-distributor.
            byte[] strType = EBCDICTranscoders.ToBytes(m_sHostPage, "0"); // distributor type = 0

            // Set product info parm.
            var prodinfo = numStd.Concat(new byte[4]).Concat(stdLic).Concat(new byte[4]).Concat(strType).ToArray<byte>();
            // Fixed position: product information follows the format name LICP0100.
            call.pParmList.AddParameter(new RPCParameter()
            {
                ParmUsage = 1,
                ParmVal = prodinfo,
                ParmLen = prodinfo.Length
            });

            // Set license key type.
            byte[] licType = EBCDICTranscoders.ToBytes(m_sHostPage, "LICI0100");
            call.pParmList.AddParameter(new RPCParameter()
            {
                ParmUsage = (byte)1,
                ParmVal = licType,
                ParmLen = licType.Length
            });

            // Set error code. Allocate the required size with no content.
            byte[] errorCode = new byte[16];
            // Same zeroed 16-byte error-code area as the other API calls.
            call.pParmList.AddParameter(new RPCParameter()
            {
                ParmUsage = 3,
                ParmVal = errorCode,
                ParmLen = errorCode.Length
            });

            // Add license information for all products.

            // Add SmartClient key.
            this.callRemoteProcedure(call);

            // Add Standard.
            prodIdRec.ParmVal = EBCDICTranscoders.ToBytes(m_sHostPage, $"{PRODID}{VERSION}{STANDARD}");
            // Each call reuses the list; if one feature fails, the remaining features are not
            // registered and setLicense returns false.
            this.callRemoteProcedure(call);

            // Add Enterprise.
            prodIdRec.ParmVal = EBCDICTranscoders.ToBytes(m_sHostPage, $"{PRODID}{VERSION}{ENTERPRISE}");
            this.callRemoteProcedure(call);

            // Add Soarchitect.
            prodIdRec.ParmVal = EBCDICTranscoders.ToBytes(m_sHostPage, $"{PRODID}{VERSION}{SOARCHITECT}");
            this.callRemoteProcedure(call);


            // Add Liteclient
            prodIdRec.ParmVal = EBCDICTranscoders.ToBytes(m_sHostPage, $"{PRODID}{VERSION}{LITECLIENT}");
            this.callRemoteProcedure(call);

            // Add Lookdirect
            prodIdRec.ParmVal = EBCDICTranscoders.ToBytes(m_sHostPage, $"{PRODID}{VERSION}{LOOKDIRECT}");
            this.callRemoteProcedure(call);

            // Add iLook
            prodIdRec.ParmVal = EBCDICTranscoders.ToBytes(m_sHostPage, $"{PRODID}{VERSION}{ILOOK}");
            this.callRemoteProcedure(call);

            // Add OpenLook
            prodIdRec.ParmVal = EBCDICTranscoders.ToBytes(m_sHostPage, $"{PRODID}{VERSION}{OPENLOOK}");
            this.callRemoteProcedure(call);
        }

        /// <summary>
        /// Builds a license key through QLZAGENK and logs the returned key and expiry under a name
        /// chosen by feature and release. The 17-character product field, the 45-byte key-input
        /// area and the 39-byte returned key all have fixed offsets set below.
        /// </summary>
        private void callQLZAGENK(string pszProdId, string pszRelease, string pszFeature, string pszVendPwd, int lMaxUsers, string pszSerial, string pszProcessor, string pszExpiry)
        {

            var call = new HostProgramCall()
            {
                Name = "QLZAGENK",
                LibName = "*LIBL"
            };

            // This 17-byte area should contain the Product Id, release ie: V8R0M0 and feature.
            char[] strProduct = new string(' ', 17).ToCharArray();
            // The three pieces are copied into a blank 17-character array at offsets 0, 7 and 13.
            // For example, a 7-character ID, a 6-character release and a 4-character feature fill
            // it exactly; any piece that runs past the end makes Array.Copy throw.
            char[] strId = pszProdId.ToCharArray();
            char[] strRelease = pszRelease.ToCharArray();
            char[] strFeature = pszFeature.ToCharArray();
            System.Array.Copy(strId, 0, strProduct, 0, strId.Length);
            System.Array.Copy(strRelease, 0, strProduct, 7, strRelease.Length);
            System.Array.Copy(strFeature, 0, strProduct, 13, strFeature.Length);

            // The assembled field is encoded only after all three pieces are in place.
            byte[] prodId = EBCDICTranscoders.ToBytes(m_sHostPage, new String(strProduct));
            call.pParmList.AddParameter(new RPCParameter()
            {
                ParmUsage = (byte)1,
                ParmVal = prodId,
                ParmLen = prodId.Length
            });

            byte[] strType = EBCDICTranscoders.ToBytes(m_sHostPage, "LICT0100");
            call.pParmList.AddParameter(new RPCParameter()
            {
                ParmUsage = (byte)1,
                ParmVal = strType,
                ParmLen = strType.Length
            });

            // Starts as 45 encoded blanks, so any byte range not overwritten below stays a blank
            // in the host code page.
            byte[] encKeys = EBCDICTranscoders.ToBytes(m_sHostPage,  new string(' ', 45));

            // Big-endian length of the key area, 45, written into its first four bytes.
            byte[] numKeys = {0, 0, 0, 45};
            // BitConverter gives the machine's byte order. Array.Reverse turns a little-endian
            // result into the big-endian form the host reads; for example, 25 becomes 00 00 00 19
            // (hex).
            byte[] Max = BitConverter.GetBytes(lMaxUsers);
            Array.Reverse(Max);

            byte[] Expiry = EBCDICTranscoders.ToBytes(m_sHostPage, pszExpiry);
            byte[] Pwd = EBCDICTranscoders.ToBytes(m_sHostPage, pszVendPwd);
            byte[] VndPwd = EBCDICTranscoders.ToBytes(m_sHostPage, new String(' ', 8));

            byte[] Serial = EBCDICTranscoders.ToBytes(m_sHostPage, pszSerial);
            byte[] Proc = EBCDICTranscoders.ToBytes(m_sHostPage, pszProcessor);
            byte[] VndData = EBCDICTranscoders.ToBytes(m_sHostPage, VENDDATA);

            // Layout of encKeys: count at 0, users at 4, expiry at 8, password at 15, serial at
            // 25, processor at 33 and vendor data at 37–44. Writing vendor data last keeps it from
            // being overwritten.
            Array.Copy(numKeys, 0, encKeys, 0, numKeys.Length);
            Array.Copy(Max, 0, encKeys, 4, Max.Length);
            Array.Copy(Expiry, 0, encKeys, 8, Expiry.Length);
            Array.Copy(Pwd, 0, encKeys, 15, Pwd.Length);
            Array.Copy(VndPwd, 0, encKeys, 25, VndPwd.Length);
            // Written after VndPwd at the same offset 25, so the serial bytes are what remain
            // there.
            Array.Copy(Serial, 0, encKeys, 25, Serial.Length);
            Array.Copy(Proc, 0, encKeys, 33, Proc.Length);
            // VENDDATA is 8 bytes, so it ends exactly at byte 45, the end of the area.
            Array.Copy(VndData, 0, encKeys, 37, VndData.Length);

            call.pParmList.AddParameter(new RPCParameter()
            {
                ParmUsage = (byte)1,
                ParmVal = encKeys,
                ParmLen = encKeys.Length
            });

            // Key type = LICC
            byte[] licType = EBCDICTranscoders.ToBytes(m_sHostPage, "LICC0100");
            call.pParmList.AddParameter(new RPCParameter()
            {
                ParmUsage = (byte)1,
                ParmVal = licType,
                ParmLen = licType.Length
            });

            // Return key in Internal Form.
            byte[] returnKey = new byte[39];
            // Output parameter sized at 39 bytes with no buffer; after the call, the code reads
            // the key from its ParmVal.
            var retKeyRec = new RPCParameter()
            {
                ParmUsage = (byte)2,
                ParmVal = null,
                ParmLen = returnKey.Length
            };
            call.pParmList.AddParameter(retKeyRec);

            // Big-endian 39, the length of the returned-key area.
            byte[] retLen = {0, 0, 0, 39};
            call.pParmList.AddParameter(new RPCParameter()
            {
                ParmUsage = (byte)2,
                ParmVal = retLen,
                ParmLen = retLen.Length
            });

            byte[] keyFrm = EBCDICTranscoders.ToBytes(m_sHostPage, "LICK0100");
            call.pParmList.AddParameter(new RPCParameter()
            {
                ParmUsage = (byte)1,
                ParmVal = keyFrm,
                ParmLen = keyFrm.Length
            });

            // Set error code. Allocate the required size with no content.
            byte[] errorCode = new byte[16];
            call.pParmList.AddParameter(new RPCParameter()
            {
                ParmUsage = (byte)3,
                ParmVal = errorCode,
                ParmLen = errorCode.Length
            });

            // Must succeed before ParmVal is read below; on failure the exception leaves before
            // any key text is logged.
            this.callRemoteProcedure(call);

            byte[] key = new byte[17];
            byte[] exp = new byte[12];

            // The returned key is the 17 bytes starting at offset 8, and the expiry is the 12
            // bytes starting at offset 26, both within the 39-byte area.
            Array.Copy(retKeyRec.ParmVal, 8, key, 0, key.Length);
            Array.Copy(retKeyRec.ParmVal, 26, exp, 0, exp.Length);

            String strKey = EBCDICTranscoders.ToString(m_sHostPage, key);
            String strExpiry = EBCDICTranscoders.ToString(m_sHostPage, exp);

            String type;

            // Picks the display name from the feature code; a code not matched below falls through
            // to "soarchitect".
            if (String.Compare(pszFeature, ILOOK) == 0)
            {
                type = "ilook";
            }
            else
                if (String.Compare(pszFeature, LOOKDIRECT)==0)
            {
                type = "lookdirect";
            }
            else
                if (String.Compare(pszFeature,LITECLIENT) == 0)
            {
                type = "liteclient";
            }
            else if (String.Compare(pszFeature,SMARTCLIENT) == 0)
            {
                    type = "smartclient";
                // For SMARTCLIENT and STANDARD, the first two characters of the release can
                // replace the default name; a release shorter than two characters makes Substring
                // throw.
                if (String.Compare(pszRelease.Substring(0,2),"V7") == 0 ||
                String.Compare(pszRelease.Substring(0,2),"V6") == 0 ||
                String.Compare(pszRelease.Substring(0,2),"V5") == 0)
                {
                    type = "Standard edition";
                }
            }
            else if (String.Compare(pszFeature,STANDARD) == 0)
            {
                type = "newlook standard";
                // For STANDARD the V8 check runs first, and the V5–V7 check after it can overwrite
                // the name.
                if (String.Compare(pszRelease.Substring(0, 2),"V8") == 0)
                {
                    type = "newlook";
                }
                if (String.Compare(pszRelease.Substring(0,2),"V7") == 0 ||
                    String.Compare(pszRelease.Substring(0,2),"V6") == 0 ||
                    String.Compare(pszRelease.Substring(0,2),"V5") == 0)
                {
                    type = "Professional edition";
                }
            }
            else if (String.Compare(pszFeature, ENTERPRISE) == 0)
            {
                if (String.Compare(pszRelease.Substring(0, 2),"V8") == 0 ||
                    String.Compare(pszRelease.Substring(0, 2),"V7") == 0 ||
                    String.Compare(pszRelease.Substring(0, 2),"V6") == 0)
                {
                    type = "centric";
                }
                type = "newlook enterprise";
            }
            else if (String.Compare(pszFeature, OPENLOOK) == 0)
            {
                type = "openlook";
            }
            else
            {
                type = "soarchitect";
            }

            // Logs the count and the key under the chosen name.
            this.message("{0} users                {1}\r\n", type, lMaxUsers);
            this.message("{0} license key          {0,6}-{0,6}-{0,6}\r\n", type, strKey, strKey.Substring(6), strKey.Substring(12));

            // The literal expiry "9999999" is shown as blank here, just as callAddLicKey leaves
            // out EXPDATE for it.
            if (String.Compare(pszExpiry, "9999999") == 0)
            {
                this.message("{0} expiry date          \r\n", type);
                this.message("(leave expiry date blank when prompted by the License Wizard)\r\n");
            }
            else
            {
                // Otherwise the expiry text is split into day, month and year pieces, with the
                // century chosen by its first character: '1' gives "20" and anything else gives
                // "19".
                this.message("{0} expiry date          Day {0,2} Month {1,2} Year {2,2}{3,2}\r\n", type,
                    pszExpiry.Substring(5), pszExpiry.Substring(3), pszExpiry[0] == '1' ? "20" : "19",
                    pszExpiry.Substring(1));
                this.message("(enter date in IBM i's system value 'QDATFMT' format)\r\n");
            }
        }

        // General functions
        private void callRemoteProcedure(HostProgramCall remoteProcedure, bool wantMessages = true)
        {
            // Runs the host program call to completion through the dispatcher. An RpcException is
            // logged and rethrown; other exceptions pass through without a log line.
            try
            {
                // The parameter list goes in as well as the call, and output parameters such as
                // QLZAGENK's returned key are read back from that list afterwards.
                m_Dispatcher.Run(() => m_Rpc.CallRemoteProcedureAsync(remoteProcedure, remoteProcedure.pParmList, wantMessages), CancellationToken.None);
            }
            catch (RpcException ex)
            {
                // A non-zero socket error means the call never reached the program, so only the
                // transport failure is logged.
                if (ex.SockError != 0)
                {
                    this.message("Unable to call program '{0}' - '{1}' ({2}).\r\n",
                        remoteProcedure.Name, ex.Message, ex.SockError);
                    throw;
                }
                else
                {
                    // A zero socket error means the program ran and reported an error; its code
                    // and host messages are logged, each message indented with a tab.
                    this.message("Program '{0}' returned: {1} ({2}).\r\n",
                        remoteProcedure.Name, ex.Message, ex.ErrorCode);
                }
                if (ex.Messages != null)
                {
                    foreach (string message in ex.Messages)
                    {
                        this.message("\t{0}\r\n", message);
                    }
                }
                // Rethrown in both branches, so every program error stops setLicense.
                throw;
            }
        }

        private void callRemoteCommand(string command, bool wantMessages = true)
        {
            // Same error handling as callRemoteProcedure, but for a CL command string.
            try
            {
                // The command text is passed as it stands; building a valid command, including
                // quoting, is up to the caller.
                m_Dispatcher.Run(() => this.m_Rpc.CallRemoteCommandAsync(command, wantMessages), CancellationToken.None);
            }
            catch (RpcException ex)
            {
                // A socket failure is logged with the command text and rethrown; a command error
                // also logs the host messages before the rethrow below.
                if (ex.SockError != 0)
                {
                    this.message("Unable to send command '{0}' - '{1}' ({2}).\r\n",
                        command, ex.Message, ex.SockError);
                    throw;
                }
                else
                {
                    this.message("Command '{0}' returned: {1} ({2}).\r\n",
                        command, ex.Message, ex.ErrorCode);
                }
                if (ex.Messages != null)
                {
                    foreach (string message in ex.Messages)
                    {
                        this.message("\t{0}\r\n", message);
                    }
                }
                throw;
            }
        }

        /// <summary>
        /// Logs which feature is being keyed, builds an ADDLICKEY command from the product
        /// constants and the given serial, key, count and expiry, and runs it as a remote command.
        /// strProcessor is not used in building the command.
        /// </summary>
        private void callAddLicKey(string pszFeature, string strKey, int lMaxUsers, string strSerial, string strProcessor,
            string strExpiry)
        {
            // Starts a log line that each branch below finishes, so the message reads as one line.
            this.message("Add license key");

            if (String.Compare(pszFeature, ILOOK) == 0)
            {
                this.message(" for ilook.\r\n");
            }
            else if (String.Compare(pszFeature, LITECLIENT) == 0)
            {
                this.message(" for Newlook Liteclient.\r\n");
            }
            else if (String.Compare(pszFeature, LOOKDIRECT) == 0)
            {
                this.message(" for Newlook Direct.\r\n");
            }
            else if (String.Compare(pszFeature, SMARTCLIENT) == 0)
            {
                this.message(" for Newlook Smartclient.\r\n");
            }
            else if (String.Compare(pszFeature, STANDARD) == 0)
            {
                this.message(" for Newlook Standard.\r\n");
            }
            else if (String.Compare(pszFeature, ENTERPRISE) == 0)
            {
                this.message(" for Newlook Enterprise.\r\n");
            }
            else if (String.Compare(pszFeature, SOARCHITECT) == 0)
            {
                this.message(" for Newlook Developer.\r\n");
            }
            else if (String.Compare(pszFeature, OPENLOOK) == 0)
            {
                this.message(" for Openlook.\r\n");
            }
            else
            {
                this.message(".\r\n");
            }

            // Every value taken from settings goes through clToken or quote-doubling before it
            // enters the command text.
            StringBuilder strCommand = new StringBuilder();
            strCommand.Append("ADDLICKEY LICKEYINP(*PROMPT) PRDID(" + PRODID + ") LICTRM(" + RELEASE + ") FEATURE(" + pszFeature + ") SERIAL(");
            // Keeps only the last seven characters of a longer serial; for example, "10ABCDEF9"
            // becomes "ABCDEF9". The default "*LOCAL" is kept whole, because clToken keeps '*'.
            if (strSerial.Length > 7)
            {
                strCommand.Append(clToken(strSerial.Substring(strSerial.Length - 7)));
            }
            else
            {
                strCommand.Append(clToken(strSerial));
            }
            strCommand.Append(") LICKEY(");
            // The key is cut into three six-character groups at offsets 0, 6 and 12. Characters
            // past 18 are ignored, and a shorter key throws ArgumentOutOfRangeException, which
            // ends setLicense.
            strCommand.Append(clToken(strKey.Substring(0, 6)));
            strCommand.Append(" ");
            strCommand.Append(clToken(strKey.Substring(6, 6)));
            strCommand.Append(" ");
            strCommand.Append(clToken(strKey.Substring(12, 6)));
            strCommand.Append(") USGLMT(");
            // -1 is the only value turned into *NOMAX; any other number, including 0 or other
            // negatives, goes in as written.
            if (lMaxUsers == -1)
            {
                strCommand.Append("*NOMAX");
            }
            else
            {
                strCommand.Append(lMaxUsers.ToString());
            }
            strCommand.Append(") VNDDTA(" + VENDDATA + ")");
            // EXPDATE is added only for an expiry that is non-empty and is neither "*NONE" nor
            // "9999999".
            if (!String.IsNullOrEmpty(strExpiry) && String.Compare(strExpiry, "*NONE") != 0 && String.Compare(strExpiry, "9999999") != 0)
            {
                strCommand.Append(" EXPDATE(");
                string strDate = strExpiry;
                // Removes one leading and one trailing single quote if present, so an
                // already-quoted expiry is not quoted twice.
                if (strDate.Length > 0 && strDate[0] == '\'')
                {
                    strDate = strDate.Substring(1);
                }
                if (strDate.Length > 0 && strDate.Last() == '\'')
                {
                    strDate = strDate.Substring(0, strDate.Length - 1);
                }
                strCommand.Append("'");
                // Inner quotes are doubled for the CL string literal; for example, 'x'y' becomes
                // x'y after the strip and 'x''y' in the command.
                strCommand.Append(strDate.Replace("'", "''"));
                strCommand.Append("'");
                strCommand.Append(")");
            }

            // Uses wantMessages true, so a rejected key logs the host messages and, through the
            // rethrow, stops setLicense before the remaining features.
            this.callRemoteCommand(strCommand.ToString());
        }

        /// <summary>
        /// Keeps only letters, digits and '*' and drops everything else; for example, "AB-12 3"
        /// becomes "AB123". An empty result gives an empty token in the command.
        /// </summary>
        private static string clToken(string value)
        {
            // char.IsLetterOrDigit also accepts non-ASCII letters and digits.
            return new string(value.Where(ch => char.IsLetterOrDigit(ch) || ch == '*').ToArray());
        }

        /// <summary>
        /// Appends formatted text to the status log; the helpers pass host and exception text
        /// straight through, sometimes as the format itself.
        /// </summary>
        private void message(string format, params object[] args)
        {
            // Text passed as format goes through String.Format even with no arguments, so braces
            // in it are read as placeholders.
            m_strStatus += String.Format(format, args);
        }

    }
}
