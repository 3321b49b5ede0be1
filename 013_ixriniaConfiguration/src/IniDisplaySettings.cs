/*
 * Reads and writes the display settings in an INI file: skin, colours, scaling, menu and
 * background images, and the selected scheme names. It also keeps two appearance-scheme lists,
 * built from the *.nlg and *.nlh files in the INI's folder. Load runs InternalLoad first, which
 * also clears the cached default schemes, and then rebuilds each list with the default scheme in
 * front. Save writes the plain settings and then each list. In each list, schemes without a file
 * get a unique name in the INI folder, every scheme is saved, and files queued for deletion are
 * removed.
 */
namespace ixrinia.Configuration
{
    using ixrinia.SmartFrame;
    using ixrinia.Utilities;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;

    public class IniDisplaySettings : DisplaySettings, IIniDisplaySettings
    {
        /// <summary>
        /// Loads at once only when the file has a non-blank name; with a blank name every field
        /// keeps the value inherited from the base class until Load is called.
        /// </summary>
        public IniDisplaySettings(IIniFile iniFile)
        {
            m_IniFile = iniFile;
            if (!string.IsNullOrWhiteSpace(m_IniFile.FileName))
                Load();
        }

        /// <summary>
        /// The search patterns pick scheme files in the INI folder, and the matching extension is
        /// appended when a new scheme file is named.
        /// </summary>
        public const string DisplaySchemeSearchPattern = "*.nlg";
        public const string DisplaySchemeExtension = ".nlg";

        public const string EmulatorSchemeSearchPattern = "*.nlh";
        public const string EmulatorSchemeExtension = ".nlh";

        /// <summary>
        /// Set by the constructor; every INI read and write in this class goes through it by way of
        /// the IniFile property.
        /// </summary>
        public IIniFile m_IniFile = null;

        private IIniFile IniFile
        {
            get
            {
                return m_IniFile;
            }
        }

        public bool IsReadOnly => IniFile.IsReadOnly;


        // --------------------- Graphical Schemes ---------------------
        IEnumerable<GraphicalAppearanceScheme> IIniDisplaySettings.GraphicalAppearanceItems =>
            GraphicalAppearanceItems;

        // --------------------- Emulator Schemes ---------------------
        IEnumerable<EmulatorAppearanceScheme> IIniDisplaySettings.EmulatorAppearanceItems =>
            EmulatorAppearanceItems;

        // A new scheme starts from the built-in default attributes.
        GraphicalAppearanceScheme IIniDisplaySettings.NewGraphicalAppearanceSchemeFromDefaults(string name) => CreateDspScheme(name);

        EmulatorAppearanceScheme IIniDisplaySettings.NewEmulatorAppearanceSchemeFromDefaults(string name) => CreateEmulatorScheme(name);


        // --------------------- Load / Save ------------------
        public void Load()
        {
            // InternalLoad must run first because it nulls both cached default schemes, so the two
            // scheme loads that follow rebuild them from the file just read instead of reusing an
            // older copy.
            InternalLoad();
            LoadGraphicalAppearanceSchemes();
            LoadEmulatorAppearanceSchemes();
            // An empty property name tells listeners that any property may have changed, so bound
            // views refresh every value at once.
            OnPropertyChanged(string.Empty);
        }

        public void Save()
        {
            // Plain settings are written first; each scheme-list save then writes its own selected
            // scheme names to the Schemes section before writing the scheme files.
            InternalSave();
            SaveGraphicalAppearanceSchemes();
            SaveEmulatorAppearanceSchemes();
        }

        public void LoadGraphicalAppearanceSchemes(string path)
        {
            // The default scheme is placed ahead of the file-based schemes, so the list holds at
            // least that one entry even when the folder has no .nlg files or does not exist.
            m_DisplaySchemes.SetCollection(
                LoadDspSchemes(path).Prepend(DefaultGraphicalAppearanceScheme));
        }

        protected virtual void LoadGraphicalAppearanceSchemes()
        {
            // IniFile.Path is the folder holding the INI file, so scheme files are looked up
            // beside it.
            LoadGraphicalAppearanceSchemes(IniFile.Path);
        }

