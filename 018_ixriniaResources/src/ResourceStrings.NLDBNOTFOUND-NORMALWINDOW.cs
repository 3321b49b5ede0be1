#pragma warning disable 1591
using System.Resources;

namespace ixrinia.Resources
{
    public partial class ResourceStrings
    {

        /// <summary>
        /// NLDBNOTFOUND starts the block of members whose names begin with NLDB. The getter reads
        /// resourceCulture at call time. If that value changes between two reads, the second read
        /// looks up the text for the new culture, because nothing keeps the earlier answer.
        /// </summary>
        public static string NLDBNOTFOUND
        {
            // Only a get accessor is declared, so the property cannot be assigned. The text it
            // returns can change only through the resource data behind ResourceManager, not from
            // calling code.
            get
            {
                // The literal must match the resource entry name character for character. Renaming
                // the property alone leaves lookups working, because the literal is separate from
                // the name. Editing the literal without a matching entry changes what comes back.
                // Whatever GetString returns, including null, is handed straight to the caller
                // with no check or substitute here.
                return ResourceManager.GetString("NLDBNOTFOUND", resourceCulture);
            }
        }

        /// <summary>
        /// The eight NLDB members sort by the text after the prefix. OK comes after NOTFOUND
        /// because 'O' follows 'N'. OPENFAILED follows OK because 'K' precedes 'P' at the second
        /// letter after NLDB. A new NLDB key keeps that order when it is placed by the same
        /// character comparison.
        /// </summary>
        public static string NLDBOK
        {
            get
            {
                // Because this getter is static, the resourceCulture it passes has to be a static
                // member too, since a static accessor cannot reach instance state. One culture
                // value therefore governs every caller of every property here, with no way to ask
                // for a different culture through these accessors.
                return ResourceManager.GetString("NLDBOK", resourceCulture);
            }
        }

        public static string NLDBOPENFAILED
        {
            get
            {
                // ResourceManager is read on every call, and nothing here guards the call. Any
                // exception raised while obtaining or using it passes directly to whoever read the
                // property, because no getter catches anything.
                return ResourceManager.GetString("NLDBOPENFAILED", resourceCulture);
            }
        }

        public static string NLDBREADFAILED
        {
            get
            {
                return ResourceManager.GetString("NLDBREADFAILED", resourceCulture);
            }
        }

        /// <summary>
        /// READFAILED sorts ahead of REBUILDFAILED at the third letter after NLDB, where 'A' comes
        /// before 'B'. The same letter-by-letter rule places SEEKFAILED, UNKNOWN and WRITEFAILED
        /// after them.
        /// </summary>
        public static string NLDBREBUILDFAILED
        {
            get
            {
                return ResourceManager.GetString("NLDBREBUILDFAILED", resourceCulture);
            }
        }

        public static string NLDBSEEKFAILED
        {
            get
            {
                return ResourceManager.GetString("NLDBSEEKFAILED", resourceCulture);
            }
        }

        public static string NLDBUNKNOWN
        {
            get
            {
                return ResourceManager.GetString("NLDBUNKNOWN", resourceCulture);
            }
        }

        public static string NLDBWRITEFAILED
        {
            get
            {
                return ResourceManager.GetString("NLDBWRITEFAILED", resourceCulture);
            }
        }

        /// <summary>
        /// The NLERC members with numeric suffixes are ordered as text, not as numbers. Tracing the
        /// comparison, NLERC10047 and NLERC2008 first differ at the sixth character, where '1'
        /// sorts before '2'. So every NLERC1xxxx key precedes NLERC2008, even though 10047 is the
        /// larger number.
        /// </summary>
        public static string NLERC10047
        {
            get
            {
                return ResourceManager.GetString("NLERC10047", resourceCulture);
            }
        }

        public static string NLERC10049
        {
            get
            {
                return ResourceManager.GetString("NLERC10049", resourceCulture);
            }
        }

        public static string NLERC10053
        {
            get
            {
                return ResourceManager.GetString("NLERC10053", resourceCulture);
            }
        }

        public static string NLERC10054
        {
            get
            {
                return ResourceManager.GetString("NLERC10054", resourceCulture);
            }
        }

        public static string NLERC10060
        {
            get
            {
                return ResourceManager.GetString("NLERC10060", resourceCulture);
            }
        }

        public static string NLERC10061
        {
            get
            {
                return ResourceManager.GetString("NLERC10061", resourceCulture);
            }
        }

        public static string NLERC10063
        {
            get
            {
                return ResourceManager.GetString("NLERC10063", resourceCulture);
            }
        }

        public static string NLERC10064
        {
            get
            {
                return ResourceManager.GetString("NLERC10064", resourceCulture);
            }
        }

        public static string NLERC10065
        {
            get
            {
                return ResourceManager.GetString("NLERC10065", resourceCulture);
            }
        }

        public static string NLERC11001
        {
            get
            {
                return ResourceManager.GetString("NLERC11001", resourceCulture);
            }
        }

        /// <summary>
        /// NLERC2008 follows NLERC11001 under that text ordering. A new key such as NLERC2010 would
        /// go after NLERC2008, because '1' beats '0' at the eighth character, and before NLERC2073,
        /// because '1' precedes '7' there. A key like NLERC9 would land after NLERC2099 and before
        /// NLERCACCTNA.
        /// </summary>
        public static string NLERC2008
        {
            get
            {
                return ResourceManager.GetString("NLERC2008", resourceCulture);
            }
        }

        public static string NLERC2073
        {
            get
            {
                return ResourceManager.GetString("NLERC2073", resourceCulture);
            }
        }

