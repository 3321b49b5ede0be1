/*
 * A key/value store like web storage, kept in LocalStorage.ini in a folder under the common
 * application data directory. All of its entries live in one section, SectionName. The constructor
 * creates the folder if it is missing. If any step throws, the error is logged and the store keeps
 * NullIniFile: its writes do nothing and its reads return defaults, so the methods still work but
 * keep nothing. Each method asks the INI file for the section's keys again instead of caching
 * them.
 */
using ixrinia.Utilities;
using ixrinia.Utilities.IO;
using ixrinia.Utilities.Logging;
using ixrinia.Configuration;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ixrinia.SmartFrame
{
    public class LocalStorage
    {
        private const string DefaultSectionName = "Default";

        private IIniFile LocalStorageIniFile { get; }
        private ILogger Logger { get; }

        public string SectionName
        {
            // Assigning null selects the "Default" section, not "LocalStorage".
            get => m_SectionName ?? DefaultSectionName;
            set => m_SectionName = value;
        }
        private string m_SectionName = "LocalStorage";


        private class NullIniFile : IIniFile
        {
            public static NullIniFile Default { get; } = new NullIniFile();

            public string Path { get { return string.Empty; } }

            public bool IsReadOnly { get { return false; } }

            public bool PutString(string section, string key, string value)
            {
                return false;
            }

            public bool PutInt(string section, string key, int value)
            {
                return false;
            }

            public int GetString(string section, string key, string defaultValue, out string returnedString)
            {
                returnedString = defaultValue;
                // The -1 result makes GetValue return an empty string.
                return -1;
            }

            public int GetString(string section, string key, string defaultValue, StringBuilder returnedString)
            {
                returnedString = new StringBuilder(defaultValue);
                return -1;
            }

            public int GetInt(string section, string key, int defaultValue)
            {
                return defaultValue;
            }

            public List<string> GetKeys(string section)
            {
                return new List<string>();
            }
            public string FileName { get; set; } = string.Empty;
        }

        private const string Newlook = "Newlook";

        public LocalStorage(IFileSystem fileStream, ILoggerFactory loggerFactory)
        {

            Logger = loggerFactory.CreateLogger(LogCategory.Runtime);

            // Assigned before the try, so a failure anywhere below still leaves a usable store.
            LocalStorageIniFile = NullIniFile.Default;
            try
            {
                var path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Newlook);

                if (!fileStream.Exists(path))
                {
                    fileStream.CreateDirectory(path);
                }

                var drName = System.IO.Path.Combine(path, @"LocalStorage.ini");

                LocalStorageIniFile = new IniFile {FileName = drName};
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }
        }

        public int GetLength()
        {
            return LocalStorageIniFile.GetKeys(SectionName).Count;
        }

        public string GetKey(int index)
        {
            // An index outside the key list throws ArgumentOutOfRangeException from ElementAt.
            return LocalStorageIniFile.GetKeys(SectionName).ElementAt(index);
        }

        public string GetValue(string key)
        {
            // A result of zero or less, including NullIniFile's -1, gives an empty string.
            if (LocalStorageIniFile.GetString(SectionName, key, "", out string returnedString) > 0)
            {
                return returnedString;
            }

            return string.Empty;
        }

        public void SetItem(string key, string value)
        {
            // A value that starts and ends with a quote gets another pair, e.g. "x" is stored as
            // ""x"". A null value throws here.
            if (value.StartsWith("\"", StringComparison.Ordinal) && value.EndsWith("\"", StringComparison.Ordinal))
            {
                value = "\"" + value + "\"";
            }

            LocalStorageIniFile.PutString(SectionName, key, value);
        }

        public void RemoveItem(string key)
        {
            // Removal writes a null value for the key; what that does to the file depends on the
            // IIniFile implementation.
            LocalStorageIniFile.PutString(SectionName, key, null);
        }

        public void Clear()
        {
            // ToList gives a separate list to walk, so removing keys does not change the list
            // being iterated.
            LocalStorageIniFile.GetKeys(SectionName).ToList().ForEach(RemoveItem);
        }
    }
}
