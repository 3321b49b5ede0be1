/*
 * Parses a URL string into scheme, user, password, host, port, path and extra parts, returning
 * null when any check fails. Crack turns backslashes into slashes, reads and lower-cases the
 * scheme, maps it to a UrlScheme value and its default port, then peels off user info, host, port
 * and the trailing extra part in that order, moving the index and start positions forward as it
 * goes. The private validators apply the character and length checks, reading the public static
 * length limits.
 */
namespace ixrinia.Utilities
{
    /// <summary>
    /// Represents the URL
    /// </summary>
    public class Url
    {
        /// <summary>
        /// The Url scheme
        /// </summary>
        public UrlScheme Scheme { get; set; }

        /// <summary>
        /// The URL host name
        /// </summary>
        public string Host { get; set; }

        /// <summary>
        /// The URL port
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// The Username associated with the URL
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// The Password associated with the URL
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// The URL path
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// The URL extra
        /// </summary>
        public string Extra { get; set; }

        /// <summary>
        /// Default constructor for the Url
        /// </summary>
        public Url()
        {
            // String parts start empty, so a part Crack does not find reads as an empty string
            // rather than null.
            this.Host = string.Empty;
            this.Username = string.Empty;
            this.Password = string.Empty;
            this.Path = string.Empty;
            this.Extra = string.Empty;
        }

        /// <summary>
        /// Cracks the specified URL returning a Url class instance equivalent
        /// </summary>
        /// <returns>Url class instance</returns>
        public static Url Crack(string url)
        {
            int index;
            int start;
            Url pUrl;

            // If the URL is null or empty return null
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }

            // The URL is translated to replace all backslashes with forward slashes.
            string newUrl = url.Replace('\\', '/');

            // Searches for the ':'
            index = newUrl.IndexOf(':');

            // No URL scheme
            if (index == -1)
            {
                // A string with no colon at all, such as "localhost", has no scheme and is
                // rejected.
                return null;
            }

            // Empty URL scheme
            else if (index >= newUrl.Length - 1)
            {
                // A colon as the last character, as in "http:", leaves nothing to parse.
                return null;
            }

            // Gets the URL scheme
            string urlScheme = newUrl.Substring(0, index);
            // Lower-casing lets "HTTP" and "Http" match the switch cases below.
            urlScheme = urlScheme.ToLower();

            // Validates the URL scheme
            if (!IsValidScheme(urlScheme))
            {
                return null;
            }

            pUrl = new Url();

            // A scheme that passes IsValidScheme but is not listed, such as "mailto", becomes
            // OTHER and is still parsed.
            switch (urlScheme)
            {
                case "file":
                    pUrl.Scheme = UrlScheme.FILE;
                    break;
                case "http":
                    pUrl.Scheme = UrlScheme.HTTP;
                    break;
                case "https":
                    pUrl.Scheme = UrlScheme.HTTPS;
                    break;
                case "ftp":
                    pUrl.Scheme = UrlScheme.FTP;
                    break;
                case "ftps":
                    pUrl.Scheme = UrlScheme.FTPS;
                    break;
                case "tn5250":
                    pUrl.Scheme = UrlScheme.TN5250;
                    break;
                case "tn5250s":
                    pUrl.Scheme = UrlScheme.TN5250S;
                    break;
                case "nl5250":
                    pUrl.Scheme = UrlScheme.NL5250;
                    break;
                case "nl5250s":
                    pUrl.Scheme = UrlScheme.NL5250S;
                    break;
                case "nl5250sna":
                    pUrl.Scheme = UrlScheme.NL5250SNA;
                    break;
                case "tn3270":
                    pUrl.Scheme = UrlScheme.TN3270;
                    break;
                case "tn3270s":
                    pUrl.Scheme = UrlScheme.TN3270S;
                    break;
                case "nl3270":
                    pUrl.Scheme = UrlScheme.NL3270;
                    break;
                case "nl3270s":
                    pUrl.Scheme = UrlScheme.NL3270S;
                    break;
                case "ddm":
                    pUrl.Scheme = UrlScheme.DDM;
                    break;
                case "ddms":
                    pUrl.Scheme = UrlScheme.DDMS;
                    break;
                case "nl5250p":
                    pUrl.Scheme = UrlScheme.NL5250P;
                    break;
                case "nl5250ps":
                    pUrl.Scheme = UrlScheme.NL5250PS;
                    break;
                default:
                    pUrl.Scheme = UrlScheme.OTHER;
                    break;
            }

            // Skips past ':'
            index++;

            // The 'mailto' URL scheme doesn't have '//'
            if (urlScheme != "mailto")
            {
                if (index >= newUrl.Length - 2)
                {
                    return null;
                }

                // '//' after the URL scheme
                else if (newUrl.Substring(index, 2) != "//")
                {
                    return null;
                }

                // Skips past '//'
                index += 2;
            }

            // start marks where the authority part begins, just past "//" or, for mailto, just
            // past the colon.
            start = index;

