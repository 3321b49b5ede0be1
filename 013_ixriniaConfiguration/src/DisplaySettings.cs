/*
 * Holds the display settings: background picture and menu image options, the skin and its Material
 * colors, aspect-ratio and scaling choices, and two lists of appearance schemes, graphical and
 * emulator. Several options are bit fields in ushort fields that bool properties read and set bit
 * by bit, and most setters raise property-change notifications. Schemes enter the lists through
 * the Create methods and leave through the Delete methods, which set aside removed schemes that
 * have a File. Collection-change handlers attach a name-validation handler to each added scheme,
 * and that handler rejects a name another scheme already has, ignoring case. The current schemes
 * are looked up by name, and the lookup falls back to a "(From solution)" default scheme.
 */
namespace ixrinia.Configuration
{
    using ixrinia.Fields;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Collections.ObjectModel;
    using System.Linq;

    using ixrinia.Utilities;

    public class DisplaySettings : ObservableObject, IDisplaySettings, INotifyPropertyChanged
    {
        protected string m_BkgndImage;
        protected ushort m_BkgndAlignment;// PictureAlignment.W_MIDDLE | PictureAlignment.H_LEFT
        protected ushort m_BkgndColor;//PictureColor.STRETCH_COLOR
        protected ushort m_BkgndOpacity;//100
        protected ushort m_BkgndQuality;// PictureQuality.FAST | PictureQuality.INTERPOLATE | PictureQuality.SMOOTH,
        protected ushort m_BkgndSize;//PictureSize.VERTICAL
        protected ushort m_BkgndTile;//PictureTile.NONE
        protected LookColor m_BkgndTrans;//LookColor.CL_SILVER
        protected ushort m_BkgndOptions;// PICTURE_TRANSPARENT
        protected string m_MenuImage;
        protected string m_MenuHoverImage;
        protected string m_MenuDownImage;
        protected string m_MenuDisabledImage;
        protected LookColor m_MenuTrans;
        protected ushort m_MenuOptions;// MENU_TRANSPARENT
        public const string Classic = "Classic";
        public const string Material = "Material";
        protected string m_Skin;
        protected LookColor m_MaterialPrimaryColor;
        protected LookColor m_MaterialSecondaryColor;
        protected ushort m_AspectRatio;//VPF_24x80_MODE (0x0001) | VPF_27x132_MODE (0x0002) // none
        protected DisplayScalingType m_ScalingType;
        protected uint m_ScalingFactor;
        protected bool m_UseV9ServerSideScaling;
        protected bool m_HideDataGridThumb = false;
        protected string m_ClassicSchemeName;
        protected string m_MaterialSchemeName;
        protected string m_LastDspSchemeName;
        protected string m_ScrSchemeName;
        protected string m_LastScrSchemeName;
        /// <summary>
        /// Backing list for GraphicalAppearanceItems; only CreateDspScheme adds to it and
        /// DeleteDspScheme removes from it in this class.
        /// </summary>
        protected readonly ObservableRangedCollection<GraphicalAppearanceScheme> m_DisplaySchemes = new ObservableRangedCollection<GraphicalAppearanceScheme>();
        /// <summary>
        /// Receives the schemes that DeleteDspScheme removes when their File is non-empty, so they
        /// are still reachable after leaving the main list.
        /// </summary>
        protected readonly List<GraphicalAppearanceScheme> m_DisplaySchemesToDelete = new List<GraphicalAppearanceScheme>();
        /// <summary>
        /// Created lazily by the first read of GraphicalAppearanceItems and reused afterwards; the
        /// wrapper shows later changes to m_DisplaySchemes.
        /// </summary>
        protected ReadOnlyObservableCollection<GraphicalAppearanceScheme> m_ReadOnlyDisplaySchemes;
        protected readonly ObservableRangedCollection<EmulatorAppearanceScheme> m_EmulatorSchemes = new ObservableRangedCollection<EmulatorAppearanceScheme>();
        /// <summary>
        /// Receives the schemes that DeleteEmulatorScheme removes when their File is non-empty.
        /// </summary>
        protected readonly List<EmulatorAppearanceScheme> m_EmulatorSchemesToDelete = new List<EmulatorAppearanceScheme>();
        protected ReadOnlyObservableCollection<EmulatorAppearanceScheme> m_ReadOnlyEmulatorSchemes;

