/*
 * Holds the release identifiers as constants and derives the other version strings from them.
 * Editing the major, minor, build, stage, revision and commit values therefore updates every
 * string built from them. Composite strings are concatenated at compile time. The numeric forms
 * are parsed once, when the type initialises, using the invariant culture. Two methods turn the
 * stored build and commit timestamps into short display dates.
 */
namespace ixrinia.Version
{
    using System;
    using System.Globalization;


    public static class NewlookVersion
    {
        /// <summary>
        /// Change these values for a new release of Newlook
        /// </summary>
        public const String MAJOR = "11";
        public const String MINOR = "1";
        public const String BUILD = "7";
        public const String STAGE = "Innovative";


        public const String REVISION = "59220";
        public const String COMMITHASH = "#cae84568";
        public static String GetBuildDate()
        {
            DateTime buildDate;
            // TryParse reads the trailing Z as UTC and yields a local-kind value. Converting it to
            // universal and back gives the local date, formatted as the current culture's
            // abbreviated month, a two-digit day and a four-digit year.
            DateTime.TryParse(BUILDDATETIME, out buildDate);

            var dt = buildDate.ToUniversalTime();
            return dt.ToLocalTime().ToString("MMM dd yyyy");
        }

        public static String GetRevisionDate()
        {
            DateTime revisionDate;
            // This is the same conversion as GetBuildDate, applied to the commit timestamp instead
            // of the build timestamp.
            DateTime.TryParse(COMMITDATETIME, out revisionDate);

            var dt = revisionDate.ToUniversalTime();
            return dt.ToLocalTime().ToString("MMM dd yyyy");
        }


        public const String NLVERSION = MAJOR + "." + MINOR;
        /// <summary>
        /// The invariant culture makes the dot always count as the decimal separator, so the
        /// current values "11" and "1" give "11.1" and then 11.1.
        /// </summary>
        public readonly static double NLVERSIONNUMBER = Convert.ToDouble(NLVERSION, CultureInfo.InvariantCulture);


        // some of the pertinent other version numbers
        public const String NLRELEASE      = "";
        public const String NLFTPVERSION   = MAJOR + "." + MINOR;
        public const String NLFTPRELEASE   = STAGE == @"Beta" ? "0" : "0";
        public const String NLPRODVER      = NLVERSION;
        public const String NLCOMPANY      = @"Quarobex Solutions";
        public const String NLCOPYRIGHT    = @"Copyright © 1995-2024, Quarobex Solutions";
        public const String NLTRADEMARK    = @"All Rights Reserved";
        public const String NLPRODNAME     = @"Newlook";
        public const String NLPRODREL      = "1";
        public const String NLSIDVER       = "7.0";
        public const int    NLAPIVER       = 589824;
        public const String NLCFGVER       = @"1";
        public const String NLFILEVER      = @"10.0";
        /// <summary>
        /// This is tied to the file format version, so the XML version and the file version always
        /// change together.
        /// </summary>
        public const String NLXMLVERSION   = NLFILEVER;
        public const String NLHELPVERSION  = "v" + MAJOR;
        public const String NLHELPURL      = @"http://www.ixrinia.com/Help/" + NLHELPVERSION;
        public const String NLPRODUCTUPDATEXMLVERSION = "v" + MAJOR;
        public const String NLPRODUCTUPDATEXMLURL = @"http://www.ixrinia.com/updates/updates-" + NLPRODUCTUPDATEXMLVERSION + ".xml";
        public const String NLDEVELOPERNEWSURL = @"http://www.ixrinia.com/updates/DeveloperNews-" + NLPRODUCTUPDATEXMLVERSION + ".rtf";
        public const String NLGETTINGSTARTEDURL = @"https://newlook.quarobexsolutions.com/v" + MAJOR + @"/getting-started";
        /// <summary>
        /// This is parsed the same way as NLVERSIONNUMBER, so "10.0" gives 10.0.
        /// </summary>
        public readonly static double NLFILEVERSIONNUMBER = Convert.ToDouble(NLFILEVER, CultureInfo.InvariantCulture);
        public const String SOAPRODNAME    = @"Newlook Developer";
        public const String SOAPRODVER     = MAJOR + "." + MINOR;


        /// <summary>
        /// With the values above, this is "11.1.7.59220"; FTPVERSION on the next line is built in
        /// exactly the same way.
        /// </summary>
        public const String FULLVERSION                = NLVERSION + "." + BUILD + "." + REVISION;
        public const String FTPVERSION                 = NLVERSION + "." + BUILD + "." + REVISION;
        /// <summary>
        /// This appends the commit hash and the stage to the full version, each after a single
        /// space.
        /// </summary>
        public const String FULLPRODUCTINFORMATION     = NLVERSION + "." + BUILD + "." + REVISION + " " + COMMITHASH + " " + STAGE;
        /// <summary>
        /// Example: "obderio11.1". The counter name changes with every major or minor bump.
        /// </summary>
        public const String OBDERIOPERFORMANCECOUNTER = @"obderio" + NLVERSION;
        /// <summary>
        /// GetBuildDate and GetRevisionDate read these two values on every call, so they must stay
        /// in a form that DateTime.TryParse accepts.
        /// </summary>
        public const String BUILDDATETIME               = @"2025-06-22 18:39:42Z";
        public const String COMMITDATETIME              = @"2025-06-20 01:25:18Z";
    }
}
