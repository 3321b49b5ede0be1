namespace ixrinia.Utilities;

/// <summary>
/// Locale information keyed by ASCII code page, for use when the LCID cannot be matched.
/// </summary>
public struct FALLBACKLOCALEINFO
{
    //ASCII code page
    public int iACP;

    public LOCALEINFO Info;
}