        public static string NLERC2075
        {
            get
            {
                return ResourceManager.GetString("NLERC2075", resourceCulture);
            }
        }

        public static string NLERC2076
        {
            get
            {
                return ResourceManager.GetString("NLERC2076", resourceCulture);
            }
        }

        public static string NLERC2077
        {
            get
            {
                return ResourceManager.GetString("NLERC2077", resourceCulture);
            }
        }

        public static string NLERC2078
        {
            get
            {
                return ResourceManager.GetString("NLERC2078", resourceCulture);
            }
        }

        public static string NLERC2081
        {
            get
            {
                return ResourceManager.GetString("NLERC2081", resourceCulture);
            }
        }

        public static string NLERC2099
        {
            get
            {
                return ResourceManager.GetString("NLERC2099", resourceCulture);
            }
        }

        /// <summary>
        /// The lettered NLERC names start here, after all the numeric ones, because digits sort
        /// ahead of letters whether or not case is ignored. NLERCACCTNA leads the lettered run,
        /// since 'A' is the lowest letter.
        /// </summary>
        public static string NLERCACCTNA
        {
            get
            {
                return ResourceManager.GetString("NLERCACCTNA", resourceCulture);
            }
        }

        public static string NLERCAPPCFAILURE
        {
            get
            {
                return ResourceManager.GetString("NLERCAPPCFAILURE", resourceCulture);
            }
        }

        public static string NLERCAUTOCONFIGFAILED
        {
            get
            {
                return ResourceManager.GetString("NLERCAUTOCONFIGFAILED", resourceCulture);
            }
        }

        public static string NLERCAUTOSIGNONFAILED
        {
            get
            {
                return ResourceManager.GetString("NLERCAUTOSIGNONFAILED", resourceCulture);
            }
        }

        public static string NLERCBADHOSTNAME
        {
            get
            {
                return ResourceManager.GetString("NLERCBADHOSTNAME", resourceCulture);
            }
        }

        /// <summary>
        /// The four NLERCCANT names order by the word after CANT: CALL, GET, LOAD, then SET. Each
        /// is its own key with its own lookup.
        /// </summary>
        public static string NLERCCANTCALLCENTSERV
        {
            get
            {
                return ResourceManager.GetString("NLERCCANTCALLCENTSERV", resourceCulture);
            }
        }

        public static string NLERCCANTGETLICENSE
        {
            get
            {
                return ResourceManager.GetString("NLERCCANTGETLICENSE", resourceCulture);
            }
        }

        public static string NLERCCANTLOADSSLDLL
        {
            get
            {
                return ResourceManager.GetString("NLERCCANTLOADSSLDLL", resourceCulture);
            }
        }

        public static string NLERCCANTSETOPTIONS
        {
            get
            {
                return ResourceManager.GetString("NLERCCANTSETOPTIONS", resourceCulture);
            }
        }

        public static string NLERCCHANGEDEVFAILED
        {
            get
            {
                return ResourceManager.GetString("NLERCCHANGEDEVFAILED", resourceCulture);
            }
        }

        public static string NLERCCHECKLICENSEINTERNALERR
        {
            get
            {
                return ResourceManager.GetString("NLERCCHECKLICENSEINTERNALERR", resourceCulture);
            }
        }

        public static string NLERCCNTLDESCNOTFOUND
        {
            get
            {
                return ResourceManager.GetString("NLERCCNTLDESCNOTFOUND", resourceCulture);
            }
        }

        public static string NLERCCNTLNOTVALID
        {
            get
            {
                return ResourceManager.GetString("NLERCCNTLNOTVALID", resourceCulture);
            }
        }

        public static string NLERCCOMMSERR
        {
            get
            {
                return ResourceManager.GetString("NLERCCOMMSERR", resourceCulture);
            }
        }

        public static string NLERCCONNECTFAILED
        {
            get
            {
                return ResourceManager.GetString("NLERCCONNECTFAILED", resourceCulture);
            }
        }

        public static string NLERCCONNECTTIMEOUT
        {
            get
            {
                return ResourceManager.GetString("NLERCCONNECTTIMEOUT", resourceCulture);
            }
        }

        public static string NLERCCREATEDEVFAILED
        {
            get
            {
                return ResourceManager.GetString("NLERCCREATEDEVFAILED", resourceCulture);
            }
        }

        public static string NLERCDAMAGEDDEVDESC
        {
            get
            {
                return ResourceManager.GetString("NLERCDAMAGEDDEVDESC", resourceCulture);
            }
        }

        public static string NLERCDEVDESCNOTFOUND
        {
            get
            {
                return ResourceManager.GetString("NLERCDEVDESCNOTFOUND", resourceCulture);
            }
        }

        public static string NLERCDEVNOTAVAIL
        {
            get
            {
                return ResourceManager.GetString("NLERCDEVNOTAVAIL", resourceCulture);
            }
        }

        public static string NLERCDEVNOTVALID
        {
            get
            {
                return ResourceManager.GetString("NLERCDEVNOTVALID", resourceCulture);
            }
        }

        public static string NLERCDEVOFFLINE
        {
            get
            {
                return ResourceManager.GetString("NLERCDEVOFFLINE", resourceCulture);
            }
        }

        /// <summary>
        /// NLERCEHNAPPC precedes NLERCENTRYPOINTNOTFOUND because 'H' comes before 'N' at the second
        /// letter after the prefix. NLERCLOADEHNAPPCFAILED and NLERCLOCATEEHNAPPCFAILED contain the
        /// same letters but are separate entries, and nothing links their texts to this one.
        /// </summary>
        public static string NLERCEHNAPPC
        {
            get
            {
                return ResourceManager.GetString("NLERCEHNAPPC", resourceCulture);
            }
        }

