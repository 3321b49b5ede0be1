/*
 * Mutable struct of TCP/IP settings: address and addressEx, int security and verify codes, a
 * device type, and for each of seven services two ushort ports and a Secure flag.
 */
namespace ixrinia.Communications
{
    internal struct _TCPIP
    {
        public string address;
        public string addressEx;
        public int iSecurity;
        public int iVerify;
        /// <summary>
        /// ushort covers exactly the TCP port range 0 to 65535, so no negative or oversized port
        /// can be stored.
        /// </summary>
        public ushort sFTPPort;
        public ushort sFTPSPort;
        public bool bFTPSecure;
        public ushort sTelnetPort;
        public ushort sTelnetSPort;
        public bool bTelnetSecure;
        public ushort sDRDAPort;
        public ushort sDRDASPort;
        public bool bDRDASecure;
        public ushort sCentralPort;
        public ushort sCentralSPort;
        public bool bCentralSecure;
        public ushort sRPCPort;
        public ushort sRPCSPort;
        public bool bRPCSecure;
        public ushort sSignonPort;
        public ushort sSignonSPort;
        public bool bSignonSecure;
        public ushort sOpenlookPort;
        public ushort sOpenlookSPort;
        public bool bOpenlookSecure;
        public int iDeviceType;
    }
}