        /// <summary>
        /// Sets the defaults (Classic skin, stretch scaling at 100 percent, mask color on for the
        /// background and the menu, no aspect-ratio bits) and hooks both scheme lists before
        /// anything is added.
        /// </summary>
        public DisplaySettings()
        {
            m_Skin = Classic;
            m_MaterialPrimaryColor = new LookColor(33, 150, 243);
            m_MaterialSecondaryColor = new LookColor(68, 138, 255);
            m_AspectRatio = 0;
            m_ScalingType = DisplayScalingType.Stretch;
            m_ScalingFactor = 100u;
            m_UseV9ServerSideScaling = false;

            m_BkgndImage = string.Empty;
            m_BkgndAlignment = 4;  // PictureAlignment.W_MIDDLE | PictureAlignment.H_LEFT
            m_BkgndColor = 0;     // PictureColor.STRETCH_COLOR
            m_BkgndOpacity = 100;   // 100
            m_BkgndQuality = 0;    // PictureQuality.FAST | PictureQuality.INTERPOLATE | PictureQuality.SMOOTH,
            m_BkgndSize = 1;    // PictureSize.VERTICAL
            m_BkgndTile = 0;       // PictureTile.NONE
            m_BkgndTrans = new LookColor(192, 192, 192);    //LookColor.CL_SILVER
            m_BkgndOptions = 1; // PICTURE_TRANSPARENT

            m_MenuImage = string.Empty;
            m_MenuHoverImage = string.Empty;
            m_MenuDownImage = string.Empty;
            m_MenuDisabledImage = string.Empty;
            m_MenuTrans = new LookColor(192, 192, 192);
            m_MenuOptions = 1; // MENU_TRANSPARENT

            m_LastDspSchemeName = string.Empty;
            m_ClassicSchemeName = string.Empty;
            m_MaterialSchemeName = string.Empty;
            m_ScrSchemeName = string.Empty;
            m_LastScrSchemeName = string.Empty;

            // Must come before any Add, so every scheme that enters either list gets its
            // NameValidation handler.
            m_DisplaySchemes.CollectionChanged += OnGraphicalAppearanceSchemesChanged;
            m_EmulatorSchemes.CollectionChanged += OnEmulatorAppearanceSchemesChanged;

            // The default schemes are never added to the lists, so the duplicate-name check does
            // not see "(From solution)", and the Current*Scheme properties return them only as a
            // fallback.
            DefaultGraphicalAppearanceScheme = new GraphicalAppearanceScheme { Name = "(From solution)" };
            DefaultEmulatorAppearanceScheme = new EmulatorAppearanceScheme { Name = "(From solution)" };
        }
        public override string ToString()
        {
            return "Display";
        }
        #region GraphicalAppearanceScheme
        public virtual GraphicalAppearanceScheme DefaultGraphicalAppearanceScheme { get; }
        /// <summary>
        /// Matches CurrentDspSchemeName ignoring case, so the name "blue" finds a scheme named
        /// "Blue". With no match, including an empty name and no scheme of that name, the default
        /// scheme is returned, so the result is never null.
        /// </summary>
        public virtual GraphicalAppearanceScheme CurrentDisplayScheme => GraphicalAppearanceItems.FirstOrDefault(scheme => string.Compare(scheme.Name, CurrentDspSchemeName, StringComparison.OrdinalIgnoreCase) == 0) ?? DefaultGraphicalAppearanceScheme;
        #endregion GraphicalAppearanceScheme

        #region EmulatorAppearanceScheme
        public virtual EmulatorAppearanceScheme DefaultEmulatorAppearanceScheme { get; }
        /// <summary>
        /// Works the same way but matches against CurrentScrSchemeName, which does not depend on
        /// Skin.
        /// </summary>
        public virtual EmulatorAppearanceScheme CurrentEmulatorScheme => EmulatorAppearanceItems.FirstOrDefault(scheme => string.Compare(scheme.Name, CurrentScrSchemeName, StringComparison.OrdinalIgnoreCase) == 0) ?? DefaultEmulatorAppearanceScheme;
        #endregion EmulatorAppearanceScheme