        public static string NLERCENTRYPOINTNOTFOUND
        {
            get
            {
                return ResourceManager.GetString("NLERCENTRYPOINTNOTFOUND", resourceCulture);
            }
        }

        public static string NLERCFREELICENSEINTERNALERR
        {
            get
            {
                return ResourceManager.GetString("NLERCFREELICENSEINTERNALERR", resourceCulture);
            }
        }

        public static string NLERCGETLICENSEINTERNALERR
        {
            get
            {
                return ResourceManager.GetString("NLERCGETLICENSEINTERNALERR", resourceCulture);
            }
        }

        public static string NLERCINVALIDLICENSEREQ
        {
            get
            {
                return ResourceManager.GetString("NLERCINVALIDLICENSEREQ", resourceCulture);
            }
        }

        public static string NLERCINVALIDRESPONSE
        {
            get
            {
                return ResourceManager.GetString("NLERCINVALIDRESPONSE", resourceCulture);
            }
        }

        public static string NLERCINVALIDSUR
        {
            get
            {
                return ResourceManager.GetString("NLERCINVALIDSUR", resourceCulture);
            }
        }

        public static string NLERCJOBCANCELLED
        {
            get
            {
                return ResourceManager.GetString("NLERCJOBCANCELLED", resourceCulture);
            }
        }

        public static string NLERCLICENSEKEYINVALID
        {
            get
            {
                return ResourceManager.GetString("NLERCLICENSEKEYINVALID", resourceCulture);
            }
        }

        public static string NLERCLICMGRNOTFOUND
        {
            get
            {
                return ResourceManager.GetString("NLERCLICMGRNOTFOUND", resourceCulture);
            }
        }

        public static string NLERCLOADEHNAPPCFAILED
        {
            get
            {
                return ResourceManager.GetString("NLERCLOADEHNAPPCFAILED", resourceCulture);
            }
        }

        /// <summary>
        /// NLERCLOADEHNAPPCFAILED sorts before NLERCLOADFAILED because, after the shared NLERCLOAD,
        /// the next letters are 'E' and 'F'. NLERCLOADWINSOCKFAILED comes after both with 'W'.
        /// </summary>
        public static string NLERCLOADFAILED
        {
            get
            {
                return ResourceManager.GetString("NLERCLOADFAILED", resourceCulture);
            }
        }

        public static string NLERCLOADWINSOCKFAILED
        {
            get
            {
                return ResourceManager.GetString("NLERCLOADWINSOCKFAILED", resourceCulture);
            }
        }

        public static string NLERCLOCATEEHNAPPCFAILED
        {
            get
            {
                return ResourceManager.GetString("NLERCLOCATEEHNAPPCFAILED", resourceCulture);
            }
        }

        public static string NLERCLOCATEFAILED
        {
            get
            {
                return ResourceManager.GetString("NLERCLOCATEFAILED", resourceCulture);
            }
        }

        public static string NLERCLOCATEWINSOCKFAILED
        {
            get
            {
                return ResourceManager.GetString("NLERCLOCATEWINSOCKFAILED", resourceCulture);
            }
        }

        public static string NLERCMFRTYPMDLERROR
        {
            get
            {
                return ResourceManager.GetString("NLERCMFRTYPMDLERROR", resourceCulture);
            }
        }

        public static string NLERCNODEFAULTPRINTER
        {
            get
            {
                return ResourceManager.GetString("NLERCNODEFAULTPRINTER", resourceCulture);
            }
        }

        public static string NLERCNOFIELD
        {
            get
            {
                return ResourceManager.GetString("NLERCNOFIELD", resourceCulture);
            }
        }

        public static string NLERCNOMATCHINGDEVICE
        {
            get
            {
                return ResourceManager.GetString("NLERCNOMATCHINGDEVICE", resourceCulture);
            }
        }

        public static string NLERCNORESPONSE
        {
            get
            {
                return ResourceManager.GetString("NLERCNORESPONSE", resourceCulture);
            }
        }

        public static string NLERCNOTAPPCDEV
        {
            get
            {
                return ResourceManager.GetString("NLERCNOTAPPCDEV", resourceCulture);
            }
        }

        public static string NLERCNOTAUTHORISED
        {
            get
            {
                return ResourceManager.GetString("NLERCNOTAUTHORISED", resourceCulture);
            }
        }

        public static string NLERCNOXLATETABLE
        {
            get
            {
                return ResourceManager.GetString("NLERCNOXLATETABLE", resourceCulture);
            }
        }

        public static string NLERCOBJECTDAMAGED
        {
            get
            {
                return ResourceManager.GetString("NLERCOBJECTDAMAGED", resourceCulture);
            }
        }

        public static string NLERCPASSNA
        {
            get
            {
                return ResourceManager.GetString("NLERCPASSNA", resourceCulture);
            }
        }

        public static string NLERCPASSWORDEXPIRED
        {
            get
            {
                return ResourceManager.GetString("NLERCPASSWORDEXPIRED", resourceCulture);
            }
        }

        public static string NLERCPASSWORDINCORRECT
        {
            get
            {
                return ResourceManager.GetString("NLERCPASSWORDINCORRECT", resourceCulture);
            }
        }

        public static string NLERCPRINTERDISCONNECTED
        {
            get
            {
                return ResourceManager.GetString("NLERCPRINTERDISCONNECTED", resourceCulture);
            }
        }

        public static string NLERCPRTDEVERROR
        {
            get
            {
                return ResourceManager.GetString("NLERCPRTDEVERROR", resourceCulture);
            }
        }