            // Sets the default port for the scheme
            switch (pUrl.Scheme)
            {
                case UrlScheme.HTTP:
                    pUrl.Port = DEFAULT_HTTP_PORT;
                    break;
                case UrlScheme.HTTPS:
                    pUrl.Port = DEFAULT_HTTPS_PORT;
                    break;
                case UrlScheme.FTP:
                    pUrl.Port = DEFAULT_FTP_PORT;
                    break;
                case UrlScheme.FTPS:
                    pUrl.Port = DEFAULT_FTPS_PORT;
                    break;
                case UrlScheme.DDM:
                    pUrl.Port = DEFAULT_DRDA_PORT;
                    break;
                case UrlScheme.DDMS:
                    pUrl.Port = DEFAULT_DRDAS_PORT;
                    break;
                // Plain terminal schemes share the telnet default port.
                case UrlScheme.TN5250:
                case UrlScheme.NL5250:
                case UrlScheme.TN3270:
                case UrlScheme.NL3270:
                case UrlScheme.NL5250P:
                    pUrl.Port = DEFAULT_TELNET_PORT;
                    break;
                // The secure terminal variants share the secure telnet default port.
                case UrlScheme.TN5250S:
                case UrlScheme.NL5250S:
                case UrlScheme.TN3270S:
                case UrlScheme.NL3270S:
                case UrlScheme.NL5250PS:
                    pUrl.Port = DEFAULT_TELNETS_PORT;
                    break;
                // FILE and OTHER get 0; a port written in the URL still overrides this below.
                default:
                    pUrl.Port = 0;
                    break;
            }

            // Searches for the next '@' that indicates username is available
            index = newUrl.IndexOf('@', start);
            int indexSlash = newUrl.IndexOf('/', start);
            if (index != -1 && (indexSlash == -1 || index < indexSlash))
            {
                pUrl.Username = newUrl.Substring(start, index - start);
                // Skips past '@'
                start = index + 1;

                // Username can have password also
                int indexColon = pUrl.Username.IndexOf(':');
                // The split is at the first colon, so a password may itself contain colons.
                if (indexColon != -1)
                {
                    pUrl.Password = pUrl.Username.Substring(indexColon + 1);
                    pUrl.Username = pUrl.Username.Substring(0, indexColon);
                }

                // Validates username
                if (!string.IsNullOrEmpty(pUrl.Username))
                {
                    if (pUrl.Username.Length > MAX_USER_NAME_LENGTH)
                    {
                        return null;
                    }

                    // FTP allows 8-bit usernames
                    if (pUrl.Scheme != UrlScheme.FTP && pUrl.Scheme != UrlScheme.FTPS)
                    {
                        // Other schemes reject a username containing a space; FTP and FTPS skip
                        // this check.
                        if (!IsValidComponent(pUrl.Username))
                        {
                            return null;
                        }
                    }
                }

                // Validates password
                if (!string.IsNullOrEmpty(pUrl.Password))
                {
                    if (pUrl.Password.Length > MAX_PASSWORD_LENGTH)
                    {
                        return null;
                    }

                    if (!IsValidComponent(pUrl.Password))
                    {
                        return null;
                    }
                }
            }

            // search for site path (first '/' after '@')
            index = newUrl.IndexOf('/', start);
            // The host runs up to the first slash after the user info; any port is still attached
            // to it here.
            if (index != -1)
            {
                pUrl.Host = newUrl.Substring(start, index - start);

                // skip past '/'
                index++;
                if (index < newUrl.Length - 1)
                {
                    pUrl.Path = newUrl.Substring(index);
                }

                start = index;
            }
            else
            {
                // Without a slash the whole remainder, port included, is the host.
                pUrl.Host = newUrl.Substring(start);
            }

            // search for port delimiter
            index = pUrl.Host.IndexOf(':');

            if (index != -1 && pUrl.Scheme != UrlScheme.FILE)
            {
                string port = pUrl.Host.Substring(index + 1);

                // "host:" with nothing after the colon is rejected, since IsValidPort refuses an
                // empty string.
                if (!IsValidPort(port))
                {
                    return null;
                }

                // convert the port from a string to an int
                if (port.Length > 0)
                    pUrl.Port = int.Parse(port);

                // The host is cut before the colon whether or not digits followed it.
                pUrl.Host = pUrl.Host.Substring(0, index);

            }

            // validate the hostname
            if (pUrl.Scheme != UrlScheme.FILE && !IsValidHost(pUrl.Host))
            {
                return null;
            }

            // Searches for another delimiter - '?' that indicates extra
            if (!string.IsNullOrEmpty(pUrl.Path))
            {
                // Extra starts at the first '?'; only if there is none is '#' tried, then ':'.
                index = pUrl.Path.IndexOf('?');

                if (index == -1)
                {
                    index = pUrl.Path.IndexOf('#');
                }

                if (index == -1)
                {
                    index = pUrl.Path.IndexOf(':');
                }

                if (index != -1)
                {
                    // The delimiter itself is dropped: "a/b?x=1" gives Path "a/b" and Extra "x=1".
                    pUrl.Extra = pUrl.Path.Substring(index + 1);
                    pUrl.Path = pUrl.Path.Substring(0, index);
                }
            }