        #region IDisplay
        /// <summary>
        /// A null value reads back as an empty string. The setter notifies even when the value is
        /// unchanged.
        /// </summary>
        public string Skin { get => m_Skin ?? string.Empty; set { m_Skin = value; OnPropertyChanged(nameof(Skin)); } }
        public LookColor MaterialPrimaryColor { get => m_MaterialPrimaryColor; set { m_MaterialPrimaryColor = value; OnPropertyChanged(nameof(MaterialPrimaryColor)); } }
        public LookColor MaterialSecondaryColor { get => m_MaterialSecondaryColor; set { m_MaterialSecondaryColor = value; OnPropertyChanged(nameof(MaterialSecondaryColor)); } }
        /// <summary>
        /// Bit 0 of m_AspectRatio; clearing masks only that bit, so with a value of 3, setting
        /// false gives 3 &amp; 0xfffe = 2, and the 27x132 bit survives.
        /// </summary>
        public bool Maintain24x80FontAspectRatio { get => (m_AspectRatio & 1) != 0; set { ushort aspectRatio = m_AspectRatio; if (value) aspectRatio |= 1; else aspectRatio &= 0xfffe; m_AspectRatio = aspectRatio; OnPropertyChanged(nameof(Maintain24x80FontAspectRatio)); } }
        /// <summary>
        /// Bit 1 of the same field; setting false on 3 gives 3 &amp; 0xfffd = 1.
        /// </summary>
        public bool Maintain27x132FontAspectRatio { get => (m_AspectRatio & 2) != 0; set { ushort aspectRatio = m_AspectRatio; if (value) aspectRatio |= 2; else aspectRatio &= 0xfffd; m_AspectRatio = aspectRatio; OnPropertyChanged(nameof(Maintain27x132FontAspectRatio)); } }
        public virtual LayoutCompatibilityMode LayoutCompatibility { get; set; }
        /// <summary>
        /// Raw access to both aspect bits, reinterpreted between short and ushort. It raises no
        /// notification, so the two bool properties above are not announced when it changes.
        /// </summary>
        public short AspectOptions { get => (short)m_AspectRatio; set => m_AspectRatio = (ushort)value; }
        public bool HideDataGridThumb => m_HideDataGridThumb;
        /// <summary>
        /// Also announces IsScalingFixed, because that value is derived from ScalingType.
        /// </summary>
        public DisplayScalingType ScalingType { get => m_ScalingType; set { m_ScalingType = value; OnPropertyChanged(nameof(ScalingType)); OnPropertyChanged(nameof(IsScalingFixed)); } }
        public bool IsScalingFixed => DisplayScalingType.Fixed == ScalingType;
        /// <summary>
        /// No range check. In the default unchecked context the casts round-trip, so -1 is stored
        /// as 4294967295 and reads back as -1.
        /// </summary>
        public int ScalingPercentage { get => (int)m_ScalingFactor; set { m_ScalingFactor = (uint)value; OnPropertyChanged(nameof(ScalingPercentage)); } }
        public bool UseV9ServerSideScaling { get => m_UseV9ServerSideScaling; set { m_UseV9ServerSideScaling = value; OnPropertyChanged(nameof(UseV9ServerSideScaling)); } }

