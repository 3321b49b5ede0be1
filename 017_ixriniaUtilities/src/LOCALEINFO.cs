using ixrinia.Resources;

namespace ixrinia.Utilities;

/// <summary>
/// Maps a Windows LCID to a host EBCDIC code page and an NLV table index.
/// </summary>
public struct LOCALEINFO
{
    //Windows LCID - locale identifier.
    public uint Locale;

    //EBCDIC code page of the host this client connects to.
    public int iEBCDICCP;

    //Index of the NLV description and Locale entry for the given LCID 
    public int iNLV;
}
