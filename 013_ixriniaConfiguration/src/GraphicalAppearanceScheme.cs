using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ixrinia.Configuration.PInvoke;
using ixrinia.Fields.Interfaces;
using ixrinia.Resources;
using ixrinia.Utilities;

namespace ixrinia.Configuration
{
    /// <summary>
    ///     Provides access to displaying schemes.
    ///     A display scheme contains all colors (text- and background) and fonts
    ///     used by the host to display character and graphical elements
    /// </summary>
    public class GraphicalAppearanceScheme : ObservableObject, IReadOnlyList<DisplayAttribute>, IDataValidator
    {
        // The name of the scheme
        private string m_SchemeName;

        // The filename of the display scheme file
        private string m_FileName;

        // The container witch stores the display attributes
        private readonly DisplayAttribute[] m_DisplayAttributes;

        // Has the scheme changed?
        private bool m_SchemeChanged;

        // Contains the default background colors.
        // Will be used to check if the user has changed default background colors
        private readonly List<LookColor> m_DefaultBackgroundColors;

        /// <summary>
        ///     Initializes a new instance of the <see cref="GraphicalAppearanceScheme" /> class.
        /// </summary>
        public GraphicalAppearanceScheme()
        {
            // Create one display attribute per category
            int count = Enum.GetValues(typeof(DisplayCategory)).Length;
            // One slot per DisplayCategory value, so a category cast to int indexes this array
            // directly; the enum values must stay contiguous from zero.
            m_DisplayAttributes = new DisplayAttribute[count];

            for (int i = 0; i < count; i++)
            {
                m_DisplayAttributes[i] = new DisplayAttribute();
            }

            m_DefaultBackgroundColors = new List<LookColor>(count);
            // Defaults are loaded before the background handler is attached, so filling the
            // initial colours does not trigger the propagation in ApplyBackgroundDefault.
            LoadDefaults();

            // Editing a colour of the BACKGROUND category pushes it to every attribute that still
            // shows the old default background at that index.
            this[DisplayCategory.BACKGROUND].BackgroundColors.ColorChanged +=
                (sender, args) => OnDspAttrBackgroundPropertyChanged("HostColor", args.Index);
        }

        /// <summary>
        ///     Fires when validating the name.
        ///     The event args contain the name to check, passing back results to the client is done via
        ///     setting the accepted flag.
        /// </summary>
        public event EventHandler<NameValidationArgs> NameValidation;

        /// <summary>
        ///     Loads the scheme from the specified file.
        /// </summary>
        /// <param name="schemeFileName">The file to load.</param>
        /// <returns>A display scheme or null if failed.</returns>
        public static GraphicalAppearanceScheme LoadFrom(string schemeFileName)
        {
            return LoadFrom(new IniFile { FileName = schemeFileName });
        }

        /// <summary>
        ///     Loads the scheme from the specified file.
        /// </summary>
        /// <param name="schemeIniFile">The file to load.</param>
        /// <returns>A display scheme or null if failed.</returns>
        public static GraphicalAppearanceScheme LoadFrom(IIniFile schemeIniFile)
        {
            // Setting File marks the scheme as changed; the flag is reset to false once loading
            // ends.
            var dspScheme = new GraphicalAppearanceScheme { File = schemeIniFile.FileName };

            // Only *.nlg file extension are Host Local Host Attribute (GraphicalAppearance) files.
            if (schemeIniFile.FileName.EndsWith(".nlg", StringComparison.OrdinalIgnoreCase))
            {
                var buffer = new StringBuilder(256);

                // Load Title
                if (schemeIniFile.GetString("newlook Display Scheme",
                    "Description", string.Empty, buffer) == 0 ||
                    buffer.ToString().Length == 0)
                {
                    // A .nlg file without a non-empty Description is rejected, so callers must
                    // handle a null result.
                    return null;
                }

                dspScheme.Name = buffer.ToString();

                // Load the version of the scheme file
                schemeIniFile.GetString("newlook Display Scheme",
                    "Version", "3.2", buffer);
                // The version values are parsed and then dropped, so no loading step depends on
                // them.
                double.TryParse(buffer.ToString(), out _);
                schemeIniFile.GetString("newlook Display Scheme",
                    "Release", "0", buffer);
                double.TryParse(buffer.ToString(), out _);
                schemeIniFile.GetString("newlook Display Scheme",
                    "FileVersion", "0", buffer);
                double.TryParse(buffer.ToString(), out _);
            }

            // Load all display attributes
            foreach (DisplayCategory dspCategory in Enum.GetValues(typeof(DisplayCategory)))
            {
                DisplayAttribute originalAttribute = dspScheme[dspCategory];
                // Attributes missing from the file return null and keep the defaults set by the
                // constructor.
                DisplayAttribute loadedAttribute = DisplayAttribute.LoadFrom(schemeIniFile,
                    "Display Attributes", originalAttribute.Name);

                if (loadedAttribute != null)
                {
                    // The name and flags always come from the built-in category, never from the
                    // file, so a file cannot rename a category or change its flags.
                    loadedAttribute.Name = originalAttribute.Name;
                    loadedAttribute.Flags = originalAttribute.Flags;

                    // copy loaded to original
                    originalAttribute.Copy(loadedAttribute, false);
                }
            }

            // The Name and File setters have set Changed along the way; a freshly loaded scheme
            // must count as unchanged.
            dspScheme.Changed = false;

            return dspScheme;
        }