        /// <summary>
        /// Bit 0 of m_MenuOptions; the constructor sets it, so the mask color starts on.
        /// </summary>
        public bool MenuUseMaskColor { get => (m_MenuOptions & 1) != 0; set { ushort menuOptions = m_MenuOptions; if (value) menuOptions |= 1; else menuOptions &= 0xfffe; m_MenuOptions = menuOptions; OnPropertyChanged(nameof(MenuUseMaskColor)); } }
        /// <summary>
        /// Bit 1 of m_MenuOptions, off by default; clearing it keeps bit 0.
        /// </summary>
        public bool MenuUseOptionNumbers { get => (m_MenuOptions & 2) != 0; set { ushort menuOptions = m_MenuOptions; if (value) menuOptions |= 2; else menuOptions &= 0xfffd; m_MenuOptions = menuOptions; OnPropertyChanged(nameof(MenuUseOptionNumbers)); } }
        public LookColor MenuMaskColor { get => m_MenuTrans; set => SetProperty(ref m_MenuTrans, value); }
        public string MenuNormal { get => m_MenuImage ?? string.Empty; set => SetProperty(ref m_MenuImage, value); }
        public string MenuHover { get => m_MenuHoverImage ?? string.Empty; set => SetProperty(ref m_MenuHoverImage, value); }
        public string MenuDown { get => m_MenuDownImage ?? string.Empty; set => SetProperty(ref m_MenuDownImage, value); }
        public string MenuDisabled { get => m_MenuDisabledImage ?? string.Empty; set => SetProperty(ref m_MenuDisabledImage, value); }
        public string BgPicture { get => m_BkgndImage ?? string.Empty; set => SetProperty(ref m_BkgndImage, value); }
        /// <summary>
        /// The enum value is stored as a ushort and cast back on read, so any flag combination
        /// survives; the constructor's default is 4.
        /// </summary>
        public PictureAlignment BgAlignment { get => (PictureAlignment)m_BkgndAlignment; set => SetProperty(ref m_BkgndAlignment, (ushort)value); }
        public PictureColor BgColor { get => (PictureColor)m_BkgndColor; set => SetProperty(ref m_BkgndColor, (ushort)value); }
        public PictureQuality BgQuality { get => (PictureQuality)m_BkgndQuality; set => SetProperty(ref m_BkgndQuality, (ushort)value); }
        public PictureSize BgSize { get => (PictureSize)m_BkgndSize; set => SetProperty(ref m_BkgndSize, (ushort)value); }
        public PictureTile BgTile { get => (PictureTile)m_BkgndTile; set => SetProperty(ref m_BkgndTile, (ushort)value); }
        /// <summary>
        /// Out-of-range values are clamped instead of rejected: 150 is stored as 100, and -5 as 0.
        /// </summary>
        public int BgOpacity { get => m_BkgndOpacity; set => SetProperty(ref m_BkgndOpacity, RangeCheckOpacity(value)); }
        /// <summary>
        /// Keeps opacity within 0..100, so the ushort cast never sees a negative or oversized
        /// value.
        /// </summary>
        static ushort RangeCheckOpacity(int value) { if (value < 0) { return 0; } if (value > 100) { return 100; } return (ushort)value; }
        /// <summary>
        /// Bit 0 of m_BkgndOptions, set by the constructor; other bits are kept when it changes.
        /// </summary>
        public bool BgUseMaskColor { get => (m_BkgndOptions & 1) != 0; set { ushort bgOptions = m_BkgndOptions; if (value) bgOptions |= 1; else bgOptions &= 0xfffe; m_BkgndOptions = bgOptions; OnPropertyChanged(nameof(BgUseMaskColor)); } }
        public LookColor BgMaskColor { get => m_BkgndTrans; set => SetProperty(ref m_BkgndTrans, value); }

        /// <summary>
        /// Returns the same wrapper on every call after the first, so bindings stay attached to one
        /// object.
        /// </summary>
        public ReadOnlyObservableCollection<GraphicalAppearanceScheme> GraphicalAppearanceItems => m_ReadOnlyDisplaySchemes ?? (m_ReadOnlyDisplaySchemes = new ReadOnlyObservableCollection<GraphicalAppearanceScheme>(m_DisplaySchemes));
        public ReadOnlyObservableCollection<EmulatorAppearanceScheme> EmulatorAppearanceItems => m_ReadOnlyEmulatorSchemes ?? (m_ReadOnlyEmulatorSchemes = new ReadOnlyObservableCollection<EmulatorAppearanceScheme>(m_EmulatorSchemes));

