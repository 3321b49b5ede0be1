using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace ixrinia.Configuration.PInvoke
{
    /// <summary>
    /// Reads and writes .ini files the way the Windows profile functions do: section and key
    /// names ignore case, values are trimmed and lose one pair of enclosing quotes, a missing key
    /// yields the default, a null key removes the whole section and a null value removes the key.
    /// The file is read and rewritten on each call, so other readers always see the saved state.
    /// </summary>
    public static class IniHelper
    {
        private static readonly object s_Lock = new object();

        /// <summary>
        /// Returns the value's length. A missing key gives the default with trailing blanks
        /// removed, and a null default gives an empty string: default "ab  " returns "ab" and 2.
        /// </summary>
        public static int GetIniString(string fileName, string section, string key, string defaultValue, out string returnedString)
        {
            returnedString = GetValue(fileName, section, key) ?? (defaultValue ?? string.Empty).TrimEnd();
            return returnedString.Length;
        }

        public static int GetIniString(string fileName, string section, string key, string defaultValue, StringBuilder returnedString)
        {
            // Replaces the builder's content rather than appending to it.
            int length = GetIniString(fileName, section, key, defaultValue, out string value);
            returnedString.Clear();
            returnedString.Append(value);
            return length;
        }

        /// <summary>
        /// A value that is not a number reads as 0; decimal, signed and 0x hexadecimal values are
        /// read up to the first character that does not belong to the number.
        /// </summary>
        public static int GetIniInt(string fileName, string section, string key, int defaultValue)
        {
            string value = GetValue(fileName, section, key);
            // A key that is present with an empty value also gives the default.
            if (string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }

            // Examples: "12abc" gives 12, "abc" gives 0, "0x1F" gives 31 and "-0x10" gives -16.
            return ParseInt(value);
        }

        public static bool PutIniString(string fileName, string section, string key, string value)
        {
            // A call without a section only flushes; every write below is already on disk.
            if (section == null)
            {
                return true;
            }

            // A missing file name fails; a missing file is created by the write below.
            if (string.IsNullOrEmpty(fileName))
            {
                return false;
            }

            // The lock covers threads of this process. Each call reads, edits and rewrites the
            // whole file inside it.
            lock (s_Lock)
            {
                try
                {
                    var lines = ReadLines(fileName, out Encoding encoding);
                    int start = FindSection(lines, section);

                    // A null key removes the header and every line up to the next header, comments
                    // and blank lines included.
                    if (key == null)
                    {
                        if (start >= 0)
                        {
                            lines.RemoveRange(start, SectionEnd(lines, start) - start);
                        }
                    }
                    else
                    {
                        if (start < 0)
                        {
                            // Deleting from a missing section leaves the file untouched.
                            if (value == null)
                            {
                                return true;
                            }
                            lines.Add("[" + section + "]");
                            start = lines.Count - 1;
                        }

                        int end = SectionEnd(lines, start);
                        int index = FindKey(lines, start, end, key);
                        if (value == null)
                        {
                            if (index >= 0)
                            {
                                lines.RemoveAt(index);
                            }
                        }
                        else if (index >= 0)
                        {
                            // The line is rewritten as key=value, so the old line's spacing and
                            // quotes are lost.
                            lines[index] = key + "=" + value;
                        }
                        else
                        {
                            // New keys go after the last key of the section, before any blank
                            // lines that separate it from the next one.
                            int insertAt = end;
                            // Example: "[s]", "a=1", "", "", "[t]" gives end 4; insertAt steps
                            // back over the two blanks to 2.
                            while (insertAt > start + 1 && lines[insertAt - 1].Trim().Length == 0)
                            {
                                insertAt--;
                            }
                            lines.Insert(insertAt, key + "=" + value);
                        }
                    }

                    File.WriteAllLines(fileName, lines, encoding);
                    return true;
                }
                catch (IOException)
                {
                    return false;
                }
                catch (UnauthorizedAccessException)
                {
                    return false;
                }
            }
        }

        public static bool PutIniInt(string fileName, string section, string key, int value)
        {
            return PutIniString(fileName, section, key, value.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// The key names of a section in file order; empty when the file or section is missing.
        /// </summary>
        public static List<string> GetKeys(string fileName, string section)
        {
            var keys = new List<string>();
            lock (s_Lock)
            {
                if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
                {
                    return keys;
                }

                var lines = ReadLines(fileName, out _);
                int start = FindSection(lines, section);
                if (start < 0)
                {
                    return keys;
                }

                int end = SectionEnd(lines, start);
                // Comment lines and lines without '=' are skipped; duplicate names are all listed.
                for (int i = start + 1; i < end; i++)
                {
                    string name = KeyName(lines[i]);
                    if (name != null)
                    {
                        keys.Add(name);
                    }
                }
            }
            return keys;
        }

        private static string GetValue(string fileName, string section, string key)
        {
            // A null section or key reads as missing, so callers get their default.
            if (string.IsNullOrEmpty(fileName) || section == null || key == null)
            {
                return null;
            }

            lock (s_Lock)
            {
                if (!File.Exists(fileName))
                {
                    return null;
                }

                var lines = ReadLines(fileName, out _);
                int start = FindSection(lines, section);
                if (start < 0)
                {
                    return null;
                }

                int index = FindKey(lines, start, SectionEnd(lines, start), key);
                if (index < 0)
                {
                    return null;
                }

                string line = lines[index];
                // The value is everything after the first '=': "a=b=c" gives "b=c".
                string value = line.Substring(line.IndexOf('=') + 1).Trim();
                // Trimming comes first, then one matching pair of quotes is removed, so spaces
                // inside the quotes survive. Mismatched quotes stay.
                if (value.Length >= 2 && (value[0] == '"' || value[0] == '\'') && value[value.Length - 1] == value[0])
                {
                    value = value.Substring(1, value.Length - 2);
                }
                return value;
            }
        }

        private static List<string> ReadLines(string fileName, out Encoding encoding)
        {
            // Without a byte order mark the file is read, and written back, as UTF-8 without one.
            encoding = new UTF8Encoding(false);
            if (!File.Exists(fileName))
            {
                return new List<string>();
            }

            using (var reader = new StreamReader(fileName, encoding, true))
            {
                var lines = new List<string>();
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    lines.Add(line);
                }
                // The encoding found from a byte order mark is kept for writing the file back.
                encoding = reader.CurrentEncoding;
                return lines;
            }
        }

        private static int FindSection(List<string> lines, string section)
        {
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                // The first matching header wins. The name inside the brackets is trimmed, so "[
                // Main ]" matches "main".
                if (line.StartsWith("[", StringComparison.Ordinal) && line.EndsWith("]", StringComparison.Ordinal) &&
                    string.Compare(line.Substring(1, line.Length - 2).Trim(), section.Trim(), StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Index of the line after the section that starts at the header line start.
        /// </summary>
        private static int SectionEnd(List<string> lines, int start)
        {
            int i = start + 1;
            while (i < lines.Count && !lines[i].TrimStart().StartsWith("[", StringComparison.Ordinal))
            {
                i++;
            }
            return i;
        }

        private static int FindKey(List<string> lines, int start, int end, string key)
        {
            for (int i = start + 1; i < end; i++)
            {
                string name = KeyName(lines[i]);
                // With duplicate keys, the first one is read and written.
                if (name != null && string.Compare(name, key.Trim(), StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return i;
                }
            }
            return -1;
        }

        private static string KeyName(string line)
        {
            string trimmed = line.TrimStart();
            // Lines starting with ';' are comments; other lines need '=' to count as keys.
            if (trimmed.StartsWith(";", StringComparison.Ordinal))
            {
                return null;
            }

            int equals = line.IndexOf('=');
            return equals < 0 ? null : line.Substring(0, equals).Trim();
        }

        private static int ParseInt(string value)
        {
            int index = 0;
            bool negative = false;
            // Only called with a non-empty value; a lone sign reads as 0.
            if (value[index] == '-' || value[index] == '+')
            {
                negative = value[index] == '-';
                index++;
            }

            long result = 0;
            if (index + 1 < value.Length && value[index] == '0' && (value[index + 1] == 'x' || value[index + 1] == 'X'))
            {
                for (index += 2; index < value.Length && Uri.IsHexDigit(value[index]); index++)
                {
                    result = (result << 4) | (uint)Convert.ToInt32(value[index].ToString(), 16);
                    // Only the low 32 bits are kept, so overflow wraps: "0xFFFFFFFF" gives -1 and
                    // "4294967297" gives 1.
                    result &= 0xFFFFFFFFL;
                }
                int hex = unchecked((int)(uint)result);
                return negative ? -hex : hex;
            }

            for (; index < value.Length && value[index] >= '0' && value[index] <= '9'; index++)
            {
                result = result * 10 + (value[index] - '0');
                // Same 32-bit wrap as the hexadecimal loop.
                result &= 0xFFFFFFFFL;
            }
            int number = unchecked((int)(uint)result);
            return negative ? -number : number;
        }
    }
}
