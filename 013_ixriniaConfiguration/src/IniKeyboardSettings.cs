/*
 * Loads and saves keyboard options and key schemes for an INI file. After Load, the scheme list
 * starts with a scheme named "(From solution)", built from the K1, K2, … keymaps stored in the INI
 * itself, followed by one scheme per .nlk file beside the INI. Save writes the INI's own scheme
 * back into the INI, gives each scheme without a file a unique .nlk name, and writes the other
 * schemes to their files. It then stores the current and last scheme names and deletes queued
 * files. Keymaps are numbered from K1 on save and read up to the first missing number on load.
 */
namespace ixrinia.Configuration
{
    using ixrinia.Utilities;
    using PInvoke;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;

    public class IniKeyboardSettings : KeyboardSettings, IIniKeyboardSettings
    {
        public IniKeyboardSettings(IIniFile iniFile)
        {
            IniFile = iniFile;
            if (!string.IsNullOrWhiteSpace(IniFile.FileName))
                Load();
        }

        public IIniFile IniFile { get; }

        public bool IsReadOnly => IniFile.IsReadOnly;

        // --------------- Load ---------------
        public void Load()
        {
            // The constructor checks only for a blank name; this check also returns early when the
            // file is absent, leaving the keyboard fields as they were.
            if (string.IsNullOrEmpty(IniFile.FileName) || !System.IO.File.Exists(IniFile.FileName))
                return;

            var sbCurrentKeyScheme = new StringBuilder(256);
            var sbLastKeyScheme = new StringBuilder(256);
            ushort keyOptions = (ushort)IniFile.GetInt("Keyboard", "Options", 0);

            IniFile.GetString("Schemes", "KeyScheme", null, sbCurrentKeyScheme);
            IniFile.GetString("Schemes", "LastKeyScheme", null, sbLastKeyScheme);

            m_KeyOptions = keyOptions;
            m_CurrentKeyScheme = sbCurrentKeyScheme.ToString();
            m_LastKeyScheme = sbLastKeyScheme.ToString();

            // The INI's own scheme goes first, ahead of the .nlk schemes; if the stored current
            // name matches no scheme, the current scheme falls back to this one.
            m_KeySchemeFromIniFile = LoadKeySchemeFromIniFile();
            m_KeySchemes.SetCollection(
                new[] { m_KeySchemeFromIniFile }.Concat(
                    LoadKeySchemes(IniFile.Path)));

            // Ensure that the current key scheme is valid
            if (m_KeySchemes.All(x => x.Name != m_CurrentKeyScheme))
                m_CurrentKeyScheme = m_KeySchemeFromIniFile?.Name;
        }

        // ------------------ Save -------------------
        public void Save()
        {
            // A scheme is routed to the INI when its name equals the INI scheme's name; every
            // other scheme goes to its own .nlk file.
            foreach (var keyScheme in KeySchemes)
            {
                if (string.CompareOrdinal(keyScheme.Name, m_KeySchemeFromIniFile.Name) == 0)
                {
                    SaveKeySchemeToIniFile();
                    m_KeySchemeFromIniFile.IsChanged = false;
                }
                else
                {
                    // Check if the scheme file needs one.
                    if (string.IsNullOrEmpty(keyScheme.File))
                    {
                        // KeySchemes is passed so the new name is checked against every other
                        // scheme's file.
                        MakeKeySchemeFileName(IniFile.Path, KeySchemes, keyScheme);
                    }
                    SaveKeyScheme(keyScheme);
                }
            }
            IniFile.PutString("Schemes", "KeyScheme", m_CurrentKeyScheme);
            IniFile.PutString("Schemes", "LastKeyScheme", m_LastKeyScheme);

            // Remove files that were deleted.
            foreach (var file in m_SchemesToDelete)
            {
                // Deletion happens only after all schemes are written, and File.Delete does not
                // throw for a file that no longer exists.
                System.IO.File.Delete(file);
            }
            m_SchemesToDelete.Clear();

            // Options is written here even when no scheme was routed to the INI, so it is always
            // stored.
            IniFile.PutInt("Keyboard", "Options", m_KeyOptions);
        }

