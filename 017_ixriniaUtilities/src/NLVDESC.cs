using ixrinia.Resources;

namespace ixrinia.Utilities;

//This struct represents descriptions of various Windows NLV default(active) and aux. languages.
//Because of C#'s inability to provide fixed size managed memory arrays,
//converting LOCALETABLE from C++ lndata.c to C# LOCALETABLE required additional steps.
//This struct is used to construct a fixed size array to build an instance of struct LOCALETABLE.
//We need this struct to enable as to determine Client language from Windows Locale settings.
internal struct NLVDESC
{
    /// <summary>
    /// Text is the resolved description, and iID names the resource it comes from.
    /// </summary>
    public string Text;             /* Description of NLV. */
    public Strings iID;             /* Resource identifier of the string resource containing Text. */
    /// <summary>
    /// This NLV number is what the client language is determined from.
    /// </summary>
    public int NLV;                 /* National Language Version number. */
    public uint Charset;            /* Charset Id. Does not appear to be used. */
}
