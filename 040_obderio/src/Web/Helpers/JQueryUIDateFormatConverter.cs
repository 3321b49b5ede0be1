namespace obderio.Web.Helpers
{
    public static class JQueryUIDateFormatConverter
    {
        /// <summary>
        /// conver "dddd, MMMM dd, yyyy" -> "DD, MM dd, yy"
        ///        "ddd, MMM dd, yyyy"  -> "D, M dd, yy"
        ///        "MM/dd/yyyy"         -> "mm/dd/yy"
        ///        "M/dd/yyyy"          -> "m/dd/yy"
        ///        "dd/MM/yyyy"         -> "dd/mm/yy"
        ///        "dd/M/yyyy"          -> "dd/m/yy"
        /// </summary>
        public static string ConvertDateFormat(string format)
        {
            string newFormat = format;

            // "dddd" must be replaced before "ddd". Otherwise "dddd" would become "Dd".
            newFormat = newFormat.Replace("dddd", "DD");
            newFormat = newFormat.Replace("ddd", "D");
            // Only the widest month token is converted. jQuery UI reads "MM" and "M" as month
            // names, so converting "MM" after "MMMM" would wrongly turn the result into "mm".
            if (newFormat.Contains("MMMM"))
            {
                newFormat = newFormat.Replace("MMMM", "MM");
            }
            else if (newFormat.Contains("MMM"))
            {
                newFormat = newFormat.Replace("MMM", "M");
            }
            else if (newFormat.Contains("MM"))
            {
                newFormat = newFormat.Replace("MM", "mm");
            }
            else
            {
                newFormat = newFormat.Replace("M", "m");
            }

            // In jQuery UI "yy" is the four-digit year and "y" the two-digit one. So "d/M/yy"
            // gives "d/m/y".
            newFormat = newFormat.Contains("yyyy") ? newFormat.Replace("yyyy", "yy") : newFormat.Replace("yy", "y");
            return newFormat;
        }
    }
}