        // -------------------- Helpers --------------------
        public KeyScheme LoadKeyScheme(string keySchemeFilename)
        {
            var keyScheme = new KeyScheme { File = keySchemeFilename };
            var sbString = new StringBuilder(256);

            // The Description key becomes the scheme name; a zero return from this read stops the
            // load with ApplicationException.
            if (IniHelper.GetIniString(keyScheme.File, "newlook Key Scheme",
                "Description", "", sbString) == 0)
            {
                throw new ApplicationException("Cannot load 'KeyScheme'");
            }
            keyScheme.Name = sbString.ToString();

            IniHelper.GetIniString(keyScheme.File, "newlook Key Scheme",
                "Version", "3.2", sbString);

            double.TryParse(sbString.ToString(), out var dblValue);

            IniHelper.GetIniString(keyScheme.File, "newlook Key Scheme", "Release", "0", sbString);
            double.TryParse(sbString.ToString(), out dblValue);

            IniHelper.GetIniString(keyScheme.File, "newlook Key Scheme", "FileVersion", "0", sbString);
            double.TryParse(sbString.ToString(), out dblValue);

            IniHelper.GetIniInt(keyScheme.File, "newlook Key Scheme", "CodePage", 1200);

            // Get the keymaps
            int index = 1;
            // Keymaps are read as K1, K2, K3 … until LoadKeyMap returns null; if K1, K2 and K4
            // exist, only two maps load.
            while (true)
            {
                string keyName = $"K{index}";
                var keyMap = KeyMap.LoadKeyMap(keyScheme.File, keyName);
                if (keyMap == null)
                {
                    break;
                }

                keyScheme.AddKeyMap(keyMap);
                ++index;
            }

            // We just loaded it.
            keyScheme.IsChanged = false;
            return keyScheme;
        }

        public void SaveKeyScheme(KeyScheme keyScheme)
        {
            // Each header key must be written successfully, or the save stops with
            // ApplicationException before any keymap is touched.
            if (!IniHelper.PutIniString(keyScheme.File, "newlook Key Scheme", "Description", keyScheme.Name))
            {
                throw new ApplicationException();
            }

            if (!IniHelper.PutIniString(keyScheme.File, "newlook Key Scheme", "Version", "11.1"))
            {
                throw new ApplicationException();
            }

            if (!IniHelper.PutIniString(keyScheme.File, "newlook Key Scheme", "Release", "1"))
            {
                throw new ApplicationException();
            }

            if (!IniHelper.PutIniString(keyScheme.File, "newlook Key Scheme", "FileVersion", "1"))
            {
                throw new ApplicationException();
            }

            if (!IniHelper.PutIniInt(keyScheme.File, "newlook Key Scheme", "CodePage", 1200))
            {
                throw new ApplicationException();
            }

            // Clear out the existing schemes
            IniHelper.PutIniString(keyScheme.File, "Keyboard", null, null);

            // Save all the keymaps
            int index = 1;
            // Maps are renumbered from K1 in KeyMaps order, matching the contiguous numbering the
            // loaders read.
            foreach (var map in keyScheme.KeyMaps)
            {
                KeyMap.SaveKeyMap(keyScheme.File, $"K{index++}", map);
            }

            // Flush
            IniHelper.PutIniString(keyScheme.File, null, null, null);
            keyScheme.IsChanged = false;
        }

