/*
 * Turns a screen and its field mappings into fixed-column DDS source text and posts it, with
 * library and file names, to a host web program. CreateDdsSource writes a DSPSIZ header and a
 * record line, then one line per screen field in row and column order, then hidden lines for
 * leftover mappings. FieldLine, UniqueName, DdsName and Line shape each line, and one shared
 * 'used' set keeps names in the record distinct. GenerateAsync and GetSourceAsync each build a
 * parameter list and hand it to CallAsync, which picks the plain or login program and the
 * credentials and sends a POST.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ixrinia.ApplicationContext;
using ixrinia.Communications;
using ixrinia.OpenAccess;
using ixrinia.Utilities;

namespace ixrinia.IDE
{
    /// <summary>
    /// Generates a display file (DDS) for a screen and has the host build it: the screen's fields
    /// become one record format (constants for protected text, named fields for input fields, the
    /// field mappings' names and hidden fields), and the source is sent to the Open Access web
    /// service, which stores it in SourceLibrary/SourceFile, creates the display file in
    /// ObjectLibrary/ObjectFile and the handler program source in QRPGOASRC, and answers with its
    /// stage results as XML. GetSourceAsync reads a source member back.
    /// </summary>
    public class DdsGenerator
    {
        /// <summary>
        /// Applied as the request helper's Timeout on every call made by CallAsync.
        /// </summary>
        private const int RequestTimeout = 60000;
        /// <summary>
        /// Each service comes as a pair: the plain program is called without credentials, the login
        /// variant whenever CallAsync finds usable credentials.
        /// </summary>
        private const string GenerateProgram = "/OBDERIO/webservices/OAGENDDS.pgm";
        private const string GenerateLoginProgram = "/obderio/webServices/oagenddsWlogin.pgm";
        private const string SourceProgram = "/OBDERIO/webservices/OASRCMBR.pgm";
        private const string SourceLoginProgram = "/obderio/webServices/oasrcmbrWlogin.pgm";

        public DdsGenerator(Screen screen, string name, string sourceLibrary, string sourceFile, string objectLibrary, string objectFile, string recordFormat, string programmingLanguage, IEnumerable<FieldMapping> fieldMappings)
        {
            Screen = screen;
            Name = name;
            SourceLibrary = sourceLibrary;
            SourceFile = sourceFile;
            ObjectLibrary = objectLibrary;
            ObjectFile = objectFile;
            RecordFormat = recordFormat;
            ProgrammingLanguage = programmingLanguage;
            // A null mapping list becomes empty, so CreateDdsSource can loop without checks;
            // ToList takes its own list, so later changes to the caller's sequence do not reach
            // generation.
            FieldMappings = fieldMappings?.ToList() ?? new List<FieldMapping>();
        }

        public Screen Screen { get; }
        public string Name { get; }
        public string SourceLibrary { get; }
        public string SourceFile { get; }
        public string ObjectLibrary { get; }
        public string ObjectFile { get; }
        public string RecordFormat { get; }
        public string ProgrammingLanguage { get; }
        public IList<FieldMapping> FieldMappings { get; }

        /// <summary>
        /// Sends the DDS source to the host to be stored and compiled; returns the host's XML
        /// results.
        /// </summary>
        public async Task<string> GenerateAsync(Connection connection, CancellationToken cancellationToken, ICommonUserConfiguration commonUserConfiguration)
        {
            // ObjectFile is sent both as the object file and as the member name, and Name as the
            // member text; the source is built here, at call time, from the screen as it is now.
            var parameters = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("srclib", SourceLibrary),
                new KeyValuePair<string, string>("srcfile", SourceFile),
                new KeyValuePair<string, string>("objlib", ObjectLibrary),
                new KeyValuePair<string, string>("objfile", ObjectFile),
                new KeyValuePair<string, string>("recfmt", RecordFormat),
                new KeyValuePair<string, string>("language", ProgrammingLanguage),
                new KeyValuePair<string, string>("member", ObjectFile),
                new KeyValuePair<string, string>("text", Name),
                new KeyValuePair<string, string>("source", CreateDdsSource())
            };
            return await CallAsync(connection, GenerateProgram, GenerateLoginProgram, parameters, cancellationToken, commonUserConfiguration).ConfigureAwait(false);
        }

        /// <summary>
        /// The text of a source member.
        /// </summary>
        public async Task<string> GetSourceAsync(Connection connection, string library, string file, string member, CancellationToken cancellationToken, ICommonUserConfiguration commonUserConfiguration)
        {
            var parameters = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("library", library),
                new KeyValuePair<string, string>("file", file),
                new KeyValuePair<string, string>("member", member)
            };
            return await CallAsync(connection, SourceProgram, SourceLoginProgram, parameters, cancellationToken, commonUserConfiguration).ConfigureAwait(false);
        }

        /// <summary>
        /// The DDS source of the record format, in the fixed DDS columns.
        /// </summary>
        public string CreateDdsSource()
        {
            var sb = new StringBuilder();
            int rows = Screen.PsRows;
            int columns = Screen.PsCols;
            // A width over 80 picks *DS4, else *DS3: a 24x80 screen gives DSPSIZ(24 80 *DS3), a
            // 27x132 screen DSPSIZ(27 132 *DS4).
            sb.AppendLine(Line(string.Empty, string.Empty, 0, ' ', 0, ' ', 0, 0, string.Format(CultureInfo.InvariantCulture, "DSPSIZ({0} {1} {2})", rows, columns, columns > 80 ? "*DS4" : "*DS3")));
            // The record format name goes through DdsName only, not UniqueName, so it is not added
            // to used and cannot clash-number a field.
            sb.AppendLine(Line("R", DdsName(RecordFormat), 0, ' ', 0, ' ', 0, 0, string.Empty));

            // used holds every field name written so far, ignoring case; mappedFields finds a
            // mapping by the screen field name in MapTo, and a later mapping with the same MapTo
            // replaces an earlier one.
            var used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var mappedFields = new Dictionary<string, FieldMapping>(StringComparer.OrdinalIgnoreCase);
            foreach (var mapping in FieldMappings.Where(m => !string.IsNullOrEmpty(m.MapTo)))
                mappedFields[mapping.MapTo] = mapping;

            // Fields are written top to bottom, then left to right.
            foreach (var field in Screen.Fields.OrderBy(f => f.HostRow).ThenBy(f => f.HostColumn))
            {
                var hostField = field.HostField;
                if (hostField == null || hostField.Length <= 0)
                    continue;
                int row = field.HostRow + 1;
                int column = field.HostColumn + 1;
                // A protected field mapped by name becomes an output field of its mapping;
                // otherwise its text becomes a constant.
                if (hostField.IsProtected)
                {
                    FieldMapping mapping;
                    if (field.Name != null && mappedFields.TryGetValue(field.Name, out mapping))
                    {
                        sb.AppendLine(FieldLine(mapping, used, 'O', row, column));
                        continue;
                    }
                    string text = (hostField.Text ?? string.Empty).TrimEnd();
                    // Only trailing blanks are cut, so leading blanks stay inside the constant; an
                    // all-blank text writes no line.
                    if (text.Trim().Length == 0)
                        continue;
                    // Embedded quotes are doubled inside the quoted constant, so It's is written
                    // as 'It''s'.
                    sb.AppendLine(Line(string.Empty, string.Empty, 0, ' ', 0, ' ', row, column, "'" + text.Replace("'", "''") + "'"));
                }
                else
                {
                    FieldMapping mapping;
                    if (field.Name != null && mappedFields.TryGetValue(field.Name, out mapping))
                    {
                        sb.AppendLine(FieldLine(mapping, used, 'B', row, column));
                        continue;
                    }
                    string name = UniqueName(string.IsNullOrEmpty(field.Name) ? string.Format(CultureInfo.InvariantCulture, "F{0:00}{1:000}", row, column) : field.Name, used);
                    // Numeric host fields get type Y with zero decimals, others A, and usage B.
                    sb.AppendLine(Line(string.Empty, name, hostField.Length, hostField.IsNumeric ? 'Y' : 'A', 0, 'B', row, column, string.Empty));
                }
            }

            // Mapped fields with no screen field are hidden fields of the record.
            foreach (var mapping in FieldMappings.Where(m => string.IsNullOrEmpty(m.MapTo) || Screen.Fields.All(f => !string.Equals(f.Name, m.MapTo, StringComparison.OrdinalIgnoreCase))))
            {
                // Mappings without MapTo, and those whose MapTo names no screen field (ignoring
                // case), get here; one without FieldName is skipped.
                if (string.IsNullOrEmpty(mapping.FieldName))
                    continue;
                // Hidden lines pass zero row and column, so Line leaves those columns blank.
                sb.AppendLine(FieldLine(mapping, used, 'H', 0, 0));
            }
            return sb.ToString();
        }

        private static string FieldLine(FieldMapping mapping, HashSet<string> used, char usage, int row, int column)
        {
            // The name is FieldName, or MapTo when FieldName is empty, made unique against used.
            string name = UniqueName(string.IsNullOrEmpty(mapping.FieldName) ? mapping.MapTo : mapping.FieldName, used);
            if (usage != 'H')
            {
                if (mapping.Type == FieldMappingType.Input)
                    usage = 'I';
                else if (mapping.Type == FieldMappingType.Output)
                    usage = 'O';
            }
            // The data type is the upper-cased first letter of DataType, or A when empty; length
            // is raised to at least 1, and a DefaultValue becomes DFT('...') with quotes doubled.
            char dataType = string.IsNullOrEmpty(mapping.DataType) ? 'A' : char.ToUpperInvariant(mapping.DataType[0]);
            string keywords = string.IsNullOrEmpty(mapping.DefaultValue) ? string.Empty : "DFT('" + mapping.DefaultValue.Replace("'", "''") + "')";
            return Line(string.Empty, name, Math.Max(1, mapping.Length), dataType, mapping.Decimals, usage, row, column, keywords);
        }

        /// <summary>
        /// One DDS line: A in 6, type in 17, name in 19-28, length 30-34, data type 35, decimals
        /// 36-37, usage 38, line 39-41, position 42-44, keywords from 45.
        /// </summary>
        private static string Line(string type, string name, int length, char dataType, int decimals, char usage, int row, int column, string keywords)
        {
            // Each part is padded or cut to its width so the columns stay aligned; a zero length,
            // row or column leaves its columns blank, and trailing blanks are trimmed so a line
            // without keywords ends at its last filled column.
            var sb = new StringBuilder();
            sb.Append("     A");
            sb.Append(' ', 10);
            sb.Append((type ?? string.Empty).PadRight(1).Substring(0, 1));
            sb.Append(' ');
            sb.Append((name ?? string.Empty).PadRight(10).Substring(0, 10));
            sb.Append(' ');
            sb.Append(length > 0 ? length.ToString(CultureInfo.InvariantCulture).PadLeft(5) : new string(' ', 5));
            sb.Append(dataType);
            // Decimals appear only for Y or S with a length: length 7, type Y, decimals 2 gives '
            // 7Y 2'.
            sb.Append(length > 0 && (dataType == 'Y' || dataType == 'S') ? decimals.ToString(CultureInfo.InvariantCulture).PadLeft(2) : "  ");
            sb.Append(usage);
            sb.Append(row > 0 ? row.ToString(CultureInfo.InvariantCulture).PadLeft(3) : "   ");
            sb.Append(column > 0 ? column.ToString(CultureInfo.InvariantCulture).PadLeft(3) : "   ");
            sb.Append(keywords);
            return sb.ToString().TrimEnd();
        }

        /// <summary>
        /// A DDS name: upper case, at most 10 of A-Z, 0-9, #, @, $ and _, starting with a letter;
        /// a clash gets a number at the end.
        /// </summary>
        private static string UniqueName(string name, HashSet<string> used)
        {
            // A clash appends 1, 2 and so on, cutting the base to fit 10: CUSTOMER becomes
            // CUSTOMER1, a taken CUSTOMERNO becomes CUSTOMERN1, and at 10 it becomes CUSTOMER10.
            string baseName = DdsName(name);
            string unique = baseName;
            for (int i = 1; used.Contains(unique); i++)
            {
                string suffix = i.ToString(CultureInfo.InvariantCulture);
                unique = baseName.Substring(0, Math.Min(baseName.Length, 10 - suffix.Length)) + suffix;
            }
            used.Add(unique);
            return unique;
        }

        private static string DdsName(string name)
        {
            var sb = new StringBuilder();
            // Characters outside A-Z, 0-9, #, @, $ and _ are dropped after upper-casing, so order
            // no. gives ORDERNO.
            foreach (char c in (name ?? string.Empty).ToUpperInvariant())
            {
                if ((c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '#' || c == '@' || c == '$' || c == '_')
                    sb.Append(c);
            }
            // An empty result, or one starting with a digit or _, gets a leading F before the cut
            // to 10: 1st gives F1ST and an empty name gives F.
            if (sb.Length == 0 || !(sb[0] >= 'A' && sb[0] <= 'Z') && sb[0] != '#' && sb[0] != '@' && sb[0] != '$')
                sb.Insert(0, 'F');
            return sb.Length > 10 ? sb.ToString(0, 10) : sb.ToString();
        }

        /// <summary>
        /// Calls an Open Access web service program with the parameters, as HostFileObject does:
        /// the login variant with the connection's credentials, or the common ones when the
        /// connection uses them and they are complete.
        /// </summary>
        private static async Task<string> CallAsync(Connection connection, string program, string loginProgram, List<KeyValuePair<string, string>> parameters, CancellationToken cancellationToken, ICommonUserConfiguration commonUserConfiguration)
        {
            // The two checks cannot both apply: the connection's own pair is used only when common
            // credentials are off, the common sign-on pair only when they are on and both parts
            // are filled; otherwise the plain program runs without credentials.
            NetworkCredential credential = null;
            if (!connection.UseCommonCredentials && !string.IsNullOrEmpty(connection.Username) && !string.IsNullOrEmpty(connection.Password))
            {
                program = loginProgram;
                credential = new NetworkCredential(connection.Username, connection.Password);
            }
            if (connection.UseCommonCredentials && commonUserConfiguration != null &&
                !string.IsNullOrEmpty(commonUserConfiguration.SignonUsername) && !string.IsNullOrEmpty(commonUserConfiguration.SignonPassword))
            {
                program = loginProgram;
                credential = new NetworkCredential(commonUserConfiguration.SignonUsername, commonUserConfiguration.SignonPassword);
            }

            var options = new HttpWebRequestOptions
            {
                Method = "POST",
                Params = parameters.ToArray()
            };
            // The connection builds the URL from the chosen program; the helper is disposed once
            // the call ends, whether it completes, fails or is cancelled.
            using (var requestHelper = new HttpWebRequestHelper(connection.CreateOpenAccessURLFrom(program), options))
            {
                requestHelper.Timeout = RequestTimeout;
                if (credential != null)
                    requestHelper.Credentials = credential;
                return await requestHelper.ExecuteAsync(cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