        public static string NLERCPRTDEVNAMEERROR
        {
            get
            {
                return ResourceManager.GetString("NLERCPRTDEVNAMEERROR", resourceCulture);
            }
        }

        public static string NLERCREJECTED
        {
            get
            {
                return ResourceManager.GetString("NLERCREJECTED", resourceCulture);
            }
        }

        /// <summary>
        /// A digit inside a name also sorts before letters. NLERCS36STARTUP precedes
        /// NLERCSECURITYERR because '3' is compared with 'E' at the seventh character.
        /// </summary>
        public static string NLERCS36STARTUP
        {
            get
            {
                return ResourceManager.GetString("NLERCS36STARTUP", resourceCulture);
            }
        }

        public static string NLERCSECURITYERR
        {
            get
            {
                return ResourceManager.GetString("NLERCSECURITYERR", resourceCulture);
            }
        }

        public static string NLERCSERVERCERTFAILED
        {
            get
            {
                return ResourceManager.GetString("NLERCSERVERCERTFAILED", resourceCulture);
            }
        }

        public static string NLERCSESSIONEXISTS
        {
            get
            {
                return ResourceManager.GetString("NLERCSESSIONEXISTS", resourceCulture);
            }
        }

        /// <summary>
        /// NLERCSESSIONEXISTS, NLERCSNANAK and the NLERCSSL names order by the letter after NLERCS:
        /// 'E', then 'N', then 'S'. NLERCSVRCERTNOTVALIDATED closes that run with 'V'.
        /// </summary>
        public static string NLERCSNANAK
        {
            get
            {
                return ResourceManager.GetString("NLERCSNANAK", resourceCulture);
            }
        }

        public static string NLERCSSLCONNECTFAILED
        {
            get
            {
                return ResourceManager.GetString("NLERCSSLCONNECTFAILED", resourceCulture);
            }
        }

        public static string NLERCSSLCTXNOTCREATED
        {
            get
            {
                return ResourceManager.GetString("NLERCSSLCTXNOTCREATED", resourceCulture);
            }
        }

        public static string NLERCSSLENTRYPOINTNOTFOUND
        {
            get
            {
                return ResourceManager.GetString("NLERCSSLENTRYPOINTNOTFOUND", resourceCulture);
            }
        }

        public static string NLERCSVRCERTNOTVALIDATED
        {
            get
            {
                return ResourceManager.GetString("NLERCSVRCERTNOTVALIDATED", resourceCulture);
            }
        }

        public static string NLERCUNABLETOLOCATEMFRTYPMDL
        {
            get
            {
                return ResourceManager.GetString("NLERCUNABLETOLOCATEMFRTYPMDL", resourceCulture);
            }
        }

        /// <summary>
        /// NLERCUNKNOWN comes before NLERCUNKNOWNHOSTERR because a name that is a prefix of another
        /// sorts first. Both are whole, distinct keys. The lookup matches the full name, so reading
        /// NLERCUNKNOWN never yields the text stored under the longer key.
        /// </summary>
        public static string NLERCUNKNOWN
        {
            get
            {
                return ResourceManager.GetString("NLERCUNKNOWN", resourceCulture);
            }
        }

        public static string NLERCUNKNOWNHOSTERR
        {
            get
            {
                return ResourceManager.GetString("NLERCUNKNOWNHOSTERR", resourceCulture);
            }
        }

        public static string NLERCUSAGELIMITREACHED
        {
            get
            {
                return ResourceManager.GetString("NLERCUSAGELIMITREACHED", resourceCulture);
            }
        }

        public static string NLERCUSERIDSUSPENDED
        {
            get
            {
                return ResourceManager.GetString("NLERCUSERIDSUSPENDED", resourceCulture);
            }
        }

        public static string NLERCUSERIDUNKNOWN
        {
            get
            {
                return ResourceManager.GetString("NLERCUSERIDUNKNOWN", resourceCulture);
            }
        }

        public static string NLERCUSERNA
        {
            get
            {
                return ResourceManager.GetString("NLERCUSERNA", resourceCulture);
            }
        }

        public static string NLERCVARYFAILED
        {
            get
            {
                return ResourceManager.GetString("NLERCVARYFAILED", resourceCulture);
            }
        }

        public static string NLERCVLICINITFAILED
        {
            get
            {
                return ResourceManager.GetString("NLERCVLICINITFAILED", resourceCulture);
            }
        }

        public static string NLERCWINSOCK
        {
            get
            {
                return ResourceManager.GetString("NLERCWINSOCK", resourceCulture);
            }
        }

        public static string NLERCWRONGVERSION
        {
            get
            {
                return ResourceManager.GetString("NLERCWRONGVERSION", resourceCulture);
            }
        }

        public static string NLERCWRONGWINSOCK
        {
            get
            {
                return ResourceManager.GetString("NLERCWRONGWINSOCK", resourceCulture);
            }
        }

        /// <summary>
        /// This is the only mixed-case name in the run, and its literal keeps the same mixed case
        /// as the property. Its position shows the ordering ignores case. Against NLERCWRONGWINSOCK
        /// the third letters are 'h' and 'E', and 'E' sorts first. Against NLV2902 they are 'h' and
        /// 'V', so it goes before the NLV block. A strict ordinal sort would instead put it at the
        /// very end, after NORMALWINDOW.
        /// </summary>
        public static string NlhlmNotRunning
        {
            get
            {
                return ResourceManager.GetString("NlhlmNotRunning", resourceCulture);
            }
        }