        /// <summary>
        ///     Loads all default attributes
        /// </summary>
        public void LoadDefaults()
        {
            foreach (DisplayCategory dspCategory in Enum.GetValues(typeof(DisplayCategory)))
            {
                // Get display attribute at index
                DisplayAttribute originalDspAttr = m_DisplayAttributes[(int)dspCategory];

                // Load default
                DisplayAttribute defaultDspAttr = GetDefaultAttribute(dspCategory);
                // Copy is called with false here, while LoadDefault calls it with true.
                originalDspAttr.Copy(defaultDspAttr, false);

                // Now get the font
                if (originalDspAttr.HasLinkedFont)
                {
                    // The linked font points at the live attribute in this scheme, not at a
                    // default copy, so font edits on the linked category show through.
                    originalDspAttr.LinkedFontAttribute = m_DisplayAttributes[originalDspAttr.Link];
                }

                // Check if this is the background category
                if (dspCategory == DisplayCategory.BACKGROUND)
                {
                    // Save current background host colors as default for false selected
                    m_DefaultBackgroundColors.Clear();
                    // This snapshot is the reference ApplyBackgroundDefault compares against to
                    // decide which colours the user has not overridden.
                    foreach (LookColor bgColor in originalDspAttr.BackgroundColors)
                    {
                        m_DefaultBackgroundColors.Add(bgColor);
                    }
                }
            }
        }

        /// <summary>
        ///     Loads for one specific display attribute the default values.
        /// </summary>
        /// <param name="displayAttribute">The display attribute.</param>
        public void ApplyDefaults(DisplayAttribute displayAttribute)
        {
            // Get index
            int dspCategoryIndex = StringToCategoryIndex(displayAttribute.Name);
            // Names that match no category are ignored without error.
            if (dspCategoryIndex < 0)
            {
                return;
            }

            // Load default
            LoadDefault((DisplayCategory)dspCategoryIndex);

            // Check if this is the background category
            if (dspCategoryIndex == (int)DisplayCategory.BACKGROUND)
            {
                ApplyBackgroundDefaults();
            }
        }

        /// <summary>
        ///     Copies the display attributes of the passed scheme.
        /// </summary>
        /// <param name="scheme">Scheme to copy.</param>
        public void Copy(GraphicalAppearanceScheme scheme)
        {
            foreach (DisplayCategory dspCategory in Enum.GetValues(typeof(DisplayCategory)))
            {
                DisplayAttribute dstDspAttr = this[dspCategory];
                DisplayAttribute defaultDspAttr = GetDefaultAttribute(dspCategory);
                DisplayAttribute srcDspAttr = scheme[dspCategory];

                // Copy default settings
                dstDspAttr.Copy(srcDspAttr, false);
                // Name, link and flags always come from the built-in defaults, so copying a scheme
                // cannot change category identity or font links.
                dstDspAttr.Name = defaultDspAttr.Name;
                dstDspAttr.Link = defaultDspAttr.Link;
                dstDspAttr.Flags = defaultDspAttr.Flags;
                if (dstDspAttr.HasLinkedFont)
                {
                    // The link is re-pointed at this scheme's own attribute; otherwise it would
                    // still refer into the source scheme.
                    dstDspAttr.LinkedFontAttribute = m_DisplayAttributes[dstDspAttr.Link];
                }
            }
        }