        /// <summary>
        /// Routes to MaterialSchemeName only when Skin equals "Material" exactly (ordinal,
        /// case-sensitive); any other skin, including "material" or an empty string, uses
        /// ClassicSchemeName. The setter therefore writes to whichever skin's name is active at
        /// that moment.
        /// </summary>
        public string CurrentDspSchemeName { get => (Skin == Material ? MaterialSchemeName : ClassicSchemeName) ?? string.Empty; set { if (Skin == Material) MaterialSchemeName = value; else ClassicSchemeName = value; } }
        public string LastDspSchemeName { get => m_LastDspSchemeName ?? string.Empty; set => SetProperty(ref m_LastDspSchemeName, value); }
        /// <summary>
        /// Passes CurrentDspSchemeName as a second name as well, since that property reads this
        /// field under every skin but Material.
        /// </summary>
        public string ClassicSchemeName { get => m_ClassicSchemeName ?? string.Empty; set => SetProperty(ref m_ClassicSchemeName, value, nameof(ClassicSchemeName), "CurrentDspSchemeName"); }
        /// <summary>
        /// Also names CurrentDspSchemeName, which reads this field when Skin is "Material".
        /// </summary>
        public string MaterialSchemeName { get => m_MaterialSchemeName ?? string.Empty; set => SetProperty(ref m_MaterialSchemeName, value, nameof(MaterialSchemeName), "CurrentDspSchemeName"); }

        /// <summary>
        /// One name shared by every skin, unlike the display scheme name.
        /// </summary>
        public string CurrentScrSchemeName { get => m_ScrSchemeName ?? string.Empty; set => SetProperty(ref m_ScrSchemeName, value); }
        public string LastScrSchemeName { get => m_LastScrSchemeName ?? string.Empty; set => SetProperty(ref m_LastScrSchemeName, value); }

        /// <summary>
        /// Delegates to CreateDspScheme, so the new scheme is already in the list, hooked for
        /// validation and marked Changed.
        /// </summary>
        public virtual GraphicalAppearanceScheme NewGraphicalAppearanceScheme(string name)
        {
            return CreateDspScheme(name);
        }
        public virtual EmulatorAppearanceScheme NewEmulatorAppearanceScheme(string name)
        {
            return CreateEmulatorScheme(name);
        }
        /// <summary>
        /// Returns true whatever DeleteEmulatorScheme did.
        /// </summary>
        public bool DeleteEmulatorAppearanceScheme(EmulatorAppearanceScheme scrScheme)
        {
            DeleteEmulatorScheme(scrScheme);
            return true;
        }
        #endregion IDisplay

        /// <summary>
        /// Raw bit access without notification, so MenuUseMaskColor and MenuUseOptionNumbers are
        /// not announced when it is set.
        /// </summary>
        protected short MenuOptions { get => (short)m_MenuOptions; set => m_MenuOptions = (ushort)value; }
        protected short BgOptions { get => (short)m_BkgndOptions; set => m_BkgndOptions = (ushort)value; }

