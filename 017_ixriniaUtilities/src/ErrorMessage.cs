/*
 * Fills percent-style placeholders in error text. Each % followed by any character other than %
 * takes the next argument in order, and %% becomes a single %. The enum overload first looks up
 * the format text in the resource strings by the enum value's name.
 */
using System.Globalization;
using ixrinia.Resources;

namespace ixrinia.Utilities {
    public class ErrorMessage {
        public static string Format( string sFormatString, params string[] args ) {
            string FormatString = string.Copy( sFormatString );
            var result = string.Empty;
            int i = 0;
            while(FormatString.Length!=0 && i >=0) {
                int nPercent = FormatString.IndexOf( '%' );
                // A % at the very end is kept as literal text. Example: ("Open %1 in %2 (100%%)",
                // "a") gives "Open a in %2 (100%)", because the digit is never read and %2 finds
                // no argument left.
                if(nPercent >= 0 && nPercent != FormatString.Length - 1) {
                    result += FormatString.Substring( 0 , nPercent );
                    if (FormatString[nPercent + 1] == '%') {
                        result += "%";
                    } else {
                        if (i >= args.Length) {
                            result += FormatString.Substring( nPercent , 2 );
                        } else {
                            result += args[i];
                            i++;
                        }
                    }
                    FormatString = FormatString.Substring( nPercent + 2);
                } else {
                    result += FormatString;
                    FormatString = string.Empty;
                }
            }
            if(FormatString.Length > 0) {
                result += FormatString;
            }
            return result;
        }

        public static string Format<TErrorEnumType>(TErrorEnumType errorEnumValue, params string[] args) where TErrorEnumType : struct, System.IConvertible {
            return Format(ResourceStrings.ResourceManager.GetString(errorEnumValue.ToString(System.Globalization.CultureInfo.InvariantCulture)),args);
        }
    }
}
