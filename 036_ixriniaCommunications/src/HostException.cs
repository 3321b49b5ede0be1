using System;
using System.Net.Sockets;

namespace ixrinia.Communications
{
    /// <summary>
    /// Return codes of the host API (the ERC_* values in Constants).
    /// </summary>
    public enum HostErrorCode
    {
        Ok = Constants.ERC_OK,
        InvalidParameter = Constants.ERC_INVALIDPARM,
        HostBusy = Constants.ERC_PSBUSY,
        KeyboardLocked = Constants.ERC_PSOTHER,
        InvalidPosition = Constants.ERC_INVALIDPOS,
        SystemError = Constants.ERC_SYSTEMERROR,
        /// <summary>
        /// The connection type has no telnet client or data stream.
        /// </summary>
        ConfigurationError = Constants.ERC_NOFUNCTION,
        /// <summary>
        /// No session or screen: the worker loops end on this code without disconnecting.
        /// </summary>
        NotConnected = Constants.ERC_NOSESSION,
        NoSuitableLicense = Constants.NLERC_CANTGETLICENSE
    }

    /// <summary>
    /// Communication errors raised by the telnet client and the hosts.
    /// </summary>
    public enum HostError
    {
        RowColumnInvalidCombination = Constants.ERC_INVALIDPOS,
        NotActive = Constants.ERC_NOSESSION,
        RdError = Constants.ERC_PRTSESSIONERROR,
        TelnetNegotiation = Constants.NLERC_CANTSETOPTIONS,
        /// <summary>
        /// The host refused the device name (it exists or is not available).
        /// </summary>
        TelnetInternalSSRV = Constants.NLERC_DEVNOTAVAIL
    }

    /// <summary>
    /// License manager errors.
    /// </summary>
    public enum LSError
    {
        ERRHOST158 = Constants.NLERC_CANTGETLICENSE
    }

    /// <summary>
    /// Reasons for errors that have no host return code.
    /// </summary>
    public enum ExceptionReasons
    {
        NocallicTerminatedUnexpectedly = Constants.NLERC_LICMGRNOTFOUND
    }

    /// <summary>
    /// Replies of the host sign-on (LICE_*) and license request (REQU_*) servers.
    /// </summary>
    public enum TelnetReturnCode
    {
        LICE_WRONG_ENCODING = Constants.NLERC_CANTCALLSIGNONSERV,
        LICE_WRONG_CCSID = 191,
        LICE_EXPIRED_PW = Constants.NLERC_PASSWORDEXPIRED,
        LICE_INVALID_USER = Constants.NLERC_USERIDUNKNOWN,
        LICE_INVALID_PW = Constants.NLERC_PASSWORDINCORRECT,
        LICE_USER_DISABLED = Constants.NLERC_USERIDSUSPENDED,
        LICE_SIGNON_REVOKED = 192,
        LICE_PW_REQUIRED = 193,
        LICE_VERIFIED_CHANGED = 194,
        LICE_BAD_PWNEW = 195,
        LICE_TOO_MANY_PWCHG = 196,
        LICE_PW_JUST_CHANGED = 197,
        LICE_WRONG_PW_LEVEL = 198,
        LICE_PW_TEMP_CHANGE = 199,
        LICE_SEC_SVR_ERROR = 201,
        LICE_PW_EXISTS = Constants.NLERC_PASSWORDUSEDBEFORE,
        REQU_WRONG_CCSID = 210,
        REQU_PRODUCT_NOT_FOUND = Constants.NLERC_INVALIDPRDID,
        REQU_FEATURE_NOT_FOUND = Constants.NLERC_INVALIDFEATURE,
        REQU_VERSION_NOT_FOUND = Constants.NLERC_INVALIDRELEASE,
        REQU_REQUEST_ERROR = Constants.NLERC_INVALIDREQUEST,
        REQU_BAD_PROCESSING = Constants.NLERC_REQUESTLICENSEERROR,
        REQU_NO_FEATURES = 211,
        REQU_NO_LICENSE = Constants.NLERC_LICENSEINFONOTFOUND,
        REQU_NO_AVAILABLE = Constants.NLERC_USAGELIMITREACHED,
        REQU_BAD_FEATURE_CODE = 212,
        REQU_LIC_EXPIRED = Constants.NLERC_EXPIRATIONDATEREACHED,
        REQU_LIC_TOO_OLD = 213,
        REQU_BAD_LICENSE = Constants.NLERC_LICENSEKEYINVALID,
        REQU_BAD_PW_LEVEL = 214,
        REQU_NOT_AUTH_LIC = 215,
        REQU_NOT_ALLOW_DIST = 216,
        REQU_NOT_GVN_LOCAL = 217,
        REQU_NOT_GVN_FULL = 218,
        REQU_NOT_GVN_DEMO = 219,
        REQU_FORBIDDEN_VERSION = 220
    }