        /// <summary>
        /// The NLV names all carry four-digit numbers, so their text order agrees with numeric
        /// order. The numbers skip values; for example, 2905 is followed by 2909, and no accessor
        /// exists for the skipped numbers. Adding one means inserting it at its numeric position,
        /// such as NLV2906 between NLV2905 and NLV2909.
        /// </summary>
        public static string NLV2902
        {
            get
            {
                return ResourceManager.GetString("NLV2902", resourceCulture);
            }
        }

        public static string NLV2903
        {
            get
            {
                return ResourceManager.GetString("NLV2903", resourceCulture);
            }
        }

        public static string NLV2904
        {
            get
            {
                return ResourceManager.GetString("NLV2904", resourceCulture);
            }
        }

        public static string NLV2905
        {
            get
            {
                return ResourceManager.GetString("NLV2905", resourceCulture);
            }
        }

        public static string NLV2909
        {
            get
            {
                return ResourceManager.GetString("NLV2909", resourceCulture);
            }
        }

        public static string NLV2911
        {
            get
            {
                return ResourceManager.GetString("NLV2911", resourceCulture);
            }
        }

        public static string NLV2912
        {
            get
            {
                return ResourceManager.GetString("NLV2912", resourceCulture);
            }
        }

        public static string NLV2913
        {
            get
            {
                return ResourceManager.GetString("NLV2913", resourceCulture);
            }
        }

        public static string NLV2914
        {
            get
            {
                return ResourceManager.GetString("NLV2914", resourceCulture);
            }
        }

        public static string NLV2922
        {
            get
            {
                return ResourceManager.GetString("NLV2922", resourceCulture);
            }
        }

        public static string NLV2923
        {
            get
            {
                return ResourceManager.GetString("NLV2923", resourceCulture);
            }
        }

        public static string NLV2924
        {
            get
            {
                return ResourceManager.GetString("NLV2924", resourceCulture);
            }
        }

        public static string NLV2925
        {
            get
            {
                return ResourceManager.GetString("NLV2925", resourceCulture);
            }
        }

        public static string NLV2926
        {
            get
            {
                return ResourceManager.GetString("NLV2926", resourceCulture);
            }
        }

        public static string NLV2928
        {
            get
            {
                return ResourceManager.GetString("NLV2928", resourceCulture);
            }
        }

        public static string NLV2929
        {
            get
            {
                return ResourceManager.GetString("NLV2929", resourceCulture);
            }
        }

        public static string NLV2930
        {
            get
            {
                return ResourceManager.GetString("NLV2930", resourceCulture);
            }
        }

        public static string NLV2931
        {
            get
            {
                return ResourceManager.GetString("NLV2931", resourceCulture);
            }
        }

        public static string NLV2932
        {
            get
            {
                return ResourceManager.GetString("NLV2932", resourceCulture);
            }
        }

        public static string NLV2933
        {
            get
            {
                return ResourceManager.GetString("NLV2933", resourceCulture);
            }
        }

        public static string NLV2937
        {
            get
            {
                return ResourceManager.GetString("NLV2937", resourceCulture);
            }
        }

        public static string NLV2938
        {
            get
            {
                return ResourceManager.GetString("NLV2938", resourceCulture);
            }
        }

        public static string NLV2939
        {
            get
            {
                return ResourceManager.GetString("NLV2939", resourceCulture);
            }
        }

        public static string NLV2940
        {
            get
            {
                return ResourceManager.GetString("NLV2940", resourceCulture);
            }
        }

        public static string NLV2942
        {
            get
            {
                return ResourceManager.GetString("NLV2942", resourceCulture);
            }
        }

        public static string NLV2950
        {
            get
            {
                return ResourceManager.GetString("NLV2950", resourceCulture);
            }
        }

        public static string NLV2954
        {
            get
            {
                return ResourceManager.GetString("NLV2954", resourceCulture);
            }
        }

        public static string NLV2956
        {
            get
            {
                return ResourceManager.GetString("NLV2956", resourceCulture);
            }
        }

        public static string NLV2957
        {
            get
            {
                return ResourceManager.GetString("NLV2957", resourceCulture);
            }
        }

        public static string NLV2958
        {
            get
            {
                return ResourceManager.GetString("NLV2958", resourceCulture);
            }
        }

        public static string NLV2961
        {
            get
            {
                return ResourceManager.GetString("NLV2961", resourceCulture);
            }
        }

        public static string NLV2962
        {
            get
            {
                return ResourceManager.GetString("NLV2962", resourceCulture);
            }
        }

        public static string NLV2963
        {
            get
            {
                return ResourceManager.GetString("NLV2963", resourceCulture);
            }
        }

        public static string NLV2966
        {
            get
            {
                return ResourceManager.GetString("NLV2966", resourceCulture);
            }
        }

        public static string NLV2972
        {
            get
            {
                return ResourceManager.GetString("NLV2972", resourceCulture);
            }
        }

        public static string NLV2974
        {
            get
            {
                return ResourceManager.GetString("NLV2974", resourceCulture);
            }
        }

        public static string NLV2975
        {
            get
            {
                return ResourceManager.GetString("NLV2975", resourceCulture);
            }
        }

        public static string NLV2976
        {
            get
            {
                return ResourceManager.GetString("NLV2976", resourceCulture);
            }
        }

        public static string NLV2978
        {
            get
            {
                return ResourceManager.GetString("NLV2978", resourceCulture);
            }
        }

        public static string NLV2979
        {
            get
            {
                return ResourceManager.GetString("NLV2979", resourceCulture);
            }
        }

        public static string NLV2980
        {
            get
            {
                return ResourceManager.GetString("NLV2980", resourceCulture);
            }
        }

        public static string NLV2981
        {
            get
            {
                return ResourceManager.GetString("NLV2981", resourceCulture);
            }
        }

