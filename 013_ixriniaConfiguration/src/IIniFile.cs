using System.Collections.Generic;
using System.Text;

namespace ixrinia.Configuration
{
    /// <summary>
    /// An .ini file: string and integer values by section and key.
    /// </summary>
    public interface IIniFile
    {
        string FileName { get; set; }

        /// <summary>
        /// The folder that holds the file.
        /// </summary>
        string Path { get; }

        bool IsReadOnly { get; }

        /// <summary>
        /// A null key removes the section and a null value removes the key.
        /// </summary>
        bool PutString(string section, string key, string value);

        bool PutInt(string section, string key, int value);

        /// <summary>
        /// Returns the length of the value read, or of the default when the key is missing.
        /// </summary>
        int GetString(string section, string key, string defaultValue, out string returnedString);

        int GetString(string section, string key, string defaultValue, StringBuilder returnedString);

        int GetInt(string section, string key, int defaultValue);

        List<string> GetKeys(string section);
    }
}
