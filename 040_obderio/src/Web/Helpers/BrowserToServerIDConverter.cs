/*
 * Maps numeric field ids to browser control ids by adding a fixed prefix. It also parses such
 * control ids back into the number, and returns -1 for anything it cannot read.
 */
using System;
using System.Linq;

namespace obderio.Web.Helpers
{
    public static class BrowserToServerIDConverter
    {
        private const string ControlIDPrefix = "_nlctl";

        public static string BrowserControlID(int id)
        {
            return ControlIDPrefix + Convert.ToString(id);
        }

        public static int ControlIDToFieldID(string controlId)
        {
            return ControlIDToFieldID(controlId, ControlIDPrefix);
        }

        /// <summary>
        /// Cuts the id at its first colon, finds the last occurrence of the prefix, and parses the
        /// digits that follow it. For example, "x_nlctl42:val" gives 42 and "_nlctl7ab" gives 7. An
        /// id no longer than the prefix, a missing prefix, no digits, or a value beyond int range
        /// gives -1.
        /// </summary>
        private static int ControlIDToFieldID(string controlId, string controlPrefix)
        {
            if (controlId.Length <= controlPrefix.Length)
            {
                return -1;
            }

            int colon = controlId.IndexOf(':');
            if (-1 != colon)
            {
                controlId = controlId.Substring(0,colon);
            }
            int loc = controlId.LastIndexOf(controlPrefix, StringComparison.Ordinal);
            if (loc < 0)
            {
                return -1; //error
            }


            string sub = new string(controlId.Substring(loc+controlPrefix.Length).TakeWhile(char.IsDigit).ToArray());

            if (string.IsNullOrWhiteSpace(sub))
            {
                return -1;
            }

            int result;
            if(int.TryParse(sub, out result))
            {
                return result;
            }

            return -1;            
        }
    }
}
