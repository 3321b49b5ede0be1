/*
 * Sets up a product's licensing on an IBM i host over a remote-call connection, then registers
 * feature license keys there. setLicense opens the session through Connect and runs a fixed
 * sequence of CL commands and system API calls. These create a library, delete and recreate a
 * message file, a product definition and a product load, package the base option, and add license
 * information for eight feature codes. It then issues one ADDLICKEY for each feature whose count
 * or key qualifies. The get/set pairs only hold the serial number, processor and per-feature
 * count, key and expiry that this last step reads. Each step appends progress text to a shared
 * status string, and the call helpers log and rethrow any RpcException, so the first failing step
 * ends the run and setLicense returns false with the log readable through getStatus.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using ixrinia.Communications;
using ixrinia.Utilities;

namespace ixrinia.ApplicationContext
{
    /// <summary>
    /// Each setLicense call opens a fresh session through Connect, so one object can be adjusted
    /// through its setters and run again.
    /// </summary>
    public class HostLicenseConfiguration
    {
        /// <summary>
        /// Padded to ten characters so that appending it to a ten-character object name such as
        /// PRODDFN or PRODLOAD gives the twenty-character object-plus-library qualified name the
        /// APIs take; trimming it would leave those names short.
        /// </summary>
        private const string LIBRARY        = "NEWLOOK   ";
        private const string LIBRARY_SHORT  = "NEWLOOK";
        private const string PRODID         = "1NWLOOK";
        /// <summary>
        /// PRODDFN and PRODLOAD both hold ten characters, so PRODDFN + LIBRARY and PRODLOAD +
        /// LIBRARY are both twenty long; callQLICOBJD relies on that when it swaps one for the
        /// other in a parameter whose ParmLen it leaves unchanged.
        /// </summary>
        private const string PRODDFN        = "NEWLOOK100";
        private const string PRODLOAD       = "NEWLOOK100";
        /// <summary>
        /// PRODID (seven characters) followed by VERSION (six) forms the thirteen-character value
        /// that fills CHGOBJINFO.licprog, and with a four-character feature code appended gives the
        /// seventeen-character IDs sent to QLZADDLI.
        /// </summary>
        private const string VERSION        = "V0R0M0";
        private const string RELEASE        = "V0R0  ";
        private const string VENDPWD        = "VENDORPASS";
        /// <summary>
        /// Eight blanks, written at offset 37 of the 45-byte LICT0100 buffer in callQLZAGENK so
        /// that buffer ends exactly at byte 44; also sent as the VNDDTA value of ADDLICKEY.
        /// </summary>
        private const string VENDDATA       = "        ";
        private const string OBJDESC        = "ixrinia product suite version 10.0           ";

        /// <summary>
        /// Eighteen characters, the length callAddLicKey needs to cut a key into three groups of
        /// six; every feature key starts with this value.
        /// </summary>
        private const string ZERODISTRIBUTORKEY = "000000000000000000";

        /// <summary>
        /// Four-character feature codes. The numeric ones also appear as literals in the QSZCRTPD
        /// option list, the ADDMSGD message IDs and the QLZADDLI product IDs, so adding or
        /// renumbering a feature means changing all of those places together.
        /// </summary>
        private const string BASEFEATURE        = "0000";
        private const string SMARTCLIENT        = "5001";
        private const string STANDARD           = "5002";
        private const string ENTERPRISE         = "5003";
        private const string SOARCHITECT        = "5004";
        private const string LITECLIENT         = "5005";
        private const string ILOOK              = "5006";
        private const string LOOKDIRECT         = "5010";
        private const string OPENLOOK           = "5011";

        /// <summary>
        /// Remote-call session. Connect assigns it and setLicense's using block releases it, and
        /// callRemoteProcedure and callRemoteCommand dereference it, so those helpers only work
        /// while setLicense is running.
        /// </summary>
        private NLRPC m_Rpc;
        /// <summary>
        /// Host code page taken from the connection in Connect; every EBCDICTranscoders call in
        /// this class passes it, and it stays zero until a connection succeeds.
        /// </summary>
        private Int16 m_sHostPage;

        #region CHGOBJINFO struct
        /// <summary>
        /// Changed-information record for QLICOBJD: a record count followed by three
        /// key/length/data records. The size adds up as 4 (numkey) + 8 + 4 (prdid) + 8 + 4
        /// (prdlodid) + 8 + 13 (licprog) = 49, and Pack = 1 keeps the fields back to back with no
        /// padding. Each byte array is marshalled inline as SizeConst bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1, Size = 49)]
        public struct CHGOBJINFO
        {
            /// <summary>
            /// Number of key records that follow; callQLICOBJD sets it to 3 to match prdid,
            /// prdlodid and licprog.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] numkey;
            public VARLENREC prdid_rec;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] prdid;
            public VARLENREC prdlodid_rec;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] prdlodid;
            public VARLENREC licprog_rec;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 13)]
            public byte[] licprog;
        }
        /// <summary>
        /// Header for one variable-length record: a four-byte key and a four-byte data length, both
        /// filled high byte first by callQLICOBJD, e.g. {0,0,0,13} for 13.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1, Size = 8)]
        public struct VARLENREC
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] key;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] length;
        }
        #endregion

        /// <summary>
        /// Progress and error log built by message; setLicense clears it at the start of each run.
        /// </summary>
        private string      m_strStatus;
        /// <summary>
        /// Host serial number, default *LOCAL; callAddLicKey sends only its last seven characters,
        /// after clToken, which keeps the asterisk in *LOCAL.
        /// </summary>
        private string      m_strSerial;
        private string      m_strProcessor;

        /// <summary>
        /// Each feature keeps a user count, an eighteen-character key and an expiry string. For
        /// this group and the ilook, standard, enterprise and soarchitect groups, a count above
        /// zero gates the ADDLICKEY call. For smartclient, lookdirect and openlook the key alone
        /// gates it.
        /// </summary>
        private int         m_lLiteclient;
        private string      m_strLiteclientKey;
        private string      m_strLiteclientExpiry;

        private int         m_lSmartClient;
        private string      m_strSmartClientKey;
        private string      m_strSmartClientExpiry;

        private int         m_lStandard;
        private string      m_strStandardKey;
        private string      m_strStandardExpiry;

        private int         m_lEnterprise;
        private string      m_strEnterpriseKey;
        private string      m_strEnterpriseExpiry;

        private int         m_lSoarchitect;
        private string      m_strSoarchitectKey;
        private string      m_strSoarchitectExpiry;

        private int         m_lLookdirect;
        private string      m_strLookdirectKey;
        private string      m_strLookdirectExpiry;

        private int         m_lIlook;
        private string      m_strIlookKey;
        private string      m_strIlookExpiry;

        private int         m_lOpenLook;
        private string      m_strOpenLookKey;
        private string      m_strOpenLookExpiry;

        /// <summary>
        /// Every count starts at zero, every key at ZERODISTRIBUTORKEY and every expiry empty, so
        /// ADDLICKEY gets no EXPDATE unless a caller sets one.
        /// </summary>
        public HostLicenseConfiguration()
        {
            m_strStatus       = "";
            m_strSerial       = "*LOCAL";
            m_strProcessor    = "*ANY";

            m_lLiteclient           = 0;
            m_strLiteclientKey      = ZERODISTRIBUTORKEY;
            m_strLiteclientExpiry   = "";
            m_lSmartClient          = 0;
            m_strSmartClientKey     = ZERODISTRIBUTORKEY;
            m_strSmartClientExpiry  = "";
            m_lStandard             = 0;
            m_strStandardKey        = ZERODISTRIBUTORKEY;
            m_strStandardExpiry     = "";
            m_lEnterprise           = 0;
            m_strEnterpriseKey      = ZERODISTRIBUTORKEY;
            m_strEnterpriseExpiry   = "";
            m_lSoarchitect          = 0;
            m_strSoarchitectKey     = ZERODISTRIBUTORKEY;
            m_strSoarchitectExpiry  = "";
            m_lLookdirect           = 0;
            m_strLookdirectKey      = ZERODISTRIBUTORKEY;
            m_strLookdirectExpiry   = "";
            m_lIlook                = 0;
            m_strIlookKey           = ZERODISTRIBUTORKEY;
            m_strIlookExpiry        = "";
            m_lOpenLook             = 0;
            m_strOpenLookKey        = ZERODISTRIBUTORKEY;
            m_strOpenLookExpiry     = "";

        }

        /// <summary>
        /// Dispose(false) releases nothing, so the session is only closed through Dispose() or by
        /// setLicense's using block.
        /// </summary>
        ~HostLicenseConfiguration()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Disposes and clears m_Rpc only when reached from Dispose(); the null check makes later
        /// calls skip the release.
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
        /// After setLicense returns false, this holds every message up to the failure, including
        /// the host messages the call helpers logged before rethrowing.
        /// </summary>
        public string getStatus()
        {
            return m_strStatus;
        }
        public string getHostSerialNo()
        {
            return m_strSerial;
        }
        /// <summary>
        /// A serial longer than seven characters is cut to its last seven in ADDLICKEY, e.g.
        /// ABCDEFGHIJ becomes DEFGHIJ.
        /// </summary>
        public void setHostSerialNo(string strSerial)
        {
            m_strSerial = strSerial;
        }
        public string getHostProcessor()
        {
            return m_strProcessor;
        }
        public void setHostProcessor(string strProcessor)
        {
            m_strProcessor = strProcessor;
        }

        public int getLiteclientCount()
        {
            return m_lLiteclient;
        }
        /// <summary>
        /// Any value above zero makes setLicense add a key for this feature; -1 becomes
        /// USGLMT(*NOMAX).
        /// </summary>
        public void setLiteclientCount(int lCount)
        {
            m_lLiteclient = lCount;
        }
        public string getLiteclientKey()
        {
            return m_strLiteclientKey;
        }
        /// <summary>
        /// The key needs at least eighteen characters once setLicense uses it, since callAddLicKey
        /// cuts it into three six-character groups and Substring throws on a shorter string.
        /// </summary>
        public void setLiteclientKey(string strKey)
        {
            m_strLiteclientKey = strKey;
        }
        public string getLiteclientExpiry()
        {
            return m_strLiteclientExpiry;
        }
        /// <summary>
        /// Null, empty, *NONE and 9999999 all leave EXPDATE off the ADDLICKEY command; any other
        /// text is quoted into it.
        /// </summary>
        public void setLiteclientExpiry(string strExpiry)
        {
            m_strLiteclientExpiry = strExpiry;
        }

        public int getSmartClientCount()
        {
            return m_lSmartClient;
        }
        /// <summary>
        /// setLicense does not use this count to decide whether to add the key; it only supplies
        /// USGLMT once the key qualifies.
        /// </summary>
        public void setSmartClientCount(int lCount)
        {
            m_lSmartClient = lCount;
        }
        public string getSmartClientKey()
        {
            return m_strSmartClientKey;
        }
        /// <summary>
        /// A null or empty key, or one made only of '0' characters, makes setLicense skip this
        /// feature.
        /// </summary>
        public void setSmartClientKey(string strKey)
        {
            m_strSmartClientKey = strKey;
        }
        public string getSmartClientExpiry()
        {
            return m_strSmartClientExpiry;
        }
        public void setSmartClientExpiry(string strExpiry)
        {
            m_strSmartClientExpiry = strExpiry;
        }

        public int getStandardCount()
        {
            return m_lStandard;
        }
        /// <summary>
        /// Gates the ADDLICKEY call for this feature when above zero, the same way as
        /// setLiteclientCount.
        /// </summary>
        public void setStandardCount(int lCount)
        {
            m_lStandard = lCount;
        }
        public string getStandardKey()
        {
            return m_strStandardKey;
        }
        public void setStandardKey(string strKey)
        {
            m_strStandardKey = strKey;
        }
        public string getStandardExpiry()
        {
            return m_strStandardExpiry;
        }
        public void setStandardExpiry(string strExpiry)
        {
            m_strStandardExpiry = strExpiry;
        }

        public int getEnterpriseCount()
        {
            return m_lEnterprise;
        }
        public void setEnterpriseCount(int lCount)
        {
            m_lEnterprise = lCount;
        }
        public string getEnterpriseKey()
        {
            return m_strEnterpriseKey;
        }
        public void setEnterpriseKey(string strKey)
        {
            m_strEnterpriseKey = strKey;
        }
        public string getEnterpriseExpiry()
        {
            return m_strEnterpriseExpiry;
        }
        public void setEnterpriseExpiry(string strExpiry)
        {
            m_strEnterpriseExpiry = strExpiry;
        }

        public int getSoarchitectCount()
        {
            return m_lSoarchitect;
        }
        public void setSoarchitectCount(int lCount)
        {
            m_lSoarchitect = lCount;
        }
        public string getSoarchitectKey()
        {
            return m_strSoarchitectKey;
        }
        public void setSoarchitectKey(string strKey)
        {
            m_strSoarchitectKey = strKey;
        }
        public string getSoarchitectExpiry()
        {
            return m_strSoarchitectExpiry;
        }
        public void setSoarchitectExpiry(string strExpiry)
        {
            m_strSoarchitectExpiry = strExpiry;
        }

        public int getLookdirectCount()
        {
            return m_lLookdirect;
        }
        public void setLookdirectCount(int lCount)
        {
            m_lLookdirect = lCount;
        }
        public string getLookdirectKey()
        {
            return m_strLookdirectKey;
        }
        /// <summary>
        /// As with setSmartClientKey, only a key with at least one character other than '0' makes
        /// setLicense add this feature.
        /// </summary>
        public void setLookdirectKey(string strKey)
        {
            m_strLookdirectKey = strKey;
        }
        public string getLookdirectExpiry()
        {
            return m_strLookdirectExpiry;
        }
        public void setLookdirectExpiry(string strExpiry)
        {
            m_strLookdirectExpiry = strExpiry;
        }

        public int getIlookCount()
        {
            return m_lIlook;
        }
        public void setIlookCount(int lCount)
        {
            m_lIlook = lCount;
        }
        public string getIlookKey()
        {
            return m_strIlookKey;
        }
        public void setIlookKey(string strKey)
        {
            m_strIlookKey = strKey;
        }
        public string getIlookExpiry()
        {
            return m_strIlookExpiry;
        }
        public void setIlookExpiry(string strExpiry)
        {
            m_strIlookExpiry = strExpiry;
        }

        public int getOpenLookCount()
        {
            return m_lOpenLook;
        }
        public void setOpenLookCount(int lCount)
        {
            m_lOpenLook = lCount;
        }
        public string getOpenLookKey()
        {
            return m_strOpenLookKey;
        }
        public void setOpenLookKey(string strKey)
        {
            m_strOpenLookKey = strKey;
        }
        public string getOpenLookExpiry()
        {
            return m_strOpenLookExpiry;
        }
        public void setOpenLookExpiry(string strExpiry)
        {
            m_strOpenLookExpiry = strExpiry;
        }

        /// <summary>
        /// Runs the whole host setup on one session and reports success as a bool. The steps run in
        /// a fixed order. The library and message file come first because QSZCRTPD names the NLMSG
        /// message file and the NL05xxx message IDs. The definition comes before the load, and both
        /// come before QLICOBJD changes them. Packaging and license information come before any key
        /// is added. Any exception from Connect or a step becomes a false return.
        /// </summary>
        public bool setLicense(Connection connection)
        {
            m_strStatus = "";

            // Initialize the connection.
            message("Initializing TCP/IP.\r\n");
            try
            {
                // The using block disposes the session whether the steps finish or throw, so the
                // host connection is released before the result is returned.
                using (m_Rpc = Connect(connection))
                {
                    callCrtLib();
                    callDltMsgF();
                    callCrtMsgF();
                    callAddMsgD();
                    // Each delete runs before its matching create, so a second run replaces the
                    // objects an earlier run created.
                    callQSZDLTPD();
                    callQSZCRTPD();
                    callQSZDLTPL();
                    callQSZCRTPL();
                    callQLICOBJD();
                    callQSZPKGPO();
                    callQLZADDLI();

                    // Count-gated features: a count of zero or less skips the ADDLICKEY call
                    // entirely.
                    if (m_lIlook > 0)
                    {
                        callAddLicKey(ILOOK, m_strIlookKey, m_lIlook, m_strSerial, m_strProcessor, m_strIlookExpiry);
                    }
                    if (m_lLiteclient > 0)
                    {
                        callAddLicKey(LITECLIENT, m_strLiteclientKey, m_lLiteclient, m_strSerial, m_strProcessor, m_strLiteclientExpiry);
                    }
                    // These three features are chosen by key, not count. A non-empty key with at
                    // least one character other than '0' is added whatever the count, so a count
                    // of 0 still sends USGLMT(0).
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
                // The status already holds the helper's report of what failed; "Finished." is only
                // appended on success.
                return false;
            }
            message("Finished.\r\n");

            return true;
        }

        //
        // Connect a client socket to the remote host, "as400".
        //
        private NLRPC Connect(Connection connection)
        {
            try
            {
                // Assigned to the field before connecting so both catch blocks can dispose the
                // half-open session.
                m_Rpc = new NLRPC();
                m_Rpc.Connect(connection);
                // Saved for every later EBCDIC conversion; this runs only after the session
                // connects, so a failed connection leaves the previous value.
                m_sHostPage = (Int16)connection.HostCodePage;
                message("Connected as '{0}'.\r\n", connection.Username);
            }
            catch(RpcException e)
            {
                m_Rpc.Dispose();
                m_Rpc = null;
                message(e.Message);
                // A refused connection gets troubleshooting text for the host's remote command
                // server. Any other non-zero socket error is shown as its number and its
                // SocketError name, e.g. 10060 prints TimedOut.
                if (e.SockError == (int)SocketError.ConnectionRefused)
                {
                    message("\r\n");
                    message("The connection has been refused by IBM i. This\r\n");
                    message("usually means that the TCP/IP Remote Command Server\r\n");
                    message("has not been started or the port specified is incorrect.\r\n");
                    message("\r\n");
                    message("Ensure the Remote Command Server is started by issuing\r\n");
                    message("the command:\r\n");
                    message("    STRHOSTSVR *RMTCMD\r\n");
                    message("\r\n");
                    message("Check the port the Remote Command Server is using by\r\n");
                    message("issuing the command:\r\n");
                    message("    WRKTCPSTS OPTION(*CNN)\r\n");
                    message("and then press F14 to display the port for as-rmtcmd.\r\n");
                    message("\r\n");
                }
                else if(e.SockError != 0)
                {
                    message("Unable to connect - ({0}).\r\n", e.SockError);
                    message("        {0}.\r\n", ((SocketError)e.SockError).ToString());
                }
                // Host messages attached to the exception are appended after the socket detail,
                // each exactly as received.
                if (e.Messages != null)
                {
                    foreach (string msg in e.Messages)
                    {
                        message(msg);
                    }
                }
                // Rethrown so setLicense's catch turns the failure into false, with the status
                // already explaining it.
                throw;
            }
            catch (Exception)
            {
                // Other failures are cleaned up and rethrown the same way but add nothing to the
                // status.
                m_Rpc.Dispose();
                m_Rpc = null;
                throw;
            }
            return m_Rpc;
        }

        /// <summary>
        /// Creates the library that the message file, product definition and product load are
        /// qualified with.
        /// </summary>
        private void callCrtLib()
        {
            message("Create library.\r\n");
            callRemoteCommand("CRTLIB NEWLOOK TEXT('newlook')", false);
        }

        /// <summary>
        /// Deleting first lets callCrtMsgF succeed on a host where the message file is left over
        /// from an earlier run.
        /// </summary>
        private void callDltMsgF()
        {
            message("Delete message file.\r\n");
            callRemoteCommand("DLTMSGF MSGF(NEWLOOK/NLMSG)", false);
        }

        private void callCrtMsgF()
        {
            message("Create message file.\r\n");
            callRemoteCommand("CRTMSGF MSGF(NEWLOOK/NLMSG) TEXT('newlook message file')");
        }

        /// <summary>
        /// Adds one message per feature code. These IDs are the ones the QSZCRTPD option list
        /// refers to, so each option entry needs a matching message here; the add order need not
        /// follow the option numbering.
        /// </summary>
        private void callAddMsgD()
        {
            message("Add message descriptions.\r\n");
            callRemoteCommand("ADDMSGD MSGID(NL05001) MSGF(NEWLOOK/NLMSG) MSG('smartclient')");
            callRemoteCommand("ADDMSGD MSGID(NL05002) MSGF(NEWLOOK/NLMSG) MSG('newlook standard')");
            callRemoteCommand("ADDMSGD MSGID(NL05003) MSGF(NEWLOOK/NLMSG) MSG('newlook enterprise')");
            callRemoteCommand("ADDMSGD MSGID(NL05004) MSGF(NEWLOOK/NLMSG) MSG('soarchitect')");
            callRemoteCommand("ADDMSGD MSGID(NL05005) MSGF(NEWLOOK/NLMSG) MSG('liteclient')");
            callRemoteCommand("ADDMSGD MSGID(NL05010) MSGF(NEWLOOK/NLMSG) MSG('lookdirect')");
            callRemoteCommand("ADDMSGD MSGID(NL05006) MSGF(NEWLOOK/NLMSG) MSG('ilook')");
            callRemoteCommand("ADDMSGD MSGID(NL05011) MSGF(NEWLOOK/NLMSG) MSG('openlook')");
        }

        /// <summary>
        /// Removes the product definition PRODDFN in LIBRARY so callQSZCRTPD can recreate it.
        /// </summary>
        private void callQSZDLTPD()
        {
            // Remove the product definition.
            RemoteProc remoteProcedure  = new RemoteProc();
            remoteProcedure.Name        = "QSZDLTPD";
            remoteProcedure.LibName     = "*LIBL";

            // Parameter 1: IN - Qualified product definition name.
            byte[] data = EBCDICTranscoders.ToBytes(m_sHostPage, PRODDFN + LIBRARY);
            // Twenty bytes: the ten-character definition name, then the ten-character library.
            remoteProcedure.pParmList.AddParameter(new RPCParameter { ParmUsage = (int)RPCParameter.USAGE.USAGE_INPUT, ParmVal = data, ParmLen = data.Length });
            // Parameter 2: ERROR
            byte[] qwcea = new byte[16];
            // Zeroed sixteen-byte error-code area with the layout listed in callQLZAGENK's
            // comment; every API call in this class passes one as its last parameter.
            remoteProcedure.pParmList.AddParameter(new RPCParameter { ParmUsage = (int)RPCParameter.USAGE.USAGE_INPUTOUTPUT, ParmVal = qwcea, ParmLen = qwcea.Length });

            message("Delete product definition.\r\n");
            callRemoteProcedure(remoteProcedure, false);
        }

        /// <summary>
        /// Builds the product definition from fixed-width text parameters. Every literal is padded
        /// to its field width, so changing a value means keeping its padding.
        /// </summary>
        private void callQSZCRTPD()
        {
            RemoteProc remoteProcedure  = new RemoteProc();
            remoteProcedure.Name        = "QSZCRTPD";
            remoteProcedure.LibName     = "*LIBL";

            // Create the product definition.
            message("Create product definition.\r\n");

            // Parameter 1: IN - Qualified product definition name.
            byte[] data = EBCDICTranscoders.ToBytes(m_sHostPage, PRODDFN + LIBRARY);
            remoteProcedure.pParmList.AddParameter(new RPCParameter { ParmUsage = (int)RPCParameter.USAGE.USAGE_INPUT, ParmVal = data, ParmLen = data.Length });

            // Parameter 2: IN - Product definition header information.
            data = EBCDICTranscoders.ToBytes(m_sHostPage,
                   PRODID +
                   VERSION +
                   "NLMSG     " +
                   "1995      " +
                   "*CURRENT  " +
                   "971001" +
                   "*YES" +
                   "*PHONE    " +
                   "61355501234   " +
                   "                                ");
            // Header fields run back to back with no separators, at widths 7, 6, 10, 10, 10, 6, 4,
            // 10, 14 and 32 characters, 109 in all.
            remoteProcedure.pParmList.AddParameter(new RPCParameter { ParmUsage = (int)RPCParameter.USAGE.USAGE_INPUT, ParmVal = data, ParmLen = data.Length });

            // Parameter 3: IN - The options included.
            data = EBCDICTranscoders.ToBytes(m_sHostPage,
                   "0000" +
                   "NL05001" + "*ALWDYNNAM" + "5001" +
                   "                " +
                   "0001" +
                   "NL05002" + "*ALWDYNNAM" + "5002" +
                   "                " +
                   "0002" +
                   "NL05003" + "*ALWDYNNAM" + "5003" +
                   "                " +
                   "0003" +
                   "NL05004" + "*ALWDYNNAM" + "5004" +
                   "                " +
                   "0004" +
                   "NL05005" + "*ALWDYNNAM" + "5005" +
                   "                " +
                   "0005" +
                   "NL05010" + "*ALWDYNNAM" + "5010" +
                   "                " +
                   "0006" +
                   "NL05006" + "*ALWDYNNAM" + "5006" +
                   "                " +
                   "0007" +
                   "NL05011" + "*ALWDYNNAM" + "5011" +
                   "                ");

            // Eight option entries of 41 characters each: a four-digit option number, a
            // seven-character message ID, *ALWDYNNAM, a four-character feature code and sixteen
            // blanks. Option 0000 pairs with 5001, 0001 with 5002 and so on, so option numbers and
            // feature codes differ.
            remoteProcedure.pParmList.AddParameter(new RPCParameter { ParmUsage = (int)RPCParameter.USAGE.USAGE_INPUT, ParmVal = data, ParmLen = data.Length });

            // Parameter 4: IN - Counter for # of opts in parameter 3.
            data = new byte[] { 0, 0, 0, 8 };
            // Big-endian entry count for parameter 3. It must equal the number of 41-character
            // entries there, currently 8.
            remoteProcedure.pParmList.AddParameter(new RPCParameter { ParmUsage = (int)RPCParameter.USAGE.USAGE_INPUT, ParmVal = data, ParmLen = data.Length });

            // Parameter 5: IN - Language identification.
            data = EBCDICTranscoders.ToBytes(m_sHostPage, "*IBMLNG 0000        ");
            remoteProcedure.pParmList.AddParameter(new RPCParameter { ParmUsage = (int)RPCParameter.USAGE.USAGE_INPUT, ParmVal = data, ParmLen = data.Length });

            // Parameter 6: IN - Number of language entries.
            data = new byte[] { 0, 0, 0, 1 };
            // One language entry, matching the single entry in parameter 5.
            remoteProcedure.pParmList.AddParameter(new RPCParameter { ParmUsage = (int)RPCParameter.USAGE.USAGE_INPUT, ParmVal = data, ParmLen = data.Length });

            // Parameter 7: IN - Product description.
            data = EBCDICTranscoders.ToBytes(m_sHostPage, OBJDESC);
            remoteProcedure.pParmList.AddParameter(new RPCParameter { ParmUsage = (int)RPCParameter.USAGE.USAGE_INPUT, ParmVal = data, ParmLen = data.Length });

            // Parameter 8: IN - Public authority.
            data = EBCDICTranscoders.ToBytes(m_sHostPage, "*USE      ");
            remoteProcedure.pParmList.AddParameter(new RPCParameter { ParmUsage = (int)RPCParameter.USAGE.USAGE_INPUT, ParmVal = data, ParmLen = data.Length });

            // Parameter 9: ERROR
            byte[] qwcea = new byte[16];
            remoteProcedure.pParmList.AddParameter(new RPCParameter { ParmUsage = (int)RPCParameter.USAGE.USAGE_INPUTOUTPUT, ParmVal = qwcea, ParmLen = qwcea.Length });

            // Called with messages requested, unlike the deletes and CRTLIB.
            callRemoteProcedure(remoteProcedure);
        }

        private void callQSZDLTPL()
        {
            RemoteProc remoteProcedure  = new RemoteProc();
            remoteProcedure.Name        = "QSZDLTPL";
            remoteProcedure.LibName     = "*LIBL";

            message("Delete product load.\r\n");

            // Parameter 1: IN - Product-load identification.
            var data = EBCDICTranscoders.ToBytes(m_sHostPage, PRODLOAD + LIBRARY);
            // Qualified twenty-character load name, PRODLOAD followed by LIBRARY.
            remoteProcedure.pParmList.AddParameter(new RPCParameter { ParmUsage = (int)RPCParameter.USAGE.USAGE_INPUT, ParmVal = data, ParmLen = data.Length });

            // Parameter 2: ERROR
            byte[] qwcea = new byte[16];
            remoteProcedure.pParmList.AddParameter(new RPCParameter { ParmUsage = (int)RPCParameter.USAGE.USAGE_INPUTOUTPUT, ParmVal = qwcea, ParmLen = qwcea.Length });

            callRemoteProcedure(remoteProcedure, false);
        }

        private void callQSZCRTPL()
        {
            RemoteProc remoteProcedure  = new RemoteProc();
            remoteProcedure.Name        = "QSZCRTPL";
            remoteProcedure.LibName     = "*LIBL";

            message("Create product load.\r\n");

            // Parameter 1: IN - Product-load identification.
            var data = EBCDICTranscoders.ToBytes(m_sHostPage, PRODLOAD);
            // Only the ten-character load name, without a library, unlike the delete and QLICOBJD
            // calls.
            remoteProcedure.pParmList.AddParameter(new RPCParameter { ParmUsage = (int)RPCParameter.USAGE.USAGE_INPUT, ParmVal = data, ParmLen = data.Length });

            // Parameter 2: IN - Header information for the product load.
            data = EBCDICTranscoders.ToBytes(m_sHostPage, PRODID + VERSION + "0000" +
                   "*CODE     " +
                   "*CODEDFT" +
                   "*PHONE    " +
                   "61355501234   " + "V3R1M0" + "                      ");
            // The 0000 after VERSION is the base option, the same option QSZPKGPO later packages;
            // the other fields are fixed-width text padded with blanks.
            remoteProcedure.pParmList.AddParameter(new RPCParameter { ParmUsage = (int)RPCParameter.USAGE.USAGE_INPUT, ParmVal = data, ParmLen = data.Length });

            // Parameter 3: IN - Free Format Product Code Information.
            data = EBCDICTranscoders.ToBytes(m_sHostPage, "          ");
            remoteProcedure.pParmList.AddParameter(new RPCParameter { ParmUsage = (int)RPCParameter.USAGE.USAGE_INPUT, ParmVal = data, ParmLen = data.Length });

            // Parameter 4: IN - Functional Library Information.
            data = EBCDICTranscoders.ToBytes(m_sHostPage, "*PRDDFN   " + "*DVLLIB   " + "*NONE     ");
            remoteProcedure.pParmList.AddParameter(new RPCParameter { ParmUsage = (int)RPCParameter.USAGE.USAGE_INPUT, ParmVal = data, ParmLen = data.Length });

            // Parameter 5: IN - Blanks.
            data = EBCDICTranscoders.ToBytes(m_sHostPage, "                              ");
            remoteProcedure.pParmList.AddParameter(new RPCParameter { ParmUsage = (int)RPCParameter.USAGE.USAGE_INPUT, ParmVal = data, ParmLen = data.Length });

            // Parameter 6: IN - Number of Text ID / TEXID parameter reference keys.
            data = new byte[4];
            // Four zero bytes give a count of zero; parameters 6, 8 and 10 all send zero this way.
            remoteProcedure.pParmList.AddParameter(new RPCParameter { ParmUsage = (int)RPCParameter.USAGE.USAGE_INPUT, ParmVal = data, ParmLen = data.Length });

            // Parameter 7: IN - Object option for product load or OPTID parameter reference key.
            data = EBCDICTranscoders.ToBytes(m_sHostPage, "                    ");
            remoteProcedure.pParmList.AddParameter(new RPCParameter { ParmUsage = (int)RPCParameter.USAGE.USAGE_INPUT, ParmVal = data, ParmLen = data.Length });

            // Parameter 8: IN - Number of Option / OPTID parameter reference keys.
            data = new byte[4];
            remoteProcedure.pParmList.AddParameter(new RPCParameter { ParmUsage = (int)RPCParameter.USAGE.USAGE_INPUT, ParmVal = data, ParmLen = data.Length });

            // Parameter 9: IN - Product load description / text ID.
            data = EBCDICTranscoders.ToBytes(m_sHostPage, "                                                                    " +
                    "                                                                    ");
            // An all-blank description buffer.
            remoteProcedure.pParmList.AddParameter(new RPCParameter { ParmUsage = (int)RPCParameter.USAGE.USAGE_INPUT, ParmVal = data, ParmLen = data.Length });

            // Parameter 10: IN - Number of categories.
            data = new byte[4];
            remoteProcedure.pParmList.AddParameter(new RPCParameter { ParmUsage = (int)RPCParameter.USAGE.USAGE_INPUT, ParmVal = data, ParmLen = data.Length });

            // Parameter 11: IN - License program description.
            data = EBCDICTranscoders.ToBytes(m_sHostPage, OBJDESC);
            remoteProcedure.pParmList.AddParameter(new RPCParameter { ParmUsage = (int)RPCParameter.USAGE.USAGE_INPUT, ParmVal = data, ParmLen = data.Length });

            // Parameter 12: IN - Public authority.
            data = EBCDICTranscoders.ToBytes(m_sHostPage, "*USE      ");
            remoteProcedure.pParmList.AddParameter(new RPCParameter { ParmUsage = (int)RPCParameter.USAGE.USAGE_INPUT, ParmVal = data, ParmLen = data.Length });

            // Parameter 13: ERROR
            byte[] qwcea = new byte[16];
            remoteProcedure.pParmList.AddParameter(new RPCParameter { ParmUsage = (int)RPCParameter.USAGE.USAGE_INPUTOUTPUT, ParmVal = qwcea, ParmLen = qwcea.Length });

            callRemoteProcedure(remoteProcedure);
        }

        /// <summary>
        /// Changes the same three attributes on two objects using one parameter list: first the
        /// product load, then the product definition.
        /// </summary>
        private void callQLICOBJD()
        {
            RemoteProc remoteProcedure  = new RemoteProc();
            remoteProcedure.Name        = "QLICOBJD";
            remoteProcedure.LibName     = "*LIBL";

            CHGOBJINFO info = new CHGOBJINFO();

            message("Change product description.\r\n");

            // Parameter 1: OUT - Returned library name.
            byte[] data = new byte[10];
            // Ten-byte output buffer that the call fills with a library name.
            remoteProcedure.pParmList.AddParameter(new RPCParameter { ParmUsage = (int)RPCParameter.USAGE.USAGE_OUTPUT, ParmVal = data, ParmLen = data.Length });

            // Parameter 2: IN - Qualified object name.
            data = EBCDICTranscoders.ToBytes(m_sHostPage, PRODLOAD + LIBRARY);
            // Kept in locals so that the second call can swap their values in place.
            var productParameter = new RPCParameter { ParmUsage = (int)RPCParameter.USAGE.USAGE_INPUT, ParmVal = data, ParmLen = data.Length };
            remoteProcedure.pParmList.AddParameter(productParameter);

            // Parameter 3: IN - Object type
            data = EBCDICTranscoders.ToBytes(m_sHostPage, "*PRDLOD   ");
            var productNameParameter = new RPCParameter { ParmUsage = (int)RPCParameter.USAGE.USAGE_INPUT, ParmVal = data, ParmLen = data.Length };
            remoteProcedure.pParmList.AddParameter(productNameParameter);

            // Parameter 4: IN - Changed information record
            info.numkey             = new byte[] { 0, 0, 0, 3 };
            info.prdid              = EBCDICTranscoders.ToBytes(m_sHostPage, BASEFEATURE);
            info.prdid_rec.key      = new byte[] { 0, 0, 0, 13 };
            info.prdid_rec.length   = new byte[] { 0, 0, 0, 4 };
            info.prdlodid           = EBCDICTranscoders.ToBytes(m_sHostPage, SMARTCLIENT);
            info.prdlodid_rec.key   = new byte[] { 0, 0, 0, 12 };
            info.prdlodid_rec.length = new byte[] { 0, 0, 0, 4 };
            info.licprog                = EBCDICTranscoders.ToBytes(m_sHostPage, PRODID + VERSION);
            info.licprog_rec.key        = new byte[] { 0, 0, 0, 5 };
            info.licprog_rec.length     = new byte[] { 0, 0, 0, 13 };

            // Turns the struct into the 49-byte buffer sent as parameter 4.
            data = MarshalHelper.RawSerialize(info, true);

            remoteProcedure.pParmList.AddParameter(new RPCParameter { ParmUsage = (int)RPCParameter.USAGE.USAGE_INPUT, ParmVal = data, ParmLen = data.Length });

            // Parameter 5: ERROR
            var qwcea = new byte[16];
            remoteProcedure.pParmList.AddParameter(new RPCParameter { ParmUsage = (int)RPCParameter.USAGE.USAGE_INPUTOUTPUT, ParmVal = qwcea, ParmLen = qwcea.Length });

            callRemoteProcedure(remoteProcedure);

            // Replacing ParmVal without touching ParmLen works only because both new values are as
            // long as the old ones, twenty and ten characters.
            productParameter.ParmVal = EBCDICTranscoders.ToBytes(m_sHostPage, PRODDFN + LIBRARY);
            productNameParameter.ParmVal = EBCDICTranscoders.ToBytes(m_sHostPage, "*PRDDFN   ");

            // Same records and error area, now applied to the product definition.
            callRemoteProcedure(remoteProcedure);
        }

        /// <summary>
        /// Packages option 0000 of the product and release; it needs the definition and load
        /// created by the earlier steps.
        /// </summary>
        private void callQSZPKGPO()
        {
            RemoteProc remoteProcedure  = new RemoteProc();
            remoteProcedure.Name        = "QSZPKGPO";
            remoteProcedure.LibName     = "*LIBL";

            message("Package product option.\r\n");

            // Parameter 1: IN - Option/Product/Release/Load
            var data = EBCDICTranscoders.ToBytes(m_sHostPage, "0000" + PRODID + VERSION + "*ALL              ");
            // Four-character option, PRODID, VERSION and the *ALL load field, with blanks padding
            // it to its width.
            remoteProcedure.pParmList.AddParameter(new RPCParameter { ParmUsage = (int)RPCParameter.USAGE.USAGE_INPUT, ParmVal = data, ParmLen = data.Length });

            // Parameter 2: IN - Required
            data = EBCDICTranscoders.ToBytes(m_sHostPage, "*YES");
            remoteProcedure.pParmList.AddParameter(new RPCParameter { ParmUsage = (int)RPCParameter.USAGE.USAGE_INPUT, ParmVal = data, ParmLen = data.Length });

            // Parameter 3: IN - Independent
            data = EBCDICTranscoders.ToBytes(m_sHostPage, "*NO  ");
            remoteProcedure.pParmList.AddParameter(new RPCParameter { ParmUsage = (int)RPCParameter.USAGE.USAGE_INPUT, ParmVal = data, ParmLen = data.Length });

            // Parameter 4: ERROR
            var qwcea = new byte[16];
            remoteProcedure.pParmList.AddParameter(new RPCParameter { ParmUsage = (int)RPCParameter.USAGE.USAGE_INPUTOUTPUT, ParmVal = qwcea, ParmLen = qwcea.Length });

            callRemoteProcedure(remoteProcedure);
        }

        /// <summary>
        /// Adds license information for each of the eight feature codes in turn, reusing one
        /// parameter list.
        /// </summary>
        private void callQLZADDLI()
        {
            RemoteProc remoteProcedure  = new RemoteProc();
            remoteProcedure.Name        = "QLZADDLI";
            remoteProcedure.LibName     = "*LIBL";

            message("Add license information.\r\n");

            // Parameter 1: IN - Product/Release/Feature
            byte[] data = EBCDICTranscoders.ToBytes(m_sHostPage, "1NWLOOKV0R0M05001");
            // Seventeen characters: PRODID, VERSION and a feature code, e.g. 1NWLOOK + V0R0M0 +
            // 5001. Only this parameter changes between the calls below.
            var QLIBPRDID = new RPCParameter { ParmUsage = (int)RPCParameter.USAGE.USAGE_INPUT, ParmVal = data, ParmLen = data.Length };
            remoteProcedure.pParmList.AddParameter(QLIBPRDID);

            // Parameter 2: IN - LICP0100
            data = EBCDICTranscoders.ToBytes(m_sHostPage, "LICP0100");
            remoteProcedure.pParmList.AddParameter(new RPCParameter { ParmUsage = (int)RPCParameter.USAGE.USAGE_INPUT, ParmVal = data, ParmLen = data.Length });

            // Parameter 3: IN - License information
            byte[] licensedata1 = EBCDICTranscoders.ToBytes(m_sHostPage, "0103");
            byte[] licensedata2 = EBCDICTranscoders.ToBytes(m_sHostPage, "20" + VENDPWD);
            byte[] licensedata3 = EBCDICTranscoders.ToBytes(m_sHostPage, "0");
            // Mixes text and binary: EBCDIC text, four zero bytes, more text, four zero bytes,
            // then one character. ParmLen is the total length of the joined array.
            byte[] data1 = licensedata1.Concat(new byte[4]).Concat(licensedata2).Concat(new byte[4]).Concat(licensedata3).ToArray();
            remoteProcedure.pParmList.AddParameter(new RPCParameter { ParmUsage = (int)RPCParameter.USAGE.USAGE_INPUT, ParmVal = data1, ParmLen = data1.Length });

            // Parameter 4: IN - LICI0100
            data = EBCDICTranscoders.ToBytes(m_sHostPage, "LICI0100");
            remoteProcedure.pParmList.AddParameter(new RPCParameter { ParmUsage = (int)RPCParameter.USAGE.USAGE_INPUT, ParmVal = data, ParmLen = data.Length });

            // Parameter 5: ERROR
            byte[] qwcea = new byte[16];
            remoteProcedure.pParmList.AddParameter(new RPCParameter { ParmUsage = (int)RPCParameter.USAGE.USAGE_INPUTOUTPUT, ParmVal = qwcea, ParmLen = qwcea.Length });

            // Covers feature 5001; each following call reuses the list after changing only the
            // product ID.
            callRemoteProcedure(remoteProcedure);

            // add processor limit 3 licences in one call doesn't work so let's do it 5001,k/5002,k/5003,k/5004,k/5005,k/5010,k/5006,k/5011,k
            QLIBPRDID.ParmVal = EBCDICTranscoders.ToBytes(m_sHostPage, "1NWLOOKV0R0M05002");
            callRemoteProcedure(remoteProcedure);
            QLIBPRDID.ParmVal = EBCDICTranscoders.ToBytes(m_sHostPage, "1NWLOOKV0R0M05003");
            callRemoteProcedure(remoteProcedure);
            QLIBPRDID.ParmVal = EBCDICTranscoders.ToBytes(m_sHostPage, "1NWLOOKV0R0M05004");
            callRemoteProcedure(remoteProcedure);
            QLIBPRDID.ParmVal = EBCDICTranscoders.ToBytes(m_sHostPage, "1NWLOOKV0R0M05005");
            callRemoteProcedure(remoteProcedure);
            QLIBPRDID.ParmVal = EBCDICTranscoders.ToBytes(m_sHostPage, "1NWLOOKV0R0M05010");
            callRemoteProcedure(remoteProcedure);
            QLIBPRDID.ParmVal = EBCDICTranscoders.ToBytes(m_sHostPage, "1NWLOOKV0R0M05006");
            callRemoteProcedure(remoteProcedure);
            QLIBPRDID.ParmVal = EBCDICTranscoders.ToBytes(m_sHostPage, "1NWLOOKV0R0M05011");
            callRemoteProcedure(remoteProcedure);

        }

        /// <summary>
        /// Asks the host to generate a license key for one feature and appends a readable summary
        /// to the status. The key comes back in the 39-byte QLIZ45 output, from which a 17-byte key
        /// and a 12-byte service key are cut. The feature code and the first two characters of
        /// pszRelease choose the label shown.
        /// </summary>
        private void callQLZAGENK(string pszProdId, string pszRelease, string pszFeature, string pszVendPwd, int lMaxUsers, string pszSerial, string pszProcessor, string pszExpiry)
        {
            RemoteProc remoteProcedure  = new RemoteProc();
            remoteProcedure.Name        = "QLZAGENK";
            remoteProcedure.LibName     = "*LIBL";

            //
            // IN    QLIBPRDID   CHAR(4)   Library/definition name/release
            // IN    QLIRMVLI    CHAR(12)  LICT0100
            // IN    QLIASCTAB   CHAR(4)   Translate ASCII strings (0=no, 1=yes)
            // IN    QLIVNDPWD   CHAR(20)  Vendor password
            // IN    QLITRELU    CHAR(1)   Translate EBCDIC to uppercase (0=no, 1=yes)
            // IN    QLIFEAT     CHAR(4)   Feature
            // IN    QLILCKLIN   CHAR(12)  LICK0100
            // IN    QLIZL45     CHAR(12)  LICC0100
            // OUT   QLIZ45      CHAR(39)  LIC045
            // IN    QLIZL45LEN  INT(4)    Length of QLIZ45
            // IN    QLIKZL45    CHAR(12)  LICK0100
            // OUT   QLIERRL     CHAR(16)  Error information
            //
            //         CHAR(4)   Bytes provided
            //         CHAR(4)   Bytes available
            //         CHAR(8)   Exception ID

            //
            // IN QLIBPRDID
            //
            char[] product = new string(' ', 17).ToCharArray();
            char[] vendorprod = pszProdId.ToCharArray();
            char[] release = pszRelease.ToCharArray();
            char[] feature = pszFeature.ToCharArray();
            // Fills a seventeen-blank template with the product ID at offset 0, the release at 7
            // and the feature at 13, e.g. 1NWLOOK, V0R0M0 and 5001 give 1NWLOOKV0R0M05001. A
            // longer product ID is overwritten by the release, and any piece that reaches past
            // offset 16 makes Array.Copy throw.
            Array.Copy(vendorprod, 0, product, 0, vendorprod.Length);
            Array.Copy(release, 0, product, 7, release.Length);
            Array.Copy(feature, 0, product, 13, feature.Length);
            byte[] data = EBCDICTranscoders.ToBytes(m_sHostPage, new string(product));

            remoteProcedure.pParmList.AddParameter(new RPCParameter { ParmUsage = (int)RPCParameter.USAGE.USAGE_INPUT, ParmVal = data, ParmLen = data.Length });

            //
            // IN - LICT0100
            //
            data = EBCDICTranscoders.ToBytes(m_sHostPage, "LICT0100");
            remoteProcedure.pParmList.AddParameter(new RPCParameter { ParmUsage = (int)RPCParameter.USAGE.USAGE_INPUT, ParmVal = data, ParmLen = data.Length });

            //
            // IN - LICT data
            // Size of buffer (4) +
            // Max Users (4) +
            // Expires (8) +
            // VendorPassword (20) +
            // Reserved (10) +
            // Processor Group spaces + (4) +
            // Serial number (12) +
            // Processor mode (16) +
            // Vendor specific data (4)
            //
            byte[] licensedata1 = EBCDICTranscoders.ToBytes(m_sHostPage, new string(' ', 45));
            // Buffer length 45 (0x2D), written high byte first at offset 0.
            byte[] licensedatal = new byte[] { 0x00, 0x00, 0x00, 0x2D };
            byte[] licensedata2 = BitConverter.GetBytes(lMaxUsers);
            // On a little-endian machine, BitConverter gives the low byte first; reversing makes
            // it big-endian, e.g. 25 becomes 00 00 00 19.
            Array.Reverse(licensedata2);
            byte[] licensedata3 = EBCDICTranscoders.ToBytes(m_sHostPage, pszExpiry);
            byte[] licensedata4 = EBCDICTranscoders.ToBytes(m_sHostPage, pszVendPwd);
            byte[] licensedata5 = EBCDICTranscoders.ToBytes(m_sHostPage, new string(' ', 8));
            byte[] licensedata6 = EBCDICTranscoders.ToBytes(m_sHostPage, pszSerial);
            byte[] licensedata7 = EBCDICTranscoders.ToBytes(m_sHostPage, pszProcessor);
            byte[] licensedatar = EBCDICTranscoders.ToBytes(m_sHostPage, VENDDATA);
            // Copies each piece into the blank 45-byte buffer at its offset: length at 0, users at
            // 4, expiry at 8, vendor password at 15, blanks then serial at 25, processor at 33 and
            // VENDDATA at 37 through 44. A piece longer than the room left before byte 45 makes
            // Array.Copy throw.
            Array.Copy(licensedatal, 0, licensedata1, 0, licensedatal.Length);
            Array.Copy(licensedata2, 0, licensedata1, 4, licensedata2.Length);
            Array.Copy(licensedata3, 0, licensedata1, 8, licensedata3.Length);
            Array.Copy(licensedata4, 0, licensedata1, 15, licensedata4.Length);
            // reserved space left blank.
            Array.Copy(licensedata5, 0, licensedata1, 25, licensedata5.Length);
            Array.Copy(licensedata6, 0, licensedata1, 25, licensedata6.Length);
            Array.Copy(licensedata7, 0, licensedata1, 33, licensedata7.Length);
            Array.Copy(licensedatar, 0, licensedata1, 37, licensedatar.Length);

            remoteProcedure.pParmList.AddParameter(new RPCParameter { ParmUsage = (int)RPCParameter.USAGE.USAGE_INPUT, ParmVal = licensedata1, ParmLen = licensedata1.Length });

            //
            // IN - LICC0100
            //
            data = EBCDICTranscoders.ToBytes(m_sHostPage, "LICC0100");
            remoteProcedure.pParmList.AddParameter(new RPCParameter { ParmUsage = (int)RPCParameter.USAGE.USAGE_INPUT, ParmVal = data, ParmLen = data.Length });

            //
            // OUT QLIZ45 addressable license key
            //
            var qliz45 = new RPCParameter { ParmUsage = (int)RPCParameter.USAGE.USAGE_OUTPUT, ParmVal = null, ParmLen = 39 };
            remoteProcedure.pParmList.AddParameter(qliz45);

            //
            // QLIZL45LEN
            //
            byte[] qliz45len = new byte[] { 0x00, 0x00, 0x00, 0x27 }; // 39 bytes
            // 39 written big-endian, the size of QLIZ45.
            remoteProcedure.pParmList.AddParameter(new RPCParameter { ParmUsage = (int)RPCParameter.USAGE.USAGE_OUTPUT, ParmVal = qliz45len, ParmLen = qliz45len.Length });

            //
            // IN QLIKZI45
            //
            data = EBCDICTranscoders.ToBytes(m_sHostPage, "LICK0100");
            remoteProcedure.pParmList.AddParameter(new RPCParameter { ParmUsage = (int)RPCParameter.USAGE.USAGE_INPUT, ParmVal = data, ParmLen = data.Length });

            //
            // OUT QLIERRL
            //
            byte[] qwcea = new byte[16];
            remoteProcedure.pParmList.AddParameter(new RPCParameter { ParmUsage = (int)RPCParameter.USAGE.USAGE_INPUTOUTPUT, ParmVal = qwcea, ParmLen = qwcea.Length });

            callRemoteProcedure(remoteProcedure);

            byte[] licensekey = new byte[17];
            byte[] servicekey = new byte[12];
            // The key is bytes 8 through 24 of the output, and the service key is bytes 26 through
            // 37.
            Array.Copy(qliz45.ParmVal, 8, licensekey, 0, licensekey.Length);
            Array.Copy(qliz45.ParmVal, 26, servicekey, 0, servicekey.Length);
            string strKey = EBCDICTranscoders.ToString(m_sHostPage, licensekey);
            string strSerKey = EBCDICTranscoders.ToString(m_sHostPage, servicekey);

            string strFeature;
            // Chooses the label for the summary; a code matching none of the listed constants
            // falls through to soarchitect.
            if (String.Compare(pszFeature, ILOOK) == 0)
            {
                strFeature = "ilook";
            }
            else if (String.Compare(pszFeature, LOOKDIRECT) == 0)
            {
                strFeature = "lookdirect";
            }
            else if (String.Compare(pszFeature, LITECLIENT) == 0)
            {
                strFeature = "liteclient";
            }
            else if (String.Compare(pszFeature, SMARTCLIENT) == 0)
            {
                strFeature = "smartclient";
                // For smartclient, a release starting V5, V6 or V7 changes the label, e.g. V7R1M0
                // gives Standard edition; pszRelease needs at least two characters here.
                if (String.Compare(pszRelease.Substring(0, 2), "V7") == 0 || String.Compare(pszRelease.Substring(0, 2), "V6") == 0 || String.Compare(pszRelease.Substring(0, 2), "V5") == 0)
                {
                    strFeature = "Standard edition";
                }
            }
            else if (String.Compare(pszFeature, STANDARD) == 0)
            {
                // For standard, V8 releases show newlook, V5 to V7 show Professional edition, and
                // others keep newlook standard.
                strFeature = "newlook standard";
                if (String.Compare(pszRelease.Substring(0, 2), "V8") == 0)
                {
                    strFeature = "newlook";
                }
                if (String.Compare(pszRelease.Substring(0, 2), "V7") == 0 || String.Compare(pszRelease.Substring(0, 2), "V6") == 0 || String.Compare(pszRelease.Substring(0, 2), "V5") == 0)
                {
                    strFeature = "Professional edition";
                }
            }
            else if (String.Compare(pszFeature, ENTERPRISE) == 0)
            {
                if (String.Compare(pszRelease.Substring(0, 2), "V8") == 0 || String.Compare(pszRelease.Substring(0, 2), "V7") == 0 || String.Compare(pszRelease.Substring(0, 2), "V6") == 0)
                {
                    strFeature = "centric";
                }
                strFeature = "newlook enterprise";
            }
            else if (String.Compare(pszFeature, OPENLOOK) == 0)
            {
                strFeature = "openlook";
            }
            else
            {
                strFeature = "soarchitect";
            }
            message("{0} users                {0}\r\n", strFeature, lMaxUsers);
            message("{0} license key          {0,6}-{0,6}-{0,6}\r\n", strFeature, strKey, strKey.Substring(6), strKey.Substring(12));
            // 9999999 is treated as no expiry, so the summary shows a blank date and a hint
            // instead of day, month and year.
            if (String.Compare(pszExpiry, "9999999") == 0)
            {
                message("{0} expiry date          \r\n", strFeature);
                message("(leave expiry date blank when prompted by the License Wizard)\r\n");
            }
            else
            {
                // Otherwise the first character picks the century prefix, '1' giving 20 and
                // anything else 19, and the date parts are shown through substrings of pszExpiry.
                message("{0} expiry date          Day {0,2} Month {1,2} Year {2,2}{3,2}\r\n",
                        strFeature, pszExpiry.Substring(5), pszExpiry.Substring(3), pszExpiry[0] == '1' ? "20" : "19", pszExpiry.Substring(1));
                message("(enter date in IBM i's system value 'QDATFMT' format)\r\n");
            }
        }

        /// <summary>
        /// Every RpcException is logged and rethrown, so a failed program call ends setLicense.
        /// With a non-zero socket error, only the transport problem is logged. Otherwise the
        /// program's message and error code are logged, followed by any host messages on
        /// tab-indented lines.
        /// </summary>
        private void callRemoteProcedure(RemoteProc remoteProcedure, bool wantMessages = true)
        {
            try
            {
                m_Rpc.CallRemoteProcedure(remoteProcedure, wantMessages);
            }
            catch (RpcException e)
            {
                // Only checking socket errors as this method doesn't need to handle receipt and
                // there are no library-specific error codes defined for remote command!!!
                if (e.SockError != 0)
                {
                    message("Unable to call program '{0}' - '{1}' ({2}).\r\n", remoteProcedure.Name, e.Message, e.SockError);
                    throw;
                }
                message("Program '{0}' returned: {1} ({2}).\r\n", remoteProcedure.Name, e.Message, e.ErrorCode);
                if (e.Messages != null)
                {
                    foreach (string msg in e.Messages)
                    {
                        message("\t{0}\r\n", msg);
                    }
                }
                throw;
            }
        }

        private void callRemoteCommand(string command, bool wantMessages = true)
        {
            try
            {
                // Same pattern as callRemoteProcedure, except that the log names the command text
                // rather than a program.
                m_Rpc.CallRemoteCommand(command, wantMessages);
            }
            catch (RpcException e)
            {
                // Only checking socket errors as this method doesn't need to handle receipt and
                // there are no library-specific error codes defined for remote command!!!
                if (e.SockError != 0)
                {
                    message("Unable to send command '{0}' - '{1}' ({2}).\r\n", command, e.Message, e.SockError);
                    throw;
                }
                message("Command '{0}' returned: {1} ({2}).\r\n", command, e.Message, e.ErrorCode);
                if (e.Messages != null)
                {
                    foreach (string msg in e.Messages)
                    {
                        message("\t{0}\r\n", msg);
                    }
                }
                throw;
            }
        }

        /// <summary>
        /// Logs which feature is being keyed, then builds and runs one ADDLICKEY command. Serial
        /// and key pieces pass through clToken and the expiry through quote doubling before they
        /// reach the command text.
        /// </summary>
        private void callAddLicKey(string pszFeature, string strKey, Int32 lMaxUsers, string strSerial, string strProcessor, string strExpiry)
        {
            message("Add license key");
            if (String.Compare(pszFeature, ILOOK) == 0)
            {
                message(" for ilook.\r\n");
            }
            else if (String.Compare(pszFeature, LITECLIENT) == 0)
            {
                message(" for Newlook Liteclient.\r\n");
            }
            else if (String.Compare(pszFeature, LOOKDIRECT) == 0)
            {
                message(" for Newlook Direct.\r\n");
            }
            else if (String.Compare(pszFeature, SMARTCLIENT) == 0)
            {
                message(" for Newlook Smartclient.\r\n");
            }
            else if (String.Compare(pszFeature, STANDARD) == 0)
            {
                message(" for Newlook Standard.\r\n");
            }
            else if (String.Compare(pszFeature, ENTERPRISE) == 0)
            {
                message(" for Newlook Enterprise.\r\n");
            }
            else if (String.Compare(pszFeature, SOARCHITECT) == 0)
            {
                message(" for Newlook Developer.\r\n");
            }
            else if (String.Compare(pszFeature, OPENLOOK) == 0)
            {
                message(" for Openlook.\r\n");
            }
            else
            {
                message(".\r\n");
            }
            StringBuilder sb = new StringBuilder();
            // Product and license term are fixed. Each keyword's value is appended after it in
            // order.
            sb.Append("ADDLICKEY LICKEYINP(*PROMPT) PRDID(1NWLOOK) LICTRM(V0R0  ) FEATURE(");
            sb.Append(pszFeature);
            sb.Append(") SERIAL(");
            // Only the last seven characters are kept; then clToken drops anything except letters,
            // digits and '*'.
            if (strSerial.Length > 7)
            {
                sb.Append(clToken(strSerial.Substring(strSerial.Length - 7)));
            }
            else
            {
                sb.Append(clToken(strSerial));
            }
            sb.Append(") LICKEY(");
            // Three six-character groups from positions 0, 6 and 12, each cleaned by clToken and
            // separated by spaces; a strKey shorter than eighteen characters throws here.
            sb.Append(clToken(strKey.Substring(0, 6)));
            sb.Append(" ");
            sb.Append(clToken(strKey.Substring(6, 6)));
            sb.Append(" ");
            sb.Append(clToken(strKey.Substring(12, 6)));
            sb.Append(") USGLMT(");
            // -1 means unlimited and becomes *NOMAX; any other number, including 0 or other
            // negatives, is written as is.
            if (lMaxUsers == -1)
            {
                sb.Append("*NOMAX");
            }
            else
            {
                sb.Append(lMaxUsers.ToString());
            }
            sb.Append(") VNDDTA(");
            sb.Append(VENDDATA);
            sb.Append(")");
            // Null, empty, *NONE and 9999999 all mean no expiry and leave EXPDATE out.
            if(!String.IsNullOrEmpty(strExpiry) && String.Compare(strExpiry, "*NONE") != 0 && String.Compare(strExpiry, "9999999") != 0)
            {
                sb.Append(" EXPDATE('");
                // Surrounding single quotes are stripped and inner ones doubled so the value stays
                // one quoted CL string, e.g. 'AB'C' becomes AB''C.
                sb.Append(strExpiry.Trim('\'').Replace("'", "''"));
                sb.Append("')");
            }
            // Sent with messages requested; a failure is logged and rethrown like any other
            // command.
            callRemoteCommand(sb.ToString());
        }

        /// <summary>
        /// Keeps only letters, digits and '*', so no blank, parenthesis or quote from caller data
        /// can end a CL keyword value early, e.g. "AB-12 3*" becomes AB123*. Char.IsLetterOrDigit
        /// also accepts non-ASCII letters.
        /// </summary>
        private static string clToken(string value)
        {
            return new string(value.Where(ch => Char.IsLetterOrDigit(ch) || ch == '*').ToArray());
        }

        private void message(string format, params Object[] args)
        {
            // Appends the formatted text with no separator of its own, so callers supply the
            // trailing CRLF; a format with more placeholders than arguments throws
            // FormatException.
            m_strStatus += String.Format(format, args);
        }
    }
}