        public static string NLV2984
        {
            get
            {
                return ResourceManager.GetString("NLV2984", resourceCulture);
            }
        }

        public static string NLV2986
        {
            get
            {
                return ResourceManager.GetString("NLV2986", resourceCulture);
            }
        }

        public static string NLV2987
        {
            get
            {
                return ResourceManager.GetString("NLV2987", resourceCulture);
            }
        }

        public static string NLV2989
        {
            get
            {
                return ResourceManager.GetString("NLV2989", resourceCulture);
            }
        }

        public static string NLV2992
        {
            get
            {
                return ResourceManager.GetString("NLV2992", resourceCulture);
            }
        }

        public static string NLV2994
        {
            get
            {
                return ResourceManager.GetString("NLV2994", resourceCulture);
            }
        }

        public static string NLV2995
        {
            get
            {
                return ResourceManager.GetString("NLV2995", resourceCulture);
            }
        }

        public static string NLV2996
        {
            get
            {
                return ResourceManager.GetString("NLV2996", resourceCulture);
            }
        }

        /// <summary>
        /// NLV2998 ends the numbered block. The names that follow sort after it because their
        /// second letter 'O' comes after 'L'.
        /// </summary>
        public static string NLV2998
        {
            get
            {
                return ResourceManager.GetString("NLV2998", resourceCulture);
            }
        }

        /// <summary>
        /// From here every name starts with NO. NOASSIGN leads because its third character, 'A', is
        /// the lowest.
        /// </summary>
        public static string NOASSIGN
        {
            get
            {
                return ResourceManager.GetString("NOASSIGN", resourceCulture);
            }
        }

        public static string NOBUTTON
        {
            get
            {
                return ResourceManager.GetString("NOBUTTON", resourceCulture);
            }
        }

        public static string NOCFGEXE
        {
            get
            {
                return ResourceManager.GetString("NOCFGEXE", resourceCulture);
            }
        }

        public static string NOCOMMA
        {
            get
            {
                return ResourceManager.GetString("NOCOMMA", resourceCulture);
            }
        }

        public static string NOCURSCR
        {
            get
            {
                return ResourceManager.GetString("NOCURSCR", resourceCulture);
            }
        }

        /// <summary>
        /// The sixteen NODB names form the next run, ordered by the text after NODB from
        /// COMMANDTYPE to SOURCE. Each is looked up independently of the others.
        /// </summary>
        public static string NODBCOMMANDTYPE
        {
            get
            {
                return ResourceManager.GetString("NODBCOMMANDTYPE", resourceCulture);
            }
        }

        public static string NODBCONNECTION
        {
            get
            {
                return ResourceManager.GetString("NODBCONNECTION", resourceCulture);
            }
        }

        /// <summary>
        /// NODBCONNECTION2 is a separate key from NODBCONNECTION, not a variant chosen by a
        /// parameter. Each property returns only the entry named in its own literal. The shorter
        /// name sorts first because it is a prefix of the longer one.
        /// </summary>
        public static string NODBCONNECTION2
        {
            get
            {
                return ResourceManager.GetString("NODBCONNECTION2", resourceCulture);
            }
        }

        /// <summary>
        /// NODBCONNECTSTRING follows NODBCONNECTION2 because, after the shared NODBCONNECT, 'I' is
        /// compared with 'S'. The trailing digit of the previous key plays no part, since the
        /// comparison stops at the first difference.
        /// </summary>
        public static string NODBCONNECTSTRING
        {
            get
            {
                return ResourceManager.GetString("NODBCONNECTSTRING", resourceCulture);
            }
        }

        public static string NODBCRITERIA
        {
            get
            {
                return ResourceManager.GetString("NODBCRITERIA", resourceCulture);
            }
        }

        public static string NODBCURSORLOCATION
        {
            get
            {
                return ResourceManager.GetString("NODBCURSORLOCATION", resourceCulture);
            }
        }

        public static string NODBCURSORTYPE
        {
            get
            {
                return ResourceManager.GetString("NODBCURSORTYPE", resourceCulture);
            }
        }

        public static string NODBFINDOPTION
        {
            get
            {
                return ResourceManager.GetString("NODBFINDOPTION", resourceCulture);
            }
        }

        public static string NODBKEYVALUE
        {
            get
            {
                return ResourceManager.GetString("NODBKEYVALUE", resourceCulture);
            }
        }

        public static string NODBLOCKTYPE
        {
            get
            {
                return ResourceManager.GetString("NODBLOCKTYPE", resourceCulture);
            }
        }

        public static string NODBMODE
        {
            get
            {
                return ResourceManager.GetString("NODBMODE", resourceCulture);
            }
        }

        public static string NODBMOVEOPTION
        {
            get
            {
                return ResourceManager.GetString("NODBMOVEOPTION", resourceCulture);
            }
        }

        public static string NODBPROVIDERTYPE
        {
            get
            {
                return ResourceManager.GetString("NODBPROVIDERTYPE", resourceCulture);
            }
        }

        public static string NODBRECORDSET
        {
            get
            {
                return ResourceManager.GetString("NODBRECORDSET", resourceCulture);
            }
        }

        public static string NODBSEEKOPTION
        {
            get
            {
                return ResourceManager.GetString("NODBSEEKOPTION", resourceCulture);
            }
        }

        public static string NODBSOURCE
        {
            get
            {
                return ResourceManager.GetString("NODBSOURCE", resourceCulture);
            }
        }

        /// <summary>
        /// The six NODDE names, APPL through TOPIC, come next. NODDE sorts after NODB because 'D'
        /// follows 'B' at the fourth character.
        /// </summary>
        public static string NODDEAPPL
        {
            get
            {
                return ResourceManager.GetString("NODDEAPPL", resourceCulture);
            }
        }

