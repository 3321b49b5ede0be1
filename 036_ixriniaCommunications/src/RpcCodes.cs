namespace ixrinia.Communications
{
    /// <summary>
    /// Server and code point identifiers of the IBM i remote command host server.
    /// </summary>
    public enum Characteristic : ushort
    {
        QIBM_OPTION_RPC = 0xE008,
        QIBM_CHAR_USER_ID = 0x1104,
        QIBM_CHAR_PASSPHRASE = 0x1105,
        JAVA_CHAR_PASSPHRASE = 0x1105,
        QIBM_CHAR_DATA_STREAM = 0x1103
    }

    /// <summary>
    /// Request identifiers sent to the remote command server.
    /// </summary>
    public enum RequestType : ushort
    {
        RQ_EXCH = 0x1001,
        RQ_RCMD = 0x1002,
        RQ_CALL = 0x1003,
        RQ_END = 0x1004,
        RQ_STARTSRVR = 0x7002
    }

    /// <summary>
    /// Reply identifiers of the remote command server.
    /// </summary>
    public enum Opcode : ushort
    {
        OC_EXCH = 0x8001,
        OC_RCMD = 0x8002,
        OC_CALL = 0x8003,
        OC_BAD_CALL = 0x8004,
        OC_STARTSRVR = 0xF002
    }

    public enum ErrCode : ushort
    {
        EC_NONE = 0
    }

    /// <summary>
    /// How the start server request carries the password.
    /// </summary>
    public enum PwdOption : byte
    {
        QWTPWD_TEXT = 0,
        QWTPWD_TEXT_EXTENDED = 2
    }

    public enum ServerReplyOption : byte
    {
        QWTSTR_REPLY = 1
    }

    /// <summary>
    /// Parameter usage of a program call: input, output (returned), input and output.
    /// </summary>
    public static class RPCPARM_USAGE
    {
        public const ushort RPC_PARM_USAGE_INPUT = 1;
        public const ushort RPC_PARM_USAGE_RETURN = 2;
        public const ushort RPC_PARM_USAGE_RETURN_INPUT = 3;
    }

    /// <summary>
    /// Values of Connection.PrinterOrientation.
    /// </summary>
    public static class PrinterOrientations
    {
        public const int Portrait = 0;
        public const int Landscape = 1;
        public const int Auto = 2;
    }
}