        private IEnumerable<KeyScheme> LoadKeySchemes(string strIniPath)
        {
            // Load calls this only after finding the INI file on disk, so the folder exists.
            // GetFiles collects all names up front, while the schemes themselves load lazily as
            // the caller enumerates.
            string[] fileEntries = Directory.GetFiles(strIniPath, "*.nlk");
            foreach (string fileName in fileEntries)
            {
                FileAttributes fileAttributes = System.IO.File.GetAttributes(fileName);
                bool isReadOnly = (fileAttributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly;
                bool isNormal = (fileAttributes & FileAttributes.Normal) == FileAttributes.Normal;
                bool isArchive = (fileAttributes & FileAttributes.Archive) == FileAttributes.Archive;
                // Unlike the display scheme loaders, this also accepts read-only files. Any
                // exception from LoadKeyScheme, such as one for an empty Description, propagates
                // out of the enumeration.
                if (isReadOnly || isNormal || isArchive)
                {
                    KeyScheme scheme = LoadKeyScheme(fileName);

                    yield return scheme;
                }
            }
        }

        private void MakeKeySchemeFileName(string iniFilePath, IReadOnlyList<KeyScheme> keySchemes, KeyScheme keyScheme)
        {
            // Unnamed schemes take the localized untitled label; each forbidden file-name
            // character then becomes '_', so Key:Set gives Key_Set.nlk.
            string fileName = string.IsNullOrEmpty(keyScheme.Name)
                ? StringResource.Load(ixrinia.Resources.Strings.EC_UNTITLED_LABEL)
                : keyScheme.Name;
            string fileExtension;

            // Create default scheme name, based on the scheme name
            const string illegalChars = "\\/:*?\"<>|";
            for (int i = 0; i < illegalChars.Length; i++)
            {
                char ch = illegalChars[i];
                fileName = fileName.Replace(ch, '_');
            }

            fileExtension = ".nlk";

            keyScheme.File = System.IO.Path.Combine(iniFilePath, fileName) + fileExtension;

            // keyScheme.File is advanced through MakeNextFile until it matches no other scheme's
            // file (compared ignoring case) and no file on disk.
            while (true)
            {
                bool alreadyThere = false;
                // Check against the other scheme files in the solution/repository
                foreach (var k in keySchemes)
                {
                    if (!ReferenceEquals(k, keyScheme) &&
                        string.Compare(k.File, keyScheme.File, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        alreadyThere = true;
                        break;
                    }
                }
                // Check against scheme files that exist in the solution/repository too
                if (!alreadyThere)
                    alreadyThere = System.IO.File.Exists(keyScheme.File);

                if (!alreadyThere)
                    break;

                keyScheme.File = IniSettingsHelper.MakeNextFile(keyScheme.File);
            }
        }

        private void SaveKeySchemeToIniFile()
        {
            // Flush out the existing map info in the INI file
            IniFile.PutString("Keyboard", null, null);

            // Save all the keymaps
            int index = 1;
            // The maps are written as K1, K2, … into the INI file itself, through
            // KeyMap.SaveKeyMap with the file name rather than through IniFile.
            foreach (var map in m_KeySchemeFromIniFile.KeyMaps)
            {
                KeyMap.SaveKeyMap(IniFile.FileName, $"K{index++}", map);
            }

            IniFile.PutInt("Keyboard", "Options", m_KeyOptions);
            // This is the same all-null call that SaveKeyScheme ends with, issued after the maps
            // and options are written.
            IniFile.PutString(null, null, null);
        }

        private KeyScheme LoadKeySchemeFromIniFile()
        {
            // Never returns null: if the INI has no K1 key, the scheme simply has no maps. Save
            // routes schemes back to the INI by matching this name.
            var keyScheme = new KeyScheme { File = IniFile.FileName, Name = "(From solution)" };

            // Get the keymaps
            int index = 1;
            while (true)
            {
                string keyName = $"K{index}";
                var scheme = KeyMap.LoadKeyMap(keyScheme.File, keyName);
                if (scheme == null)
                {
                    break;
                }

                keyScheme.AddKeyMap(scheme);
                ++index;
            }

            keyScheme.IsChanged = false;
            return keyScheme;
        }
    }
}
