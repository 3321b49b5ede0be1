namespace ixrinia.Recognition
{
    /// <summary>
    /// Value 4 is skipped, so casting an arbitrary int here can yield an unnamed value;
    /// ClientUnknown is -1, not the default zero.
    /// </summary>
    public enum ClientType
    {
        /// <summary>
        /// Null value of client.
        /// </summary>
        ClientUnknown = -1,
        /// <summary>
        /// ActiveX terminal is detected.
        /// </summary>
        ClientActiveX = 0,
        /// <summary>
        /// Html smart terminal is detected.
        /// </summary>
        ClientSmart = 1,
        /// <summary>
        /// Html thin terminal is detected.
        /// </summary>
        ClientThin = 2,
        /// <summary>
        /// Mobile client is detected.
        /// </summary>
        ClientMobile = 3,
        /// <summary>
        /// Web service client is detected.
        /// </summary>
        ClientWebService = 5,
        /// <summary>
        /// Web stream client (the value left free between mobile and web service; 014 JobData uses it).
        /// </summary>
        WebStream = 4,

        // Names of the programs that host the runtime (ApplicationModule, SessionProvider, the
        // clients); new distinct values, except the two aliases.
        Unspecified = ClientUnknown,
        Desktop = 10,
        Runtime = Desktop,
        IDE = 11,
        Console = 12,
        Web = 13,
        Embedded = 14,
        Standalone = 15,
        OpenAccess = 16,
        EZEnt = 17,
        LdpServer = 18
    }
}