    /// <summary>
    /// An error of the host link. ErrorCode is the host return code, the socket error or the
    /// value of the code enum it was made from.
    /// </summary>
    public class HostException : Exception
    {
        public const int APPLICATION_ERROR_303 = Constants.NLERC_NODEFAULTPRINTER;
        public const int APPLICATION_ERROR_305 = Constants.NLERC_UNABLETOLOCATEMFRTYPMDL;

        public int ErrorCode { get; }

        public HostException(int errorCode) : this(errorCode, null, null) { }

        public HostException(int errorCode, string message) : this(errorCode, message, null) { }

        public HostException(int errorCode, Exception innerException) : this(errorCode, null, innerException) { }

        public HostException(int errorCode, string message, Exception innerException)
            : base(message ?? DefaultMessage(errorCode, innerException), innerException)
        {
            ErrorCode = errorCode;
            HResult = errorCode;
        }

        public HostException(Enum errorCode) : this(errorCode, null, null) { }

        public HostException(Enum errorCode, string message) : this(errorCode, message, null) { }

        public HostException(Enum errorCode, Exception innerException) : this(errorCode, null, innerException) { }

        public HostException(Enum errorCode, string message, Exception innerException)
            : this(Convert.ToInt32(errorCode), message ?? DefaultMessage(errorCode, innerException), innerException)
        {
        }

        private static string DefaultMessage(int errorCode, Exception innerException)
        {
            return innerException?.Message ?? WinSockErrors.ErrorText(errorCode);
        }

        private static string DefaultMessage(Enum errorCode, Exception innerException)
        {
            var text = errorCode is SocketError ? WinSockErrors.ErrorText(Convert.ToInt32(errorCode)) : errorCode.ToString();
            return innerException == null ? text : $"{text}: {innerException.Message}";
        }
    }

    /// <summary>
    /// Texts of the telnet startup response codes a 5250 host sends after negotiation.
    /// </summary>
    public static class HostErrors
    {
        private static readonly System.Collections.Generic.Dictionary<string, string> s_StartupResponses =
            new System.Collections.Generic.Dictionary<string, string>
            {
                { "I901", "Virtual device has less function than source device" },
                { "I902", "Session successfully started" },
                { "I904", "Source system at incompatible release" },
                { "I906", "Automatic sign-on requested, but not allowed; a sign-on screen follows" },
                { "2702", "Device description not found" },
                { "2703", "Controller description not found" },
                { "2777", "Damaged device description" },
                { "8901", "Device not varied on" },
                { "8902", "Device not available" },
                { "8903", "Device not valid for session" },
                { "8906", "Session initiation failed" },
                { "8907", "Session failure" },
                { "8910", "Controller not valid for session" },
                { "8912", "Device not valid for controller" },
                { "8916", "No matching device found" },
                { "8917", "Not authorized to object" },
                { "8918", "Job canceled" },
                { "8920", "Object partially damaged" },
                { "8921", "Communications error" },
                { "8922", "Negative response received" },
                { "8923", "Start-up record built incorrectly" },
                { "8925", "Creation of device failed" },
                { "8928", "Change of device failed" },
                { "8929", "Vary on or vary off failed" },
                { "8934", "Start-up for System/36 workstation function received" },
                { "8935", "Session rejected" },
                { "8936", "Security failure on session attempt" },
                { "8937", "Automatic sign-on rejected" },
                { "8940", "Automatic configuration failed or not allowed" },
            };

        public static string GetStartupResponseText(string code, bool useKerberos)
        {
            if (!s_StartupResponses.TryGetValue(code ?? string.Empty, out var text))
            {
                return "Unknown startup response";
            }

            // With Kerberos the sign-on is made with a ticket instead of a password.
            return useKerberos && (code == "8936" || code == "8937") ? text + " (Kerberos ticket)" : text;
        }
    }
}