        protected virtual void LoadEmulatorAppearanceSchemes()
        {
            m_EmulatorSchemes.SetCollection(
                LoadScrSchemes(IniFile.Path).Prepend(DefaultEmulatorAppearanceScheme));
        }

        protected virtual void InternalLoad()
        {
            // One buffer is reused for every single-value string read below, and each GetString
            // call fills it again before it is read out.
            StringBuilder value = new StringBuilder(512);

            IniFile.GetString("Display", "Skin", DisplaySettings.Classic, value);
            m_Skin = value.ToString();

            IniFile.GetString("Display", "PrimaryColor", "0x00F39621", value);
            m_MaterialPrimaryColor = new LookColor(value.ToString());

            IniFile.GetString("Display", "SecondaryColor", "0x00FF8A44", value);
            m_MaterialSecondaryColor = new LookColor(value.ToString());


            // ------------------ Display Advanced ------------------

            m_AspectRatio = (ushort)IniFile.GetInt("Display Advanced", "AspectRatio", 0);
            // Any non-zero integer counts as true; when the key is missing, the default of 1 makes
            // it true.
            m_HideDataGridThumb = IniFile.GetInt("Display Advanced",
                "HideDataGridThumb", 1) != 0;

            // ------------------ Scaling ------------------
            m_ScalingType = IniFile.GetEnum("Display Scaling", "Type",
                DisplayScalingType.Stretch);
            // Integers read from the file are cast to ushort, which keeps only the low 16 bits: -1
            // becomes 65535, and 70000 becomes 4464.
            m_ScalingFactor = (ushort)IniFile.GetInt("Display Scaling", "Percentage", 100);

            // switch for client/server side scaling in NL V9
            m_UseV9ServerSideScaling = this.IniFile.GetInt("Display Advanced",
                "UseV9ServerSideScaling", 0) != 0;

            const int MaxLen = 512;

            // ------------------ Menu ------------------

            StringBuilder sbMenuImage = new StringBuilder(MaxLen);
            StringBuilder sbMenuHoverImage = new StringBuilder(MaxLen / 2);
            StringBuilder sbMenuDownImage = new StringBuilder(MaxLen / 2);
            StringBuilder sbMenuDisabledImage = new StringBuilder(MaxLen / 2);

            // The image keys default to an empty string, so a missing key gives an empty path
            // rather than leftover text.
            IniFile.GetString("Menus", "Image", string.Empty, sbMenuImage);
            IniFile.GetString("Menus", "HoverImage", string.Empty, sbMenuHoverImage);
            IniFile.GetString("Menus", "DownImage", string.Empty, sbMenuDownImage);
            IniFile.GetString("Menus", "DisabledImage", string.Empty, sbMenuDisabledImage);

            m_MenuImage = sbMenuImage.ToString();
            m_MenuHoverImage = sbMenuHoverImage.ToString();
            m_MenuDownImage = sbMenuDownImage.ToString();
            m_MenuDisabledImage = sbMenuDisabledImage.ToString();


            // Three keys are read in turn, each falling back to the value found so far, so the
            // last key present wins; Save writes only MaskColor.
            IniFile.GetString("Rules", "TransColor", "0x00C0C0C0", value);
            IniFile.GetString("Menus", "MenuTransColor", value.ToString(), value);
            IniFile.GetString("Menus", "MaskColor", value.ToString(), value);
            m_MenuTrans = new LookColor(value.ToString());

            m_MenuOptions = (ushort)IniFile.GetInt("Menus", "Options", 1);

            // ------------------ Background ------------------

            StringBuilder sbBackgroundImage = new StringBuilder(MaxLen / 2);

            IniFile.GetString("Background", "Image", string.Empty, sbBackgroundImage);

            m_BkgndImage = sbBackgroundImage.ToString();

            // Each missing Background key falls back to the default given here, and InternalSave
            // writes the same keys back one for one.
            m_BkgndAlignment = (ushort)IniFile.GetInt("Background", "Alignment", 4);

            m_BkgndColor = (ushort)IniFile.GetInt("Background", "Color", 0);
            m_BkgndOpacity = (ushort)IniFile.GetInt("Background", "Opacity", 100);
            m_BkgndQuality = (ushort)IniFile.GetInt("Background", "Quality", 0);
            m_BkgndSize = (ushort)IniFile.GetInt("Background", "Size", 1);
            m_BkgndTile = (ushort)IniFile.GetInt("Background", "Tile", 0);

            IniFile.GetString("Background", "MaskColor", "0x00C0C0C0", value);
            m_BkgndTrans = new LookColor(value.ToString());


            m_BkgndOptions = (ushort)IniFile.GetInt("Background", "Options", 1);


            // ------------------ Schemes ------------------

            var sbDspScheme = new StringBuilder(MaxLen / 2);
            var sbMaterialScheme = new StringBuilder(MaxLen / 2);
            var sbLastDspScheme = new StringBuilder(MaxLen / 2);
            var sbScrScheme = new StringBuilder(MaxLen / 2);
            var sbLastScrScheme = new StringBuilder(MaxLen / 2);

            // These names are written back by SaveGraphicalAppearanceSchemes and
            // SaveEmulatorAppearanceSchemes, not by InternalSave.
            IniFile.GetString("Schemes", "DspScheme", null, sbDspScheme);
            IniFile.GetString("Schemes", "LastDspScheme", null, sbLastDspScheme);
            IniFile.GetString("Schemes", "MaterialScheme", null, sbMaterialScheme);
            IniFile.GetString("Schemes", "ScrScheme", null, sbScrScheme);
            IniFile.GetString("Schemes", "LastScrScheme", null, sbLastScrScheme);

            m_ClassicSchemeName = sbDspScheme.ToString();
            m_MaterialSchemeName = sbMaterialScheme.ToString();
            m_LastDspSchemeName = sbLastDspScheme.ToString();
            m_ScrSchemeName = sbScrScheme.ToString();
            m_LastScrSchemeName = sbLastScrScheme.ToString();

            // Clearing the caches makes the next read of either default-scheme property rebuild it
            // from this file; Load relies on this when it prepends the defaults.
            m_IniGraphicalAppearanceScheme = null;
            m_IniEmulatorAppearanceScheme = null;
        }