        /// <summary>
        ///     Gets a default display attribute.
        /// </summary>
        /// <param name="categoryIndex">Index of the category.</param>
        /// <returns>
        ///     The default display attribute; <b>null</b> if categoryIndex is out bounds.
        /// </returns>
        public static DisplayAttribute GetDefaultAttribute(int categoryIndex)
        {
            int categoryCount = Enum.GetValues(typeof(DisplayCategory)).Length;
            // Out-of-range indexes return null instead of throwing, unlike the DisplayCategory
            // overload, which indexes the defaults table directly.
            if (categoryIndex < 0 || categoryIndex >= categoryCount)
            {
                return null;
            }

            return GetDefaultAttribute((DisplayCategory)categoryIndex);
        }

        /// <summary>
        ///     Gets a default display attribute for the specified category
        /// </summary>
        /// <param name="category">Scheme category</param>
        /// <returns>Default attriubte</returns>
        public static DisplayAttribute GetDefaultAttribute(DisplayCategory category)
        {
            var dspAttr = new DisplayAttribute();

            DSPDEFAULT dspDef = DspAttr256.Defaults[(int)category];

            // Set display attribute
            dspAttr.Name = dspDef.Name;
            dspAttr.Font = dspDef.Font;
            dspAttr.Flags = dspDef.wFlags;
            // Entries 0 to 7 of dwIndex are background colours and entries 8 to 15 are foreground
            // colours.
            dspAttr.Link = (int)DspAttr256.Defaults[(int)category].iLink;

            // Set background host colors
            for (int i = 0; i < 8; i++)
            {
                dspAttr.BackgroundColors[i] = LookColor.FromCOLORREF(DspAttr256.Defaults[(int)category].dwIndex[i]);
            }

            // Set foreground host colors
            for (int i = 8; i < 16; i++)
            {
                dspAttr.ForegroundColors[i - 8] = LookColor.FromCOLORREF(dspDef.dwIndex[i]);
            }

            // Now get the font
            if (dspAttr.HasLinkedFont)
            {
                // The linked font is resolved recursively from the defaults table, so that table
                // must not contain circular links.
                dspAttr.LinkedFontAttribute = GetDefaultAttribute(dspAttr.Link);
            }

            return dspAttr;
        }

        /// <summary>
        ///     Loads a single display attribute from the specified Inifile.
        /// </summary>
        /// <param name="iniFileName">Filename of the Inifile.</param>
        /// <param name="nOnlyLoadThisCategory">Index of the category to load.</param>
        public void Load(string iniFileName, int nOnlyLoadThisCategory)
        {
            // The index is not checked, so an out-of-range value throws from the array.
            DisplayAttribute dspAttr = this[nOnlyLoadThisCategory];

            DisplayAttribute loadedAttribute = DisplayAttribute.LoadFrom(iniFileName,
                "Display Attributes", dspAttr.Name);

            if (loadedAttribute != null)
            {
                loadedAttribute.Name = dspAttr.Name;
                loadedAttribute.Flags = dspAttr.Flags;
                dspAttr.Copy(loadedAttribute, false);
            }
        }

        /// <summary>
        ///     Saves this instance.
        /// </summary>
        public void Save()
        {
            // Saving is skipped only when nothing changed and the file already exists, so a scheme
            // whose file is gone is written again.
            if (!Changed && System.IO.File.Exists(File))
            {
                return;
            }

            // Only *.nlg file extensions are Host Host Attribute (GraphicalAppearance) files.
            if (File.EndsWith(".nlg", StringComparison.OrdinalIgnoreCase))
            {
                // Save header
                if (!IniHelper.PutIniString(File, "newlook Display Scheme",
                    "Description", Name))
                {
                    // Each header write stops the save on failure, leaving Changed true so a later
                    // Save tries again.
                    return;
                }

                // Save Version & Release & FileVersion
                if (!IniHelper.PutIniString(File, "newlook Display Scheme",
                    "Version",
                    "11.1"))
                {
                    return;
                }

                if (!IniHelper.PutIniString(File, "newlook Display Scheme",
                    "Release",
                    "1"))
                {
                    return;
                }

                if (!IniHelper.PutIniString(File, "newlook Display Scheme",
                    "FileVersion",
                    "1"))
                {
                    return;
                }

                // Save Codepage
                if (!IniHelper.PutIniInt(File, "newlook Display Scheme",
                    "CodePage", 1200))
                {
                    return;
                }
            }

            // Clear
            IniHelper.PutIniString(File, "Display Attributes", null, null);

            foreach (DisplayCategory category in Enum.GetValues(typeof(DisplayCategory)))
            {
                DisplayAttribute defaultAttribute = GetDefaultAttribute(category);
                DisplayAttribute currentAttribute = m_DisplayAttributes[(int)category];

                // Only attributes that differ from the built-in defaults are written, keeping the
                // file small; missing entries load back as defaults.
                if (!defaultAttribute.Compare(currentAttribute))
                {
                    if (!IniHelper.PutIniString(File, "Display Attributes",
                        currentAttribute.Name, currentAttribute.ToFormattedString()))
                    {
                        return;
                    }
                }
            }

            // Flush
            IniHelper.PutIniString(File, null, null, null);

            Changed = false;
        }