        public static string NODDECMD
        {
            get
            {
                return ResourceManager.GetString("NODDECMD", resourceCulture);
            }
        }

        public static string NODDEDATA
        {
            get
            {
                return ResourceManager.GetString("NODDEDATA", resourceCulture);
            }
        }

        public static string NODDEITEM
        {
            get
            {
                return ResourceManager.GetString("NODDEITEM", resourceCulture);
            }
        }

        public static string NODDELINK
        {
            get
            {
                return ResourceManager.GetString("NODDELINK", resourceCulture);
            }
        }

        public static string NODDETOPIC
        {
            get
            {
                return ResourceManager.GetString("NODDETOPIC", resourceCulture);
            }
        }

        /// <summary>
        /// NODESIGNERDLL follows the NODDE run because 'D' precedes 'E' at the fourth character.
        /// NODIMTYPE follows it because 'E' precedes 'I'.
        /// </summary>
        public static string NODESIGNERDLL
        {
            get
            {
                return ResourceManager.GetString("NODESIGNERDLL", resourceCulture);
            }
        }

        public static string NODIMTYPE
        {
            get
            {
                return ResourceManager.GetString("NODIMTYPE", resourceCulture);
            }
        }

        public static string NODIMVARIABLE
        {
            get
            {
                return ResourceManager.GetString("NODIMVARIABLE", resourceCulture);
            }
        }

        public static string NOENDQUOTE
        {
            get
            {
                return ResourceManager.GetString("NOENDQUOTE", resourceCulture);
            }
        }

        public static string NOEXE
        {
            get
            {
                return ResourceManager.GetString("NOEXE", resourceCulture);
            }
        }

        /// <summary>
        /// NOEXE precedes NOEXPR because 'E' comes before 'P' at the fifth character. NOFTPEXE
        /// further on is a different key with its own entry.
        /// </summary>
        public static string NOEXPR
        {
            get
            {
                return ResourceManager.GetString("NOEXPR", resourceCulture);
            }
        }

        /// <summary>
        /// The fifteen NOFTP names follow, ordered by the text after NOFTP. Every getter has the
        /// same shape, so a new NOFTP key needs a copy of that shape, with the property name and
        /// literal kept identical, placed at its sorted position.
        /// </summary>
        public static string NOFTPCOMMAND
        {
            get
            {
                return ResourceManager.GetString("NOFTPCOMMAND", resourceCulture);
            }
        }

        /// <summary>
        /// NOFTPCONNECTION precedes NOFTPCONNECTSTRING because, after NOFTPCONNECT, 'I' is compared
        /// with 'S'. This is the same split as in the NODB run.
        /// </summary>
        public static string NOFTPCONNECTION
        {
            get
            {
                return ResourceManager.GetString("NOFTPCONNECTION", resourceCulture);
            }
        }

        public static string NOFTPCONNECTSTRING
        {
            get
            {
                return ResourceManager.GetString("NOFTPCONNECTSTRING", resourceCulture);
            }
        }

        public static string NOFTPDOWNLOADFOLDER
        {
            get
            {
                return ResourceManager.GetString("NOFTPDOWNLOADFOLDER", resourceCulture);
            }
        }

        public static string NOFTPEXE
        {
            get
            {
                return ResourceManager.GetString("NOFTPEXE", resourceCulture);
            }
        }

        /// <summary>
        /// NOFTPLIBRARY comes first among the three LIBRARY names because it is a prefix of the
        /// other two. NOFTPLIBRARYDESC and NOFTPLIBRARYTYPE then order by 'D' before 'T'.
        /// </summary>
        public static string NOFTPLIBRARY
        {
            get
            {
                return ResourceManager.GetString("NOFTPLIBRARY", resourceCulture);
            }
        }

        public static string NOFTPLIBRARYDESC
        {
            get
            {
                return ResourceManager.GetString("NOFTPLIBRARYDESC", resourceCulture);
            }
        }

        public static string NOFTPLIBRARYTYPE
        {
            get
            {
                return ResourceManager.GetString("NOFTPLIBRARYTYPE", resourceCulture);
            }
        }

        public static string NOFTPNEWNAME
        {
            get
            {
                return ResourceManager.GetString("NOFTPNEWNAME", resourceCulture);
            }
        }

        public static string NOFTPOVERWRITE
        {
            get
            {
                return ResourceManager.GetString("NOFTPOVERWRITE", resourceCulture);
            }
        }

        public static string NOFTPPATH
        {
            get
            {
                return ResourceManager.GetString("NOFTPPATH", resourceCulture);
            }
        }

        public static string NOFTPSERVER
        {
            get
            {
                return ResourceManager.GetString("NOFTPSERVER", resourceCulture);
            }
        }

        public static string NOFTPSOURCE
        {
            get
            {
                return ResourceManager.GetString("NOFTPSOURCE", resourceCulture);
            }
        }

        public static string NOFTPTARGET
        {
            get
            {
                return ResourceManager.GetString("NOFTPTARGET", resourceCulture);
            }
        }

        public static string NOFTPWAITTYPE
        {
            get
            {
                return ResourceManager.GetString("NOFTPWAITTYPE", resourceCulture);
            }
        }

        /// <summary>
        /// NOGROUPCONNECTIONS sorts after NOFTPWAITTYPE because 'G' follows 'F' at the third
        /// character. It comes before NOHELPFILE because 'G' precedes 'H'.
        /// </summary>
        public static string NOGROUPCONNECTIONS
        {
            get
            {
                return ResourceManager.GetString("NOGROUPCONNECTIONS", resourceCulture);
            }
        }