        protected virtual void InternalSave()
        {
            IniFile.PutString("Display", "Skin", m_Skin);
            IniFile.PutString("Display", "PrimaryColor", m_MaterialPrimaryColor.ToHexString());
            IniFile.PutString("Display", "SecondaryColor", m_MaterialSecondaryColor.ToHexString());

            // ---------- Display Advanced ----------
            IniFile.PutInt("Display Advanced", "AspectRatio", (int)m_AspectRatio);

            // ---------- Display Scaling ----------
            IniFile.PutInt("Display Scaling", "Type", (int)m_ScalingType);
            IniFile.PutInt("Display Scaling", "Percentage", (int)m_ScalingFactor);

            // ------------------ Menus ------------------

            IniFile.PutString("Menus", "Image", DataPathResolver.AbsoluteToRelative(m_MenuImage));
            IniFile.PutString("Menus", "HoverImage", DataPathResolver.AbsoluteToRelative(m_MenuHoverImage));
            IniFile.PutString("Menus", "DownImage", DataPathResolver.AbsoluteToRelative(m_MenuDownImage));
            IniFile.PutString("Menus", "DisabledImage", DataPathResolver.AbsoluteToRelative(m_MenuDisabledImage));

            string menuTransMask = m_MenuTrans.ToHexString();
            IniFile.PutString("Menus", "MaskColor", menuTransMask);

            IniFile.PutInt("Menus", "Options", (int)m_MenuOptions);

            // ------------------ Background ------------------

            IniFile.PutString("Background", "Image", m_BkgndImage);
            IniFile.PutInt("Background", "Alignment", (int)m_BkgndAlignment);
            IniFile.PutInt("Background", "Color", (int)m_BkgndColor);
            IniFile.PutInt("Background", "Opacity", (int)m_BkgndOpacity);
            IniFile.PutInt("Background", "Quality", (int)m_BkgndQuality);
            IniFile.PutInt("Background", "Size", (int)m_BkgndSize);
            IniFile.PutInt("Background", "Tile", (int)m_BkgndTile);

            string bgTransMask = m_BkgndTrans.ToHexString();
            IniFile.PutString("Background", "MaskColor", bgTransMask);

            IniFile.PutInt("Background", "Options", (int)m_BkgndOptions);
        }