        /// <summary>
        ///     Loads default attributes
        /// </summary>
        /// <param name="category">The attribute to restore</param>
        public void LoadDefault(DisplayCategory category)
        {
            DisplayAttribute defaultAttribute = GetDefaultAttribute(category);
            this[category].Copy(defaultAttribute, true);
            // An attribute was just reset, so the scheme counts as changed.
            Changed = true;
        }

        /// <summary>
        ///     Gets the foreground color of the specified category with color index of the attributes field (PS_COLOR(dwAttrs))
        /// </summary>
        /// <param name="category">Category</param>
        /// <param name="dwAttrs">Attribute bits formatted as specified in <see cref="GlobalAttribFlags" /></param>
        /// <returns></returns>
        public LookColor ForegroundColor(DisplayCategory category, uint dwAttrs)
        {
            ushort nIndex = HostHelper.PS_COLOR(dwAttrs);
            // Bit 0x02000000 marks reversed video: the foreground then uses index 0 and the
            // attribute's colour index moves to the background.
            if ((dwAttrs & 0x02000000u) == 0x02000000u)
            {
                nIndex = 0;
            }

            return this[category].ForegroundColors[nIndex];
        }

        /// <summary>
        ///     Gets the background color of the specified category with color index of the attributes field (PS_COLOR(dwAttrs))
        /// </summary>
        /// <param name="category">Category</param>
        /// <param name="dwAttrs">Attribute bits formatted as specified in <see cref="GlobalAttribFlags" /></param>
        /// <returns></returns>
        public LookColor BackgroundColor(DisplayCategory category, uint dwAttrs)
        {
            // Without the reverse bit the background is always index 0.
            ushort nIndex = 0;
            ushort nBgnIndex = HostHelper.PS_COLOR(dwAttrs);

            // if reversed, the attribute's color index is used as background
            if ((dwAttrs & 0x02000000u) == 0x02000000u)
            {
                nIndex = nBgnIndex;
            }

            return this[category].BackgroundColors[nIndex];
        }

