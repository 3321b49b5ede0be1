namespace ixrinia.Utilities;

/// <summary>
/// The Url scheme codes correspond to the values used in the clientlib.dll in the GetUrlScheme function. These
/// values cannot change. If a new scheme is needed, you must add one and use a new number. You cannot change the
/// value of a URL Scheme. You may change the name of any URL scheme.
/// </summary>
public enum UrlScheme
{
    /// <summary>
    /// These numbers match the native GetUrlScheme function, so existing values must never change.
    /// </summary>
    NONE = 0,
    FILE = 1,
    HTTP = 2,
    HTTPS = 3,
    FTP = 4,
    FTPS = 5,
    TN5250 = 6,
    TN5250S = 7,
    NL5250 = 8,
    NL5250S = 9,
    NL5250SNA = 10,
    TN3270 = 11,
    TN3270S = 12,
    NL3270 = 13,
    NL3270S = 14,
    DDM = 15,
    DDMS = 16,
    NL5250P = 17,
    NL5250PS = 18,
    /// <summary>
    /// 99 is kept for any scheme that is not listed.
    /// </summary>
    OTHER = 99,

    None = NONE,
    Ftp = FTP,
    Ftps = FTPS,
    Tn5250 = TN5250,
    Tn5250s = TN5250S,
    Nl5250 = NL5250,
    Nl5250s = NL5250S,
    Tn3270 = TN3270,
    Tn3270s = TN3270S,
    Nl3270 = NL3270,
    Nl3270s = NL3270S,
    Ddm = DDM,
    Ddms = DDMS,
    Nl5250p = NL5250P,
    Nl5250ps = NL5250PS,
}