            // Validate the url-path
            if (!string.IsNullOrEmpty(pUrl.Path))
            {
                // Path and extra are each limited to MAX_PATH_LENGTH on their own, after the
                // split.
                if (pUrl.Path.Length > MAX_PATH_LENGTH)
                {
                    return null;
                }

                // FILE paths skip the space check, so local paths with spaces are accepted.
                if (pUrl.Scheme != UrlScheme.FILE)
                {
                    if (!IsValidComponent(pUrl.Path))
                    {
                        return null;
                    }
                }
            }

            // Validate the extra
            if (!string.IsNullOrEmpty(pUrl.Extra))
            {
                if (pUrl.Extra.Length > MAX_PATH_LENGTH)
                {
                    return null;
                }

                // Like the path, the extra part of a FILE URL may contain spaces.
                if (pUrl.Scheme != UrlScheme.FILE)
                {
                    if (!IsValidComponent(pUrl.Extra))
                    {
                        return null;
                    }
                }
            }

            // Returns back the Url class instance represented by the URL
            return pUrl;
        }

        /// <summary>
        /// Checks whether the specified scheme follows the standard formatting
        /// </summary>
        private static bool IsValidScheme(string scheme)
        {
            // Gets a non-empty scheme here, since Crack has already rejected a colon in first
            // position.
            if (string.IsNullOrEmpty(scheme))
            {
                return false;
            }

            foreach (char c in scheme)
            {
                // RFC1738 scheme validation
                if (!char.IsLetterOrDigit(c) && c != '+' && c != '.' && c != '-')
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Checks whethe the specified host name is valid or not
        /// </summary>
        private static bool IsValidHost(string host)
        {
            // Only emptiness, length and spaces are checked; other characters are let through.
            if (string.IsNullOrEmpty(host))
            {
                return false;
            }

            // A host of up to MAX_HOST_NAME_LENGTH (256) characters passes.
            if (host.Length > MAX_HOST_NAME_LENGTH)
            {
                return false;
            }

            if (host.IndexOf(' ') != -1)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks whethe the specified port number is valid or not
        /// </summary>
        private static bool IsValidPort(string port)
        {
            // Only digits are checked here; the number of digits and the value are not.
            if (string.IsNullOrEmpty(port))
            {
                return false;
            }

            foreach (char c in port)
            {
                // char.IsDigit admits any Unicode decimal digit.
                if (!char.IsDigit(c))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Validates the specified component
        /// </summary>
        private static bool IsValidComponent(string component)
        {
            // A component passes when it is non-empty and has no space.
            if (string.IsNullOrEmpty(component))
            {
                return false;
            }

            if (component.IndexOf(' ') != -1)
            {
                return false;
            }

            return true;
        }

        // Default port for protocols
        public static ushort DEFAULT_FTP_PORT = 21;
        public static ushort DEFAULT_FTPS_PORT = 990;
        public static ushort DEFAULT_TELNET_PORT = 23;
        public static ushort DEFAULT_TELNETS_PORT = 992;
        public static ushort DEFAULT_HTTP_PORT = 80;
        public static ushort DEFAULT_HTTPS_PORT = 443;
        public static ushort DEFAULT_DRDA_PORT = 447;
        public static ushort DEFAULT_DRDAS_PORT = 448;

        // DRDA daemon ports			**OBSOLETE**
        public static ushort DEFAULT_CENTRAL_PORT = 8470;
        public static ushort DEFAULT_CENTRALS_PORT = 9470;
        public static ushort DEFAULT_RPC_PORT = 8475;
        public static ushort DEFAULT_RPCS_PORT = 9475;
        public static ushort DEFAULT_SIGNON_PORT = 8476;
        public static ushort DEFAULT_SIGNONS_PORT = 9476;
        public static ushort DEFAULT_OPENLOOK_PORT = 8090;
        public static ushort DEFAULT_OPENLOOKS_PORT = 9090;


        // Maximum lengths
        public static int MAX_HOST_NAME_LENGTH = 256;
        public static int MAX_USER_NAME_LENGTH = 128;
        public static int MAX_PASSWORD_LENGTH = 128;
        public static int MAX_PORT_NUMBER_LENGTH = 5;             // INTERNET_MAX_PORT_NUMBER_LENGTH
        public static int MAX_PORT_NUMBER_VALUE = 65535;          // INTERNET_MAX_PORT_NUMBER_VALUE
        public static int MAX_PATH_LENGTH = 2048;
        public static int MAX_SCHEME_LENGTH = 32;                 // longest protocol name length
        /// <summary>
        /// Static initializers run in textual order, so the two fields above are already set: 32 +
        /// 3 + 2048 = 2083.
        /// </summary>
        public static int MAX_URL_LENGTH = MAX_SCHEME_LENGTH + 3 /* ://*/+ MAX_PATH_LENGTH;
    }
}