        /// <summary>
        ///     Gets the enumerator to iterate over all display attributes.
        /// </summary>
        /// <returns>Display attribute enumerator</returns>
        public IEnumerator<DisplayAttribute> GetEnumerator()
        {
            return m_DisplayAttributes.Cast<DisplayAttribute>().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        ///     Gets the count.
        /// </summary>
        /// <value>The count.</value>
        public int Count
        {
            get { return m_DisplayAttributes.Length; }
        }

        /// <summary>
        ///     Gets the <see cref="DisplayAttribute" /> with the specified category.
        /// </summary>
        /// <value>The <see cref="DisplayAttribute" />.</value>
        public DisplayAttribute this[DisplayCategory category]
        {
            get { return this[(int)category]; }
        }

        /// <summary>
        ///     Gets the <see cref="DisplayAttribute" /> with the specified index into the display attribute array.
        /// </summary>
        /// <value>The <see cref="DisplayAttribute" />.</value>
        public DisplayAttribute this[int index]
        {
            get { return m_DisplayAttributes[index]; }
        }

        /// <summary>
        ///     Gets the <see cref="DisplayAttribute" /> with the specified name.
        /// </summary>
        /// <value>The <see cref="DisplayAttribute" />.</value>
        public DisplayAttribute this[string name]
        {
            get
            {
                for (int i = 0; i < StringResource.DisplayAttributeStrings.Count; i++)
                {
                    // Lookup uses the resource name list, which must be in category order; an
                    // unknown name throws ArgumentException.
                    if (string.CompareOrdinal(name, StringResource.DisplayAttributeStrings[i]) == 0)
                    {
                        return this[i];
                    }
                }

                throw new ArgumentException(@"Invalid argument """ + name + @""".");
            }
        }

        /// <summary>
        ///     Returns the name
        /// </summary>
        /// <returns>
        ///     A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        ///     Converts a string to an index in <see cref="m_DisplayAttributes" />
        /// </summary>
        /// <param name="schemeName">Name of the scheme.</param>
        /// <returns><b>-1</b> if failed; otherwise the index into <see cref="m_DisplayAttributes" />.</returns>
        public int StringToCategoryIndex(string schemeName)
        {
            for (int i = 0; i < m_DisplayAttributes.Length; i++)
            {
                DisplayAttribute dspAttr = m_DisplayAttributes[i];
                if (string.CompareOrdinal(dspAttr.Name, schemeName) == 0)
                {
                    return i;
                }
            }

            return -1;
        }

        // Copies the background color array of background display attribute
        // As default background for false selected temporarily.
        // This will not change the default value, and affects colors already
        // defined only
        /// <summary>
        ///     Applies the background defaults.
        /// </summary>
        public virtual void ApplyBackgroundDefaults()
        {
            // Eight background colour slots, matching the eight background entries in the defaults
            // table.
            for (int i = 0; i < 8; i++)
            {
                ApplyBackgroundDefault(i);
            }
        }

        #region IDataValidator implementation

        /// <summary>
        ///     Gets the validation errors of this instance.
        /// </summary>
        /// <returns>The errors keyed by property name.</returns>
        public virtual IDictionary<string, string> Errors
        {
            get
            {
                var errors = new Dictionary<string, string>();

                // Names that are null or only whitespace are rejected before uniqueness is
                // checked.
                if (string.IsNullOrEmpty(Name?.Trim()))
                {
                    errors.Add(nameof(Name), "Name is mandatory.\n");
                }
                else
                {
                    // ensure unique name
                    var args = new NameValidationArgs(Name);
                    // Uniqueness is decided by subscribers setting Accepted; the result depends on
                    // the Accepted default in NameValidationArgs when no handler is attached.
                    NameValidation?.Invoke(this, args);

                    if (!args.Accepted)
                    {
                        errors.Add(nameof(Name), "Name is already in use.\n");
                    }
                }

                return errors;
            }
        }

        public virtual bool Validate()
        {
            IDictionary<string, string> errors = Errors;
            ValidationOccurred?.Invoke(this, new ValidationArgs(errors));

            // Validation raises ValidationOccurred every time, even when there are no errors.
            return errors == null || errors.Count == 0;
        }

        /// <summary>
        /// Occurs when after validation has finished. 
        /// Client can decide whether to accept or cancel close.
        /// </summary>
        public virtual event EventHandler<ValidationArgs> ValidationOccurred;

        #endregion IDataValidator implementation

        #region Properties

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name
        {
            get { return m_SchemeName; }
            set
            {
                if (m_SchemeName != value)
                {
                    m_SchemeName = value;
                    Changed = true;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        /// <summary>
        /// Gets or sets the file name of the scheme
        /// </summary>
        public string File
        {
            get { return m_FileName; }
            set
            {
                if (m_FileName != value)
                {
                    m_FileName = value;
                    Changed = true;
                    OnPropertyChanged(nameof(File));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the scheme has changed
        /// </summary>
        public bool Changed
        {
            get { return m_SchemeChanged; }
            set
            {
                if (value != Changed)
                {
                    m_SchemeChanged = value;
                    OnPropertyChanged(nameof(Changed));
                }
            }
        }

        #endregion Properties

        #region Private Methods

        private void OnDspAttrBackgroundPropertyChanged(string propName, int index)
        {
            if (!string.IsNullOrEmpty(propName) && propName != "HostColor")
            {
                return;
            }

            ApplyBackgroundDefault(index);
        }

        // Copies the background of index position. The default color at position
        // index will not be changed only defined colors
        private void ApplyBackgroundDefault(int index)
        {
            DisplayAttribute backgroundDspAttr = this[DisplayCategory.BACKGROUND];
            foreach (DisplayAttribute dspAttr in this)
            {
                // Only attributes using the default background whose colour still equals the old
                // default are updated, so colours the user changed stay as they are.
                if (dspAttr.DefaultBackground && dspAttr.BackgroundColors[index].Equals(m_DefaultBackgroundColors[index]))
                {
                    dspAttr.BackgroundColors[index] = backgroundDspAttr.BackgroundColors[index];
                }
            }

            // The snapshot moves to the new value, so the next edit compares against the colour
            // now in use.
            m_DefaultBackgroundColors[index] = backgroundDspAttr.BackgroundColors[index];
        }

        #endregion Private Methods
    }
}