        protected virtual void SaveGraphicalAppearanceSchemes()
        {
            // The selected names reach the INI before any scheme file is written, so if saving a
            // scheme file throws, the names are already stored.
            IniFile.PutString("Schemes", "DspScheme", ClassicSchemeName);
            IniFile.PutString("Schemes", "LastDspScheme", LastDspSchemeName);
            IniFile.PutString("Schemes", "MaterialScheme", MaterialSchemeName);

            SaveDspSchemes(IniFile.Path);
        }

        protected virtual void SaveEmulatorAppearanceSchemes()
        {
            IniFile.PutString("Schemes", "ScrScheme", m_ScrSchemeName);
            IniFile.PutString("Schemes", "LastScrScheme", m_LastScrSchemeName);

            SaveEmulatorSchemes(IniFile.Path);
        }

        // --------------- Default schemes --------------
        private GraphicalAppearanceScheme m_IniGraphicalAppearanceScheme = null;
        private EmulatorAppearanceScheme m_IniEmulatorAppearanceScheme = null;

        public override GraphicalAppearanceScheme DefaultGraphicalAppearanceScheme
        {
            get
            {
                // The scheme is built on first access and cached; only InternalLoad clears the
                // cache again.
                if (m_IniGraphicalAppearanceScheme != null)
                    return m_IniGraphicalAppearanceScheme;

                // If the Display Attributes section has keys, the INI carries its own scheme and
                // it is loaded from there. Otherwise the base default is taken and its File is set
                // to the INI file, so SaveDspSchemes sees a file and does not generate a new .nlg
                // name for it.
                if (IniFile.GetKeys("Display Attributes").Count > 0)
                {
                    m_IniGraphicalAppearanceScheme = GraphicalAppearanceScheme.LoadFrom(IniFile);
                }
                else
                {
                    m_IniGraphicalAppearanceScheme = base.DefaultGraphicalAppearanceScheme;
                    m_IniGraphicalAppearanceScheme.File = IniFile.FileName;
                }
                // The name is forced after either branch, replacing any name that was loaded.
                m_IniGraphicalAppearanceScheme.Name = "(From solution)";
                return m_IniGraphicalAppearanceScheme;
            }
        }

        public override EmulatorAppearanceScheme DefaultEmulatorAppearanceScheme
        {
            get
            {
                if (m_IniEmulatorAppearanceScheme != null)
                    return m_IniEmulatorAppearanceScheme;

                // Same rule as the graphical default, keyed on the Screen Attributes section.
                if (IniFile.GetKeys("Screen Attributes").Count > 0)
                {
                    m_IniEmulatorAppearanceScheme = EmulatorAppearanceScheme.LoadFrom(IniFile);
                }
                else
                {
                    m_IniEmulatorAppearanceScheme = base.DefaultEmulatorAppearanceScheme;
                    m_IniEmulatorAppearanceScheme.File = IniFile.FileName;
                }
                m_IniEmulatorAppearanceScheme.Name = "(From solution)";
                return m_IniEmulatorAppearanceScheme;
            }
        }

