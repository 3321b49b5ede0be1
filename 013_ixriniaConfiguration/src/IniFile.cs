/*
 * Ties every INI read and write to one file name: each method passes FileName to the matching
 * IniHelper call and returns its result unchanged, while Path and IsReadOnly are derived from
 * FileName on each access.
 */
namespace ixrinia.Configuration
{
    using PInvoke;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    public class IniFile : IIniFile
    {
        public string FileName { get; set; }

        /// <summary>
        /// Recomputed from FileName on every read; for example, C:\cfg\app.ini gives C:\cfg.
        /// </summary>
        public string Path => System.IO.Path.GetDirectoryName(FileName);

        public bool IsReadOnly
        {
            get
            {
                // Any exception, such as FileInfo rejecting a null or malformed FileName, is
                // swallowed, and the file is reported as not read-only.
                try
                {
                    var fi = new FileInfo(FileName);
                    return fi.IsReadOnly;
                }
                catch (Exception) { }
                return false;
            }
        }

        public bool PutString(string section, string key, string value)
        {
            return IniHelper.PutIniString(FileName, section, key, value);
        }

        public bool PutInt(string section, string key, int value)
        {
            return IniHelper.PutIniInt(FileName, section, key, value);
        }

        public int GetString(string section, string key, string defaultValue,
            out string returnedString)
        {
            return IniHelper.GetIniString(FileName, section, key, defaultValue,
                out returnedString);
        }

        public int GetString(string section, string key, string defaultValue,
            StringBuilder returnedString)
        {
            return IniHelper.GetIniString(FileName, section, key, defaultValue, returnedString);
        }

        public int GetInt(string section, string key, int defaultValue)
        {
            return IniHelper.GetIniInt(FileName, section, key, defaultValue);
        }

        public List<string> GetKeys(string section)
        {
            return IniHelper.GetKeys(FileName, section);
        }
    }
}