        /// <summary>
        /// The name is taken as given. Add raises CollectionChanged, which attaches the
        /// name-validation handler. Changed is set here but not by CreateEmulatorScheme.
        /// </summary>
        public GraphicalAppearanceScheme CreateDspScheme(string schemeName)
        {
            var dspScheme = new GraphicalAppearanceScheme { Name = schemeName, Changed = true };
            m_DisplaySchemes.Add(dspScheme);
            return dspScheme;
        }
        /// <summary>
        /// Ignores the default scheme and any scheme not in the list. A scheme with a File is
        /// queued in m_DisplaySchemesToDelete before it leaves the list.
        /// </summary>
        public void DeleteDspScheme(GraphicalAppearanceScheme scheme)
        {
            if (DefaultGraphicalAppearanceScheme != scheme && m_DisplaySchemes.Contains(scheme))
            {
                if (!string.IsNullOrEmpty(scheme.File))
                {
                    m_DisplaySchemesToDelete.Add(scheme);
                }
                m_DisplaySchemes.Remove(scheme);
            }
        }
        public EmulatorAppearanceScheme CreateEmulatorScheme(string schemeName)
        {
            var scrScheme = new EmulatorAppearanceScheme { Name = schemeName };
            m_EmulatorSchemes.Add(scrScheme);
            return scrScheme;
        }
        /// <summary>
        /// Unlike DeleteDspScheme, it checks neither the default scheme nor list membership: any
        /// scheme whose File is non-empty is queued, then removed.
        /// </summary>
        public void DeleteEmulatorScheme(EmulatorAppearanceScheme scheme)
        {
            if (scheme.File.Length > 0)
            {
                m_EmulatorSchemesToDelete.Add(scheme);
            }
            m_EmulatorSchemes.Remove(scheme);
        }
        /// <summary>
        /// Keeps NameValidation subscriptions in step with the list: Add attaches, Remove detaches,
        /// Replace does both, and Reset detaches from the items the list still holds. Only index 0
        /// of NewItems and OldItems is handled, so for a single Add of scheme A only A is hooked.
        /// </summary>
        private void OnGraphicalAppearanceSchemesChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (System.Collections.Specialized.NotifyCollectionChangedAction.Add == e.Action
                || System.Collections.Specialized.NotifyCollectionChangedAction.Replace == e.Action)
            {
                if (e.NewItems != null)
                {
                    ((GraphicalAppearanceScheme)e.NewItems[0]).NameValidation += GraphicalAppearanceSchemeNameValidationHandler;
                }
            }
            if (System.Collections.Specialized.NotifyCollectionChangedAction.Reset == e.Action)
            {
                foreach (var scheme in m_DisplaySchemes)
                {
                    scheme.NameValidation -= GraphicalAppearanceSchemeNameValidationHandler;
                }
            }
            if (System.Collections.Specialized.NotifyCollectionChangedAction.Remove == e.Action
                || System.Collections.Specialized.NotifyCollectionChangedAction.Replace == e.Action)
            {
                if (e.OldItems != null && e.OldItems.Count > 0)
                {
                    ((GraphicalAppearanceScheme)e.OldItems[0]).NameValidation -= GraphicalAppearanceSchemeNameValidationHandler;
                }
            }
        }
        private void OnEmulatorAppearanceSchemesChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (System.Collections.Specialized.NotifyCollectionChangedAction.Add == e.Action
                || System.Collections.Specialized.NotifyCollectionChangedAction.Replace == e.Action)
            {
                if (e.NewItems != null)
                {
                    ((EmulatorAppearanceScheme)e.NewItems[0]).NameValidation += EmulatorAppearanceSchemeNameValidationHandler;
                }
            }
            if (System.Collections.Specialized.NotifyCollectionChangedAction.Reset == e.Action)
            {
                foreach (var scheme in m_EmulatorSchemes)
                {
                    scheme.NameValidation -= EmulatorAppearanceSchemeNameValidationHandler;
                }
            }
            if (System.Collections.Specialized.NotifyCollectionChangedAction.Remove == e.Action
                || System.Collections.Specialized.NotifyCollectionChangedAction.Replace == e.Action)
            {
                if (e.OldItems != null && e.OldItems.Count > 0)
                {
                    ((EmulatorAppearanceScheme)e.OldItems[0]).NameValidation -= EmulatorAppearanceSchemeNameValidationHandler;
                }
            }
        }
        /// <summary>
        /// Sets Accepted to false when another scheme in the list already has the proposed name,
        /// ignoring case. For example, renaming to "DARK" when "Dark" exists is rejected, while
        /// reusing the scheme's own current name passes, because the sender itself is skipped. A
        /// name with no clash leaves Accepted untouched.
        /// </summary>
        void GraphicalAppearanceSchemeNameValidationHandler(object sender, NameValidationArgs args)
        {
            var thisOne = (GraphicalAppearanceScheme)sender;
            foreach (var scheme in GraphicalAppearanceItems)
            {
                if (thisOne != scheme && string.Compare(scheme.Name, args.Name, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    args.Accepted = false;
                    return;
                }
            }
        }
        /// <summary>
        /// Applies the same rule to emulator schemes. The sender is read with as, and the result is
        /// compared by reference with each listed scheme.
        /// </summary>
        void EmulatorAppearanceSchemeNameValidationHandler(object sender, NameValidationArgs args)
        {
            var thisOne = sender as EmulatorAppearanceScheme;
            foreach (var scheme in EmulatorAppearanceItems)
            {
                if (thisOne != scheme && string.Compare(scheme.Name, args.Name, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    args.Accepted = false;
                    return;
                }
            }
        }
    }
}
