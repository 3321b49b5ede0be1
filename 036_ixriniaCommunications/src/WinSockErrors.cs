/*
 * Turns a socket error code into localized text. It first picks a resource id from the code's
 * range or exact value, then loads that resource. Three of the ids are format strings that receive
 * a number, and every other id is loaded as plain text.
 */
using ixrinia.Resources;
using ixrinia.Utilities;

namespace ixrinia.Communications
{
    public static class WinSockErrors
    {
        public static string ErrorText(int rc)
        {
            Strings resourceId = GetErrorId(rc);
            // For resolver codes the number shown is offset by 2000, so 2005 formats as 5; system
            // and unknown codes show rc itself.
            return resourceId switch {
                Strings.WSA_SYSTEM_ERROR => string.Format(StringResource.Load(Strings.WSA_SYSTEM_ERROR), rc),
                Strings.WSA_RESOLVER_ERROR => string.Format(StringResource.Load(Strings.WSA_RESOLVER_ERROR), rc - 2000),
                Strings.WSA_UNKNOWN_ERROR => string.Format(StringResource.Load(Strings.WSA_UNKNOWN_ERROR), rc),
                _ => StringResource.Load(resourceId),
            };
        }

        private static Strings GetErrorId(int rc)
        {
            // Below 10000, only codes from 2000 to 2999 count as resolver codes; everything else,
            // including negative values, is unknown.
            if (rc < 10000)
            {
                if (rc < 2000 || rc >= 3000)
                {
                    return Strings.WSA_UNKNOWN_ERROR;
                }
                return Strings.WSA_RESOLVER_ERROR;
            }
            switch (rc)
            {
                case 10047:
                    return Strings.WSANOTINITIALISED;
                case 10049:
                    return Strings.WSAEADDRNOTAVAIL;
                case 10053:
                    return Strings.WSAECONNABORTED;
                case 10054:
                    return Strings.WSAECONNRESET;
                case 10060:
                    return Strings.WSAETIMEDOUT;
                case 10061:
                    return Strings.WSAECONNREFUSED;
                case 10063:
                    return Strings.WSATYPE_NOT_FOUND;
                case 10064:
                    return Strings.WSAHOST_NOT_FOUND;
                case 10065:
                    return Strings.WSANO_DATA;
                case 11001:
                    return Strings.ERROR_UNREACHABLE;
                default:
                    // Unlisted codes from 10000 to 19999 become system errors, and codes of 20000
                    // and above are unknown.
                    if (rc < 20000)
                    {
                        return Strings.WSA_SYSTEM_ERROR;
                    }
                    return Strings.WSA_UNKNOWN_ERROR;
            }
        }
    }
}