        // ---------------- Graphical Schemes ---------------
        private static IEnumerable<GraphicalAppearanceScheme> LoadDspSchemes(string iniFilePath)
        {
            // A missing folder yields an empty sequence instead of letting EnumerateFiles throw
            // DirectoryNotFoundException.
            if (!Directory.Exists(iniFilePath))
            {
                yield break;
            }

            // Only the top folder is searched. The iterator is lazy, so the files are read only
            // when the caller enumerates it.
            IEnumerable<string> fileNames = Directory.EnumerateFiles(iniFilePath,
                DisplaySchemeSearchPattern, SearchOption.TopDirectoryOnly);

            foreach (var filename in fileNames)
            {
                FileAttributes attributes = System.IO.File.GetAttributes(filename);
                // A file is taken only if it has the Archive or Normal attribute; for example, a
                // file marked only ReadOnly, without Archive, is skipped.
                if ((attributes & FileAttributes.Archive) == FileAttributes.Archive ||
                    (attributes & FileAttributes.Normal) == FileAttributes.Normal)
                {
                    var scheme = GraphicalAppearanceScheme.LoadFrom(filename);
                    // A file that LoadFrom cannot turn into a scheme is left out, and the rest
                    // still load.
                    if (scheme != null)
                        yield return scheme;
                }
            }
        }

        private void SaveDspSchemes(string iniFilePath)
        {
            // Every scheme in the list is saved, including the default that Load prepended.
            foreach (GraphicalAppearanceScheme scheme in m_DisplaySchemes)
            {
                // A File that is empty or whitespace-only counts as missing and gets a generated
                // unique name.
                if (string.IsNullOrWhiteSpace(scheme.File))
                {
                    GenerateUniqueFileName(iniFilePath, scheme);
                }
                scheme.Save();
            }

            // Deletions run after all saves; an entry whose path is empty or no longer on disk is
            // skipped.
            foreach (GraphicalAppearanceScheme scheme in m_DisplaySchemesToDelete)
            {
                if (!string.IsNullOrEmpty(scheme.File) && System.IO.File.Exists(scheme.File))
                {
                    System.IO.File.Delete(scheme.File);
                }
            }
            // Clearing the queue stops the next Save from trying to delete the same files again.
            m_DisplaySchemesToDelete.Clear();
        }
        public void GenerateUniqueFileName(string iniFilePath, GraphicalAppearanceScheme scheme)
        {
            // An unnamed scheme takes the localized untitled label, which also becomes the base of
            // its file name.
            if (string.IsNullOrEmpty(scheme.Name))
            {
                scheme.Name = StringResource.Load(ixrinia.Resources.Strings.EC_UNTITLED_LABEL);
            }

            // Create default scheme name, based on the scheme description
            const string illegalChars = "\\/:*?\"<>|";

            char[] chars = scheme.Name.ToCharArray();

            // Each forbidden file-name character becomes an underscore; for example, the name
            // A/B:C gives A_B_C.nlg in the INI folder.
            for (int i = 0; i < chars.Length; i++)
            {
                if (illegalChars.IndexOf(chars[i]) >= 0)
                {
                    chars[i] = '_';
                }
            }

            string filename = Path.Combine(iniFilePath,
                new string(chars) + DisplaySchemeExtension);

            // The loop ends only when the candidate matches no other scheme's File (compared
            // ordinally, so case counts) and no file on disk. Otherwise
            // IniSettingsHelper.MakeNextFile supplies the next candidate and both checks repeat.
            while (true)
            {
                // Check against the other scheme files in the solution/repository
                bool alreadyThere = false;
                foreach (GraphicalAppearanceScheme item in m_DisplaySchemes)
                {
                    // The scheme being named is skipped, so its own current File cannot count as a
                    // clash.
                    if (!ReferenceEquals(item, scheme) &&
                        string.CompareOrdinal(item.File, filename) == 0)
                    {
                        alreadyThere = true;
                        break;
                    }
                }
                // Check against scheme files that exist in the solution/repository too
                if (!alreadyThere)
                    alreadyThere = System.IO.File.Exists(filename);

                if (!alreadyThere)
                    break;

                filename = IniSettingsHelper.MakeNextFile(filename);
            }
            // The File is assigned only once a candidate passes, so it stays unchanged until a
            // free name is found.
            scheme.File = filename;
        }

        // ---------------- Emulator Schemes ---------------

