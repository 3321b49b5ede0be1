/*
 * Builds a sorted lookup from printer driver names to manufacturer type-and-model text, and
 * resolves a printer or driver name against it. The constructor reads each embedded resource under
 * the Printers prefix ending in ".nlp", then each qualifying ".nlp" file in the Printers subfolder
 * of the given directory. Every "key,value" line is stored through the list indexer, so a line
 * read later replaces an earlier entry with the same key, and files on disk override embedded
 * resources. A lookup can first ask Windows Management Instrumentation for a named printer's
 * driver, then tries an exact key before falling back to the first key that starts with the driver
 * name. A separate static list exposes the known manufacturer type-and-model identifiers, with the
 * default entry kept first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Management;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;

namespace ixrinia.Communications
{
    public class PrinterDefinitions
    {
        #region Static Constructor Data

        /// <summary>
        /// Driver name to type-and-model text. The list keeps its keys sorted with its default
        /// string comparer, and that order decides which entry the prefix fallback in
        /// FindPrinterManufacturerTypeAndModel reaches first.
        /// </summary>
        private readonly SortedList<string, string> m_PrinterDefinitions;

        // collection of manufacturer data stream make and models
        private static readonly string[] ManufacturerTypeModelTable = {
            "QWPDEFAULT",
            "*CPQPM15",
            "*CPQPM20",
            "*EPAP2250",
            "*EPAP3250",
            "*EPAP5000",
            "*EPAP5500",
            "*EPDFX5000",
            "*EPDFX8000",
            "*EPEPL7000",
            "*EPEPL8000",
            "*EPFX850",
            "*EPFX870",
            "*EPFX1150",
            "*EPFX1170",
            "*EPLQ510",
            "*EPLQ570",
            "*EPLQ850",
            "*EPLQ860",
            "*EPLQ870",
            "*EPLQ1070",
            "*EPLQ1170",
            "*EPLQ2550",
            "*EPLX810",
            "*ESCPDBCS",
            "*EPSQ870",
            "*HPII",
            "*HPIID",
            "*HPIIP",
            "*HPIII",
            "*HPIIID",
            "*HPIIIP",
            "*HPIIISI",
            "*HP4",
            "*HP5",
            "*HP5SI",
            "*HP6",
            "*HP310",
            "*HP320",
            "*HP500",
            "*HP500C",
            "*HP520",
            "*HP540",
            "*HP550C",
            "*HP560C",
            "*HP1200C",
            "*HP1600",
            "*HP1600C",
            "*HP4000",
            "*HP5000",
            "*HP8000",
            "*HPCOLORLJ",
            "*HPDBCS",
            "*HPPAINT",
            "*IBM2380",
            "*IBM2381",
            "*IBM2390",
            "*IBM2391",
            "*IBM3112",
            "*IBM3116",
            "*IBM3130",
            "*IBM3812",
            "*IBM3816",
            "*IBM3912HP",
            "*IBM3916HP",
            "*IBM39302",
            "*IBM39303",
            "*IBM4019",
            "*IBM4019HP",
            "*IBM4029",
            "*IBM4029HP",
            "*IBM4037",
            "*IBM4039HP",
            "*IBM4070",
            "*IBM4070EP",
            "*IBM4072",
            "*IBM4076",
            "*IBM4212",
            "*IBM4216",
            "*IBM4226",
            "*IBM4230",
            "*IBM4232",
            "*IBM4244ASF",
            "*IBM4244DUAL",
            "*IBM4244MAN",
            "*IBM4247ASF",
            "*IBM4247DUAL",
            "*IBM4247MAN",
            "*IBM4312",
            "*IBM4317",
            "*IBM4320",
            "*IBM4324",
            "*IBM4332",
            "*IBM4770",
            "*IBM5152",
            "*IBM5201",
            "*IBM5202",
            "*IBM5204",
            "*IBM5216",
            "*IBM5575",
            "*IBM6400",
            "*IBM6400EP",
            "*IBM6404",
            "*IBM6404EP",
            "*IBM6408",
            "*IBM6408EP",
            "*IBM6412",
            "*IBM6412EP",
            "*IBM42011",
            "*IBM42012",
            "*IBM42013",
            "*IBM42021",
            "*IBM42022",
            "*IBM42023",
            "*IBM42071",
            "*IBM42072",
            "*IBM42081",
            "*IBM42082",
            "*IBM47121",
            "*IBM47122",
            "*IBM47221",
            "*IBM47222",
            "*IBMPAGES",
            "*IBMPAGES300",
            "*LEX2380",
            "*LEX2381",
            "*LEX2390",
            "*LEX2391",
            "*LEX4227",
            "*LEXOPTRA",
            "*LEXOPTRAC",
            "*LEXOPTRAN",
            "*LEXOPTRASC",
            "*LEXOPTRAT",
            "*LEXOPTRAW",
            "*NECP2",
            "*NECP2200",
            "*NECP2200XE",
            "*NECP5200",
            "*NECP5300",
            "*NECP6200",
            "*NECP6300",
            "*OKI184IBM",
            "*OKI320IBM",
            "*OKI321IBM",
            "*OKI390IBM",
            "*OKI391IBM",
            "*OKI393IBM",
            "*OKI590IBM",
            "*OKI591IBM",
            "*OKI400",
            "*OKI800",
            "*OKI810",
            "*OKI820",
            "*OKI3410",
            "*PAN1123EP",
            "*PAN1124EP",
            "*PAN1180EP",
            "*PAN1191EP",
            "*PAN1624EP",
            "*PAN1654EP",
            "*PAN1695EP",
            "*PAN2123EP",
            "*PAN2124EP",
            "*PAN2180EP",
            "*PAN2626EP",
            "*PAN4410HP",
            "*PAN4420HP",
            "*PAN4430HP",
            "*PAN4450HP",
            "*PAN4451HP",
            "*WSCST",
            "*WSCSTLETTER",
            "*WSCSTCONT132",
            "*XRX4215MRP",
            "*XRX4219MRP",
            "*XRX4220MRP",
            "*XRX4230MRP",
            "*XRX4235",
            "*XRX4700II",
            "*CANLIPS3",
            "*CANLIPS3NPB",
            "*HPIISI",
            "*EPSQ1170",
            "*IBM39301",
            "*LEXOPTRAS",
            "*PAN1124IEP",
            "*PAN1180IEP",
            "*PAN2624EP",
            "*PAN4450IHP",
            "*HP1100",
            "*HPDBCS",
            "*IBM4029",
            "*IBM4308",
            "*IBM4322",
            "*IBM4340",
            "*IBMPAGES300NPB",
            "*IBM4912",
            "*IBMPAGESNPB",
            "*INFOPRINT12",
            "*INFOPRINT20",
            "*INFOPRINT21",
            "*INFOPRINT32",
            "*INFOPRINT40",
            "*INFOPRINT70",
            "*INFOPRINT85",
            "*INFOPRINT105",
            "*INFOPRINT1116",
            "*INFOPRINT1120",
            "*INFOPRINT1125",
            "*INFOPRINT1130",
            "*INFOPRINT1140",
            "*INFOPRINT1145",
            "*INFOPRINT1220C",
            "*INFOPRINT1222",
            "*INFOPRINT1226",
            "*INFOPRINT1228C",
            "*INFOPRINT1312",
            "*INFOPRINT1332",
            "*INFOPRINT1334C",
            "*INFOPRINT1352",
            "*INFOPRINT1354C",
            "*INFOPRINT1357C",
            "*INFOPRINT1372",
            "*INFOPRINT1410",
            "*INFOPRINT1412",
            "*INFOPRINT2000",
            "*INFOPRINT2085",
            "*INFOPRINT2105",
            "*INFOPRINT2705",
            "*INFOPRINT2706",
            "*INFOPRINT2761",
            "*INFOPRINT2775",
            "*INFOPRINT2785",
            "*INFOPRINT2790",
            "*INFOPRINT8C",
            "*LEXMARKC510",
            "*LEXMARKC750",
            "*LEXMARKC752",
            "*LEXMARKC910",
            "*LEXMARKC912",
            "*LEXMARKE322",
            "*LEXMARKE323",
            "*LEXMARKE330",
            "*LEXMARKT420",
            "*LEXMARKT520",
            "*LEXMARKT522",
            "*LEXMARKT620",
            "*LEXMARKT622",
            "*LEXMARKT630",
            "*LEXMARKT632",
            "*LEXMARKT634",
            "*LEXMARKW812",
            "*LEXMARKW820",
            "*LEXMARKX422",
            "*NECPCPR201",
            "*PANASONIC2310",
            "*PANASONIC3010",
            "*PANASONIC3510",
            "*PANASONIC3520",
            "*PANASONIC4510",
            "*PANASONIC4520",
            "*PANASONIC6010",
            "*PANASONIC6020",
            "*RICOH2015",
            "*RICOH2018",
            "*RICOH2022",
            "*RICOH2027",
            "*RICOH2032",
            "*RICOH2035",
            "*RICOH2045",
            "*RICOHAP400",
            "*RICOHAP600N",
            "*RICOHAP3200",
            "*RICOHAP4510",
            "*RICOHCL2000",
            "*RICOHCL3100",
            "*RICOHCL5000",
            "*RICOHCL7000",
            "*RICOHCL7100"
        };

        /// <summary>
        /// Runs once, before the type is first used, so ManufacturerMakeModels only ever sees the
        /// sorted order. Sorting starts at index 1 and covers Length - 1 elements, so index 0 keeps
        /// its place and the rest end up in ordinal order.
        /// </summary>
        static PrinterDefinitions()
        {
            // keep the default entry first, sort the rest
            Array.Sort(ManufacturerTypeModelTable, 1, ManufacturerTypeModelTable.Length - 1, StringComparer.Ordinal);
        }

        #endregion

        /// <summary>
        /// Array.AsReadOnly wraps the array without copying it. Callers see the sorted table but
        /// cannot change it through the wrapper.
        /// </summary>
        public static ReadOnlyCollection<string> ManufacturerMakeModels => Array.AsReadOnly(ManufacturerTypeModelTable);
        
        public IEnumerable<PrinterDefinition> Printers
        {
            // Each enumeration creates new PrinterDefinition objects, in sorted key order. Two
            // passes over the sequence therefore yield distinct instances.
            get { return m_PrinterDefinitions.Select(keyValuePair => new PrinterDefinition(keyValuePair.Key, keyValuePair.Value)); }
        }

        // non-documented list for printer db
        // second field same as manufacturer file
        public PrinterDefinitions(string printerDirectoryPath)
        {
            // Created before either loader runs, because both of them write into this list.
            m_PrinterDefinitions = new SortedList<string, string>();

            // Embedded entries load first. Any key that also appears in a file on disk is then
            // replaced by the file's value.
            LoadEmbeddedResources();
            // A missing Printers subfolder is skipped quietly by LoadPrinterDefinitions, leaving
            // only the embedded entries.
            LoadPrinterDefinitions(Path.Combine(printerDirectoryPath, "Printers"));
        }

        /// <summary>
        /// When bDriver is true, printer is already a driver name. Otherwise it is a printer name
        /// that is turned into a driver name through a WMI query. Every miss returns string.Empty
        /// rather than null.
        /// </summary>
        public string FindPrinterManufacturerTypeAndModel(string printer, bool bDriver)
        {
            string szDriver = null;

            if (bDriver)
            {
                szDriver = printer;
            }
            else
            {
                // Backslashes are doubled before quotes are escaped. Done the other way round, the
                // backslash added in front of each quote would be doubled too. For example, a'b\c
                // becomes a\'b\\c. A null printer becomes empty, and the pattern then reduces to
                // '%'.
                var escapedPrinter = (printer ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
                // The leading % makes LIKE match any printer whose name ends with the given text.
                // When several printers share that suffix, the first row returned is used.
                var searchForPrinterCommand =
                    $"SELECT DriverName from Win32_Printer WHERE Name LIKE '%{escapedPrinter}'";

                var searcher = new ManagementObjectSearcher(searchForPrinterCommand);
                // Only the first matching printer is read. With no match, FirstOrDefault gives
                // null and the null-conditional chain leaves szDriver null.
                var setting = searcher.Get().Cast<ManagementObject>().FirstOrDefault();
                // The query selects a single column, so the first property of the row is
                // DriverName.
                var property = setting?.Properties.Cast<PropertyData>().FirstOrDefault();
                szDriver = (string)property?.Value;
            }

            // Stops when no driver is found. The table is searched by the driver name.
            if (string.IsNullOrEmpty(szDriver))
            {
                return string.Empty;
            }

            // An empty table can match nothing, so the method returns before any lookup.
            if (m_PrinterDefinitions.Count == 0)
            {
                return string.Empty;
            }

            // Tries an exact ordinal match first.
            if (m_PrinterDefinitions.TryGetValue(szDriver, out string typeAndModel))
            {
                return typeAndModel;
            }

            // Otherwise returns the first key, in ordinal order, that begins with the driver name. For
            // example, "HP LaserJet" matches "HP LaserJet 4000" before "HP LaserJet 5000".
            foreach (var keyValuePair in m_PrinterDefinitions)
            {
                // The ordinal comparison is case-sensitive, so a driver name that differs only in
                // letter case finds no prefix match.
                if (keyValuePair.Key.StartsWith(szDriver, StringComparison.Ordinal))
                {
                    return keyValuePair.Value;
                }
            }
            
            // Reached when the driver name is neither a key nor the start of any key.
            return string.Empty;
        }

        private void LoadEmbeddedResources()
        {
            // Selects names that start with the resource prefix and end with ".nlp", both compared
            // ordinally and case-sensitively.
            string[] GetResourcePaths(System.Reflection.Assembly assembly)
            {
                return assembly.GetManifestResourceNames()
                    .Where(resource =>
                        resource.StartsWith("ixrinia.Communications.Resources.Printers", StringComparison.Ordinal) &&
                        resource.EndsWith(".nlp", StringComparison.Ordinal))
                        .ToArray();
            }
            
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            foreach (var resourcePath in GetResourcePaths(assembly))
            {
                // Each resource stream is disposed after reading, even when parsing throws.
                using (var resStream = assembly.GetManifestResourceStream(resourcePath))
                {
                    // A listed resource that yields no stream stops construction with an exception
                    // instead of being skipped.
                    if (resStream == null)
                    {
                        throw new NullReferenceException($"Cannot load resources '{resourcePath}'.");
                    }

                    // StreamReader's default encoding applies here, unlike the ASCII reader used
                    // for files on disk.
                    using (var reader = new StreamReader(resStream))
                    {
                        ReadPrinterDefinition(reader);
                    }
                }
            }
        }

        private void LoadPrinterDefinitions(string printerDirectoryPath)
        {
            if (Directory.Exists(printerDirectoryPath))
            {
                // Only files directly in the folder are read; subfolders are not searched.
                foreach (var printerDefinitionFilePath in Directory.EnumerateFiles(printerDirectoryPath, "*.nlp", SearchOption.TopDirectoryOnly))
                {
                    var fileAttributes = File.GetAttributes(printerDefinitionFilePath);
                    // A file is loaded only when its Archive attribute is set or it reports
                    // Normal, which appears only when no other attribute is set. A file with
                    // neither, for example one carrying only ReadOnly, is skipped.
                    if ((fileAttributes & FileAttributes.Archive) == FileAttributes.Archive ||
                        (fileAttributes & FileAttributes.Normal) == FileAttributes.Normal)
                    {
                        LoadPrinterDefinition(printerDefinitionFilePath);
                    }
                }
            }
        }

        /// <summary>
        /// Opening the file and parsing it are kept apart. Only a failure to open is wrapped in
        /// NewlookRuntimeException, while parse errors propagate unchanged.
        /// </summary>
        private void LoadPrinterDefinition(string printerDefinitionFile)
        {
            StreamReader sr;

            try
            {
                // With ASCII decoding, any byte above 0x7F is read as a replacement '?' character.
                // Such keys then no longer equal the real driver names.
                sr = new StreamReader(printerDefinitionFile, System.Text.Encoding.ASCII);
            }
            catch (Exception ex)
            {
                throw new NewlookRuntimeException("Cannot open batch file.", ex);
            }

            try
            {
                ReadPrinterDefinition(sr);
            }
            finally
            {
                // Disposing in finally closes the file even when ReadPrinterDefinition throws.
                sr.Dispose();
            }
        }

        /// <summary>
        /// Splits each line at its first comma and ignores anything that does not yield a non-empty
        /// key and value. For example, "  Driver X,*HP4" gives key "Driver X" and value "*HP4".
        /// </summary>
        private void ReadPrinterDefinition(TextReader printerDefinitionReader)
        {
            string line = null;
            while ((line = printerDefinitionReader.ReadLine()) != null)
            {
                // Only leading whitespace is removed. Indented comments are still recognised, but
                // trailing spaces stay part of the value.
                line = line.TrimStart();

                // empty line or comment
                if (string.IsNullOrEmpty(line) || line.StartsWith("//", StringComparison.Ordinal))
                {
                    continue;
                }

                // Break into name/value
                int iComma = line.IndexOf(',');
                // A line with no comma has no value and is dropped.
                if (iComma < 0)
                {
                    continue;
                }

                var key = line.Substring(0, iComma);
                // Everything after the first comma is the value, so "A,B,C" gives key "A" and
                // value "B,C".
                var val = line.Substring(iComma + 1);

                if (string.IsNullOrEmpty(key) || (string.IsNullOrEmpty(val)))
                {
                    continue;
                }

                // The indexer replaces any existing entry. Add would throw on a repeated key.
                m_PrinterDefinitions[key] = val;
            }
        }
    }
}