        public static string NOHELPFILE
        {
            get
            {
                return ResourceManager.GetString("NOHELPFILE", resourceCulture);
            }
        }

        /// <summary>
        /// The three NOHTTP names reuse the SOURCE, TARGET and WAITTYPE endings of the NOFTP run,
        /// but they are distinct keys. Changing the text of one entry has no effect on its
        /// counterpart.
        /// </summary>
        public static string NOHTTPSOURCE
        {
            get
            {
                return ResourceManager.GetString("NOHTTPSOURCE", resourceCulture);
            }
        }

        public static string NOHTTPTARGET
        {
            get
            {
                return ResourceManager.GetString("NOHTTPTARGET", resourceCulture);
            }
        }

        public static string NOHTTPWAITTYPE
        {
            get
            {
                return ResourceManager.GetString("NOHTTPWAITTYPE", resourceCulture);
            }
        }

        /// <summary>
        /// NOINTEXPR, NONUMEXPR, NOPRMEXPR and plain NOEXPR each look up their own entry. The
        /// shared ending does not make one stand in for another when a lookup comes back empty.
        /// </summary>
        public static string NOINTEXPR
        {
            get
            {
                return ResourceManager.GetString("NOINTEXPR", resourceCulture);
            }
        }

        public static string NOKEYS
        {
            get
            {
                return ResourceManager.GetString("NOKEYS", resourceCulture);
            }
        }

        public static string NOLABEL
        {
            get
            {
                return ResourceManager.GetString("NOLABEL", resourceCulture);
            }
        }

        public static string NOLICENSES
        {
            get
            {
                return ResourceManager.GetString("NOLICENSES", resourceCulture);
            }
        }

        /// <summary>
        /// NOLPAREN follows NOLICENSES because 'I' precedes 'P' at the fourth character. NOLABEL
        /// comes before both with 'A'.
        /// </summary>
        public static string NOLPAREN
        {
            get
            {
                return ResourceManager.GetString("NOLPAREN", resourceCulture);
            }
        }

        /// <summary>
        /// NOMACRO precedes NOMACROEDITORDLL because it is a prefix of that name. NOMEMORY follows
        /// both because 'A' comes before 'E' at the fourth character.
        /// </summary>
        public static string NOMACRO
        {
            get
            {
                return ResourceManager.GetString("NOMACRO", resourceCulture);
            }
        }

        public static string NOMACROEDITORDLL
        {
            get
            {
                return ResourceManager.GetString("NOMACROEDITORDLL", resourceCulture);
            }
        }

        public static string NOMEMORY
        {
            get
            {
                return ResourceManager.GetString("NOMEMORY", resourceCulture);
            }
        }

        public static string NOMERGESIDDLL
        {
            get
            {
                return ResourceManager.GetString("NOMERGESIDDLL", resourceCulture);
            }
        }

        /// <summary>
        /// NONE sits between NOMERGESIDDLL and NONUMEXPR. Against the first, 'N' follows 'M' at the
        /// third character; against the second, 'E' precedes 'U' at the fourth. It is an ordinary
        /// key like the rest and returns whatever the lookup yields for that name.
        /// </summary>
        public static string NONE
        {
            get
            {
                return ResourceManager.GetString("NONE", resourceCulture);
            }
        }

        public static string NONUMEXPR
        {
            get
            {
                return ResourceManager.GetString("NONUMEXPR", resourceCulture);
            }
        }

        public static string NOOBJMEMB
        {
            get
            {
                return ResourceManager.GetString("NOOBJMEMB", resourceCulture);
            }
        }

        public static string NOOPERATOR
        {
            get
            {
                return ResourceManager.GetString("NOOPERATOR", resourceCulture);
            }
        }

        public static string NOPARM
        {
            get
            {
                return ResourceManager.GetString("NOPARM", resourceCulture);
            }
        }

        public static string NOPERIOD
        {
            get
            {
                return ResourceManager.GetString("NOPERIOD", resourceCulture);
            }
        }

        public static string NOPRINTERDEVICE
        {
            get
            {
                return ResourceManager.GetString("NOPRINTERDEVICE", resourceCulture);
            }
        }

        /// <summary>
        /// NOPRINTERDEVICE comes before NOPRMEXPR because, after the shared NOPR, 'I' is compared
        /// with 'M'.
        /// </summary>
        public static string NOPRMEXPR
        {
            get
            {
                return ResourceManager.GetString("NOPRMEXPR", resourceCulture);
            }
        }

        /// <summary>
        /// NORETVAR leads the NOR names because, after NOR, 'E' precedes 'M'. That puts it ahead of
        /// NORMAL and NORMALWINDOW.
        /// </summary>
        public static string NORETVAR
        {
            get
            {
                return ResourceManager.GetString("NORETVAR", resourceCulture);
            }
        }

        /// <summary>
        /// NORMAL sits ahead of NORMALWINDOW under the same prefix rule seen with NLERCUNKNOWN and
        /// NOMACRO.
        /// </summary>
        public static string NORMAL
        {
            get
            {
                return ResourceManager.GetString("NORMAL", resourceCulture);
            }
        }

        /// <summary>
        /// NORMALWINDOW closes the run. Every getter here re-reads resourceCulture, so a caller
        /// that switches cultures and reads this property again gets whatever the lookup returns
        /// for the new culture, with no reset step needed.
        /// </summary>
        public static string NORMALWINDOW
        {
            get
            {
                return ResourceManager.GetString("NORMALWINDOW", resourceCulture);
            }
        }
    }
}
#pragma warning restore 1591