        private static IEnumerable<EmulatorAppearanceScheme> LoadScrSchemes(string iniFilePath)
        {
            // Works like LoadDspSchemes but for .nlh files, with the same missing-folder,
            // attribute and null-result rules.
            if (!Directory.Exists(iniFilePath))
            {
                yield break;
            }

            IEnumerable<string> fileNames = Directory.EnumerateFiles(iniFilePath,
                EmulatorSchemeSearchPattern, SearchOption.TopDirectoryOnly);

            foreach (var filename in fileNames)
            {
                FileAttributes attributes = System.IO.File.GetAttributes(filename);
                if ((attributes & FileAttributes.Archive) == FileAttributes.Archive ||
                    (attributes & FileAttributes.Normal) == FileAttributes.Normal)
                {
                    var scheme = EmulatorAppearanceScheme.LoadFrom(filename);
                    if (scheme != null)
                        yield return scheme;
                }
            }
        }
        private void SaveEmulatorSchemes(string iniFilePath)
        {
            // Same order as SaveDspSchemes: name any scheme that lacks a file, save every scheme,
            // then delete the queued files and clear the queue.
            foreach (EmulatorAppearanceScheme scheme in m_EmulatorSchemes)
            {
                if (string.IsNullOrWhiteSpace(scheme.File))
                {
                    GenerateUniqueFileName(iniFilePath, scheme);
                }
                scheme.Save();
            }

            foreach (EmulatorAppearanceScheme scheme in m_EmulatorSchemesToDelete)
            {
                if (!string.IsNullOrEmpty(scheme.File) && System.IO.File.Exists(scheme.File))
                {
                    System.IO.File.Delete(scheme.File);
                }
            }
            m_EmulatorSchemesToDelete.Clear();
        }

        /// <summary>
        /// Same naming rules as the display overload, except that it uses the .nlh extension and
        /// checks for clashes against the emulator scheme list.
        /// </summary>
        public void GenerateUniqueFileName(string iniFilePath, EmulatorAppearanceScheme scheme)
        {
            if (string.IsNullOrEmpty(scheme.Name))
            {
                scheme.Name = StringResource.Load(ixrinia.Resources.Strings.EC_UNTITLED_LABEL);
            }

            // Create default scheme name, based on the scheme description
            const string illegalChars = "\\/:*?\"<>|";

            char[] chars = scheme.Name.ToCharArray();

            for (int i = 0; i < chars.Length; i++)
            {
                if (illegalChars.IndexOf(chars[i]) >= 0)
                {
                    chars[i] = '_';
                }
            }

            string filename = Path.Combine(iniFilePath,
                new string(chars) + EmulatorSchemeExtension);

            while (true)
            {
                // Check against the other scheme files in the solution/repository
                bool alreadyThere = false;
                foreach (EmulatorAppearanceScheme item in m_EmulatorSchemes)
                {
                    if (!ReferenceEquals(item, scheme) &&
                        string.CompareOrdinal(item.File, filename) == 0)
                    {
                        alreadyThere = true;
                        break;
                    }
                }
                // Check against scheme files that exist in the solution/repository too
                if (!alreadyThere)
                    alreadyThere = System.IO.File.Exists(filename);

                if (!alreadyThere)
                    break;

                filename = IniSettingsHelper.MakeNextFile(filename);
            }
            scheme.File = filename;
        }

        // ------------------------ Material ------------------------
        public string DefaultMaterialSchemeFileName =>
            Path.Combine(IniFile.Path, "MaterialLight.nlg");

        public void CreateDefaultMaterialSchemeFile()
        {
            // Copies the embedded MaterialLight.nlg resource byte for byte to
            // DefaultMaterialSchemeFileName. FileMode.Create replaces any file already there, and
            // both streams are disposed even if the copy throws.
            using (Stream resourceStream = EmbeddedResourceHelper.FindResourceStream(
                typeof(DisplaySettings).Assembly, "Resources.MaterialLight.nlg"))
            {
                using (FileStream fileStream = new FileStream(DefaultMaterialSchemeFileName,
                    FileMode.Create, FileAccess.Write))
                {
                    resourceStream.CopyTo(fileStream);
                }
            }
        }
    }
}
