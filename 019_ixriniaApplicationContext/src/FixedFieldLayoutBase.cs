using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using ixrinia.Fields;
using ixrinia.Fields.Interfaces;
using ixrinia.Objects;
using ixrinia.Utilities;
using static ixrinia.Utilities.Features;
using ixrinia.Utilities.Fonts;
using DisplayAttrib = ixrinia.Configuration.DisplayAttribute;
using HostFields = ixrinia.Recognition.HostField;

namespace ixrinia.ApplicationContext
{
    /// <summary>
    /// Per-field layout for fixed host screens. It owns one font handle and caches default and
    /// scaled character cells derived from that font.
    /// </summary>
    public abstract class FixedFieldLayoutBase : IFieldLayout, IFixedLayout
    {
        #region Private Fields
        private FontHandle m_Font = null;
        private int m_HeightDefault;
        private int m_WidthDefault;
        private int m_CxCharScaled = 0, m_CyCharScaled = 0;
        private int m_CxCharDefault = 0, m_CyCharDefault = 0;
        private const int LOGPIXELSY = 90;
        #endregion
        #region Protected Properties
        /// <summary>
        /// Gets or sets the screen layout.
        /// </summary>
        /// <value>The screen layout.</value>
        protected IFixedScreenLayout ScreenLayout { get; private set; }
        #endregion
        #region Protected Methods
        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="dispose"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool dispose)
        {
            // A font passed to the Font setter is owned from then on and is disposed here or when
            // it is replaced.
            m_Font?.Dispose();
            m_Font = null;
        }


        /// <summary>
        /// Releases unmanaged resources and performs other cleanup operations before the
        /// <see cref="FixedFieldLayoutBase"/> is reclaimed by garbage collection.
        /// </summary>
        ~FixedFieldLayoutBase()
        {
            Dispose(false);
        }

        /// <summary>
        /// Field Font Handle
        /// </summary>
        public virtual FontHandle Font
        {
            get
            {
                // The font is built lazily without scaling, so the first read never applies the
                // stored per-field font properties.
                if (m_Font == null)
                {
                    CreateFont(false);
                }

                return m_Font;
            }
            protected set
            {
                m_Font?.Dispose();
                m_Font = value;
            }
        }

        /// <summary>
        /// Gets the internal font.
        /// </summary>
        /// <value>
        /// The internal font.
        /// </value>
        protected FontHandle InternalFont => m_Font;


        /// <summary>
        /// Field Font Size
        /// </summary>
        public int FontSize => Font.Info.PointSize;

        /// <summary>
        /// Height of the scaled font
        /// </summary>
        public int FontCharHeight => Font.Info.CharHeight;

        /// <summary>
        /// Average width of the scaled font
        /// </summary>
        public int FontCharAvgWidth => Font.Info.CharAvgWidth;

        /// <summary>
        /// Field Font Name
        /// </summary>
        public string FontName => Font.Info.FamilyName;

        /// <summary>
        /// Returns font alternatives in the order of preference.
        /// </summary>
        public string[] FontFamilies
        {
            get
            {
                List<string> families = new List<string>();
                // A field without a stored FontName yields an empty list, even though a font is
                // still in use.
                if (!Field.HasPropertyValue("FontName"))
                {
                    return families.ToArray();
                }

                string selectedFont = Font.Info.FamilyName;
                string alternateFont = Font.Info.HtmlGenericFamilyName;

                families.Add(selectedFont);

                // Check if the field has a custom set font
                if (!string.IsNullOrWhiteSpace(Field.FontName)
                    && string.Compare(selectedFont, Field.FontName, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    families.Add(Field.FontName);
                }

                families.Add(alternateFont);
                return families.ToArray();
            }
        }

        /// <summary>
        /// Left position of the field
        /// </summary>
        public virtual int Left
        {
            get => PropertyBag.Get((ushort)FieldPropertyCodes.Left, LeftDefault);
            set
            {
                PropertyBag.Set((ushort)FieldPropertyCodes.Left, (short)value);
                OnNotifyFieldPropertyChanged(nameof(Left));
            }
        }

        public virtual int LeftDefault { get; protected set; }

        /// <summary>
        /// Top position of the field
        /// </summary>
        public virtual int Top
        {
            get => PropertyBag.Get((ushort)FieldPropertyCodes.Top, TopDefault);
            set
            {
                PropertyBag.Set((ushort)FieldPropertyCodes.Top, (short)value);
                OnNotifyFieldPropertyChanged(nameof(Top));
            }
        }

        public virtual int TopDefault { get; protected set; }

        /// <summary>
        /// Height of the field
        /// </summary>
        public virtual int Height
        {
            // Negative stored values are clamped to zero on read, and the setter rejects them.
            get => Math.Max(PropertyBag.Get((ushort)FieldPropertyCodes.Height, HeightDefault), 0);
            set
            {
                if (value < 0)
                {
                    throw new ArgumentException("Height must be non-negative");
                }

                // The property bag stores a short, so values above 32767 wrap.
                PropertyBag.Set((ushort)FieldPropertyCodes.Height, (short)value);
                OnNotifyFieldPropertyChanged(nameof(Height));
            }
        }

        public virtual int HeightDefault
        {
            get => m_HeightDefault;
            // An attempt to override in derived classes will have no effect on client API
            protected internal set => m_HeightDefault = value;
        }

        /// <summary>
        /// Width of the field
        /// </summary>
        public virtual int Width
        {
            get => Math.Max(PropertyBag.Get((ushort)FieldPropertyCodes.Width, WidthDefault), 0);
            set
            {
                if (value < 0)
                {
                    throw new ArgumentException("Width must be non-negative");
                }

                PropertyBag.Set((ushort)FieldPropertyCodes.Width, (short)value);
                OnNotifyFieldPropertyChanged(nameof(Width));
            }
        }

        public virtual int WidthDefault
        {
            get => m_WidthDefault;
            // An attempt to override in derived classes will have no effect on client API
            protected internal set => m_WidthDefault = value;
        }

        internal int CharWidth
        {
            get => m_CxCharDefault;
            private set => m_CxCharDefault = value;
        }

        internal int CharHeight
        {
            get => m_CyCharDefault;
            private set => m_CyCharDefault = value;
        }

        internal int CharWidthScaled
        {
            get => m_CxCharScaled;
            set => m_CxCharScaled = value;
        }

        internal int CharHeightScaled
        {
            get => m_CyCharScaled;
            set => m_CyCharScaled = value;
        }


        protected Field Field { get; private set; }

        protected HostFields HostField => Field.HostField;

        protected PropertyBag PropertyBag => PropertyBagCallback();

        protected GetPropertyBagDelegate PropertyBagCallback { get; private set; }

        protected NotifyPropertyChangedDelegate NotifyPropertyChanged { get; private set; }

        /// <summary>
        /// A screen wider than 80 columns or taller than 25 rows uses the 27x132 aspect setting.
        /// All other screens use the 24x80 setting.
        /// </summary>
        protected bool MaintainAspectRatio
        {
            get
            {
                var screen = Field.Screen;

                // Is the Host screen size is 27x132
                if (screen.HostScreen.LogicalColumns > 80 || screen.HostScreen.LogicalRows > 25)
                {
                    return screen.Settings.Display.Maintain27x132FontAspectRatio;
                }
                return screen.Settings.Display.Maintain24x80FontAspectRatio;
            }
        }
        #endregion

        #region Protected and Internal Methods
        /// <summary>
        /// This must run before any member that reads Field, ScreenLayout or PropertyBag.
        /// </summary>
        protected internal void Create(IFixedScreenLayout screenLayout, Field field, GetPropertyBagDelegate getPropertyBagCallback, NotifyPropertyChangedDelegate notifyPropertyChanged)
        {
            ScreenLayout = screenLayout;
            Field = field;
            PropertyBagCallback = getPropertyBagCallback;
            NotifyPropertyChanged = notifyPropertyChanged;
        }

        void IFieldLayout.Copy(IFieldLayout fieldLayout)
        {
            Copy((FixedFieldLayoutBase)fieldLayout);
        }

        /// <summary>
        /// Character metrics and the font are copied, but the default width and height are not. The
        /// copied font gets its own handle, so disposing either layout leaves the other untouched.
        /// </summary>
        protected virtual void Copy(FixedFieldLayoutBase fieldLayout)
        {
            m_CxCharScaled = fieldLayout.m_CxCharScaled;
            m_CyCharScaled = fieldLayout.m_CyCharScaled;
            m_CxCharDefault = fieldLayout.m_CxCharDefault;
            m_CyCharDefault = fieldLayout.m_CyCharDefault;

            if (fieldLayout.m_Font != null)
            {
                m_Font = FontHandle.Copy(fieldLayout.m_Font);
            }
        }

        public virtual void ApplyLayout()
        {
        }

        /// <summary>
        /// Clearing the font forces the next Font read to rebuild it. The zeroed defaults take
        /// effect until layout is applied again.
        /// </summary>
        public virtual void ResetLayout()
        {
            m_Font?.Dispose();
            m_Font = null;
            m_CxCharDefault = 0;
            m_CxCharScaled = 0;
            m_CyCharDefault = 0;
            m_CyCharScaled = 0;
            m_WidthDefault = 0;
            m_HeightDefault = 0;
        }

        /// <summary>
        /// Detaches the layout so a pooled instance holds no reference to its old screen or field.
        /// After this call, reading Font throws until Create is called again.
        /// </summary>
        public void VoidLayout()
        {
            ResetLayout();

            ScreenLayout = null;
            Field = default;
            PropertyBagCallback = null;
            NotifyPropertyChanged = null;
        }
        public void CreateFont(bool bScale)
        {
            // We always disable scaling for function keys since we want to diplayed them by default size.
            // Buffers may define their size for the field and we want to diplayed it without scaling.
            if (Field is IFunctionKeyField)
            {
                bScale = false;
            }

            // Check if this is a link screen which may get its layout information from the host screen
            if (Field.HostField.Type == FieldType.Attribute)
            {
                ClassicFieldLayout classicFieldLayout = Field.Link?.Layout as ClassicFieldLayout;
                if (classicFieldLayout != null)
                {
                    Font = FontHandle.Copy(classicFieldLayout.Font);
                    return;
                }
            }

            var scheme = Field.Screen.DisplayAttributes;

            DisplayAttrib displayAttrib = scheme[Field.DisplayCategory];

            // If this field is mostly protected then use the scheme for protected fields instead
            if (Field.HostField.Type == FieldType.MostlyProtected)
            {
                displayAttrib = scheme[Configuration.DisplayCategory.UNKNOWNPROTECTED];
            }
            // Fonts come from the session cache, so font and fontOverstriked must never be
            // disposed here. Only copies are handed to the Font setter.
            var (font, fontOverstriked) = ScreenLayout.CreateFont(displayAttrib, ScreenLayout.MaintainAspectRatio);

            // When no font is defined, the character cells are zeroed and the default font is
            // used.
            if (font == null)
            {
                CharWidthScaled = CharWidth = 0;
                CharHeightScaled = CharHeight = 0;
                Font = FontHandle.GetDefaultFont();
                return;
            }

            FontHandle selectedFont = font;

            if (HostField.IsProtected)
            {
                // Protected underlined or column-separated fields use the overstriked variant.
                if (HostField.HostAttribute.IsUnderlined || HostField.HostAttribute.IsColumnSeparators)
                {
                    selectedFont = fontOverstriked;
                }
            }


            Win32Pinvoke.LOGFONT logFont = CreateLogFont(selectedFont, bScale);
            // The attribute font's weight, italic and underline are kept here so they can be
            // restored after scaling overwrites logFont.
            Win32Pinvoke.LOGFONT displayAttribFont = logFont;
            FontHandle scaledFont = null;
            FontHandle defaultScaledFont = null;

            var hostScreenColumns = Field.Screen.BottomMost.HostScreen.LogicalColumns;
            var hostScreenRows = Field.Screen.BottomMost.HostScreen.LogicalRows;

            // Calculate avg character width and height based on the regime screen size.
            int avgCharWidth, avgCharUpperCaseWidth, avgCharHeight;
            // When the fallback font can be created, its metrics already reflect host-size
            // reduction done by CreateLogFont. Otherwise the cached font is reduced here.
            if (FontHandle.TryCreateFontFallback(logFont, MaintainAspectRatio, ref defaultScaledFont))
            {
                // If the scaled font is significantly larger than the target
                // value, the resulting scaled string may be truncated by Windows.
                // To mitigate this issue,
                // we need to create a default scaled font
                avgCharWidth = defaultScaledFont.Info.CharAvgWidth;
                avgCharUpperCaseWidth = defaultScaledFont.Info.CharUpperCaseWidth;
                avgCharHeight = defaultScaledFont.Info.CharHeight;
            }
            else
            {
                avgCharWidth = font.Info.CharAvgWidth;
                avgCharUpperCaseWidth = font.Info.CharUpperCaseWidth;
                avgCharHeight = font.Info.CharHeight;

                // Use 80 as regime standard basis
                if (hostScreenColumns > 80)
                {
                    // Width is shrunk proportionally to the column count. An 8-pixel average on a
                    // 132-column host gives 8*80/132 = 4 with truncation.
                    avgCharWidth = MulDivR(avgCharWidth, 80, hostScreenColumns);
                    avgCharUpperCaseWidth = MulDivR(avgCharUpperCaseWidth, 80, hostScreenColumns);
                }

                // Use 24 as regime standard basis
                if (hostScreenRows > 24)
                {
                    // Height is shrunk the same way, so a 16-pixel height on 27 rows gives
                    // 16*24/27 = 14.
                    avgCharHeight = MulDivR(avgCharHeight, 24, hostScreenRows);
                }
            }

            // Monocase and protected fields have their text stored as safe chars (since its not case
            // insensitive but case shifting) or numeric, don't use a variable width calculation here
            // Count the safe characters (all the fields are still cached, so IsMonoCase will return true)
            if (Field.IsMonoCase())
            {
                // Disable scaling since we want it to be a non-proportional representation of the widest character
                CharWidthScaled = avgCharUpperCaseWidth;
                CharHeightScaled = avgCharHeight;
            }

            // For guarded fields the average size of all the characters that could be displayed is
            // used to approximate the size of the field.  This applies to numeric and scroll
            // fields, because the text that we display might be scrolled on the host, which means
            // that the text does not exists in all the character positions.
            else if (HostField.HostAttribute.IsProtected)
            {
                // Disable scaling since we want it to be a non-proportional representation
                CharWidthScaled = avgCharWidth;
                CharHeightScaled = avgCharHeight;
            }
            else
            {
                // Calculate avg character width and height
                if (HostField.Length <= 10)
                {
                    CharWidthScaled = avgCharUpperCaseWidth;
                }
                else if (HostField.Length > 20)
                {
                    CharWidthScaled = avgCharWidth;
                }
                else
                {
                    CharWidthScaled = 10 * avgCharUpperCaseWidth;
                    CharWidthScaled = CharWidthScaled + (HostField.Length - 10) * ((avgCharUpperCaseWidth + avgCharWidth) / 2);
                    CharWidthScaled /= HostField.Length;
                }

                CharHeightScaled = avgCharHeight;
            }

            // These default cells are captured before scaling, so scaling later changes only the
            // scaled cells.
            CharWidth = CharWidthScaled;
            CharHeight = CharHeightScaled;

            // Scaling applies only to hosts of at most 80x24. Larger hosts use the reduced average
            // cell directly.
            if (bScale && hostScreenColumns <= 80 && hostScreenRows <= 24)
            {
                // Scale the font
                logFont = ScreenLayout.ScaleFont(this, logFont, avgCharWidth, avgCharHeight);
                // When scaling leaves the cell size unchanged, the existing font is reused instead
                // of creating a new one. A negative lfHeight means character height in GDI.
                if (logFont.lfWidth == avgCharWidth && logFont.lfHeight == -avgCharHeight)
                {
                    // When no fallback was made, a copy of the shared cached font is stored, so
                    // disposing this layout leaves the cache entry untouched.
                    Font = (defaultScaledFont != null) ? FontHandle.Copy(defaultScaledFont) : FontHandle.Copy(font);
                    defaultScaledFont?.Dispose();
                    return;
                }
            }
            else
            {
                logFont.lfWidth = avgCharWidth;
                logFont.lfHeight = -avgCharHeight;
            }

            logFont.lfWeight = displayAttribFont.lfWeight;
            logFont.lfItalic = displayAttribFont.lfItalic;
            logFont.lfUnderline = displayAttribFont.lfUnderline;
            logFont.lfCharSet = (Win32Pinvoke.FontCharSet)Field.Charset;
            logFont.lfQuality = Win32Pinvoke.FontQuality.Proof;

            if (FontHandle.TryCreateFontFallback(logFont, MaintainAspectRatio, ref scaledFont))
            {
                CharWidthScaled = scaledFont.Info.CharAvgWidth;
                CharHeightScaled = scaledFont.Info.CharHeight;
                Font = FontHandle.Copy(scaledFont);
            }
            else
            {
                Font = FontHandle.Copy(defaultScaledFont);
            }

            scaledFont?.Dispose();
            defaultScaledFont?.Dispose();
        }

        /// <summary>
        /// Builds a LOGFONT from the handle, reduced for hosts larger than 80x24. When scaling is
        /// on, it applies the stored face, point size, bold, italic and underline overrides.
        /// </summary>
        protected Win32Pinvoke.LOGFONT CreateLogFont(FontHandle hfontDef, bool bScale)
        {
            Win32Pinvoke.LOGFONT lfont = new Win32Pinvoke.LOGFONT();
            Win32Pinvoke.LOGFONT defLogFont = new Win32Pinvoke.LOGFONT();

            Win32Pinvoke.GetObject(hfontDef.Handle, Marshal.SizeOf(typeof(Win32Pinvoke.LOGFONT)), lfont);

            defLogFont = lfont;

            string faceName = string.Empty;
            int pointSize = 0;
            bool isFontBold = lfont.lfWeight != Win32Pinvoke.FontWeight.Normal;
            bool isFontItalic = lfont.lfItalic;
            bool isFontUnderline = lfont.lfUnderline;

            int nHostRows = Field.Screen.BottomMost.HostScreen.LogicalRows;
            int nHostColumns = Field.Screen.BottomMost.HostScreen.LogicalColumns;

            if (nHostColumns > 80)
            {
                defLogFont.lfWidth = MulDivR(hfontDef.Info.CharAvgWidth, 80, nHostColumns);
            }

            if (nHostRows > 24)
            {
                defLogFont.lfHeight = -MulDivR(hfontDef.Info.CharHeight, 24, nHostRows);
            }

            if (bScale)
            {
                if (HostField.IsProtected && Field.Screen.HostScreen.ShowExIgnoreUnderline)
                {
                    // clear underline if ShowExIgnoreUnderline is on, to prevent double-underlines
                    lfont.lfUnderline = false;
                }

                faceName = PropertyBag.Get((ushort)FieldPropertyCodes.FaceName, string.Empty);
                pointSize = PropertyBag.Get((ushort)FieldPropertyCodes.PointSize, 0);
                isFontBold = PropertyBag.Get((ushort)FieldPropertyCodes.Bold, lfont.lfWeight != Win32Pinvoke.FontWeight.Normal);
                isFontItalic = PropertyBag.Get((ushort)FieldPropertyCodes.Italic, lfont.lfItalic);
                isFontUnderline = PropertyBag.Get((ushort)FieldPropertyCodes.Underline, lfont.lfUnderline);
            }

            if (!string.IsNullOrEmpty(faceName))
            {
                defLogFont.lfFaceName = faceName;
            }

            if (pointSize != 0)
            {
                IntPtr hDC = Win32Pinvoke.GetDC(IntPtr.Zero);
                // Point size is converted to pixels at 72 points per inch. At 96 DPI, 12pt gives
                // -MulDiv(12, 96, 72) = -16.
                var logicalPixelsY = DisableSystemDpi.IsEnabled ? 96 : Win32Pinvoke.GetDeviceCaps(hDC, LOGPIXELSY);
                var scaledLfHeight = defLogFont.lfHeight;

                defLogFont.lfHeight = -Win32Pinvoke.MulDiv(pointSize, logicalPixelsY, 72);

                if (nHostRows > 24)
                {
                    defLogFont.lfHeight = MulDivR(defLogFont.lfHeight, 24, nHostRows);
                }

                // Width is scaled by the same ratio as height to keep the face's proportions. When
                // scaledLfHeight is 0, MulDiv returns -1.
                defLogFont.lfWidth = Win32Pinvoke.MulDiv(defLogFont.lfWidth, defLogFont.lfHeight, scaledLfHeight);
                Win32Pinvoke.ReleaseDC(IntPtr.Zero, hDC);
            }

            defLogFont.lfWeight = isFontBold ? Win32Pinvoke.FontWeight.Bold : Win32Pinvoke.FontWeight.Normal;
            defLogFont.lfItalic = isFontItalic;
            defLogFont.lfUnderline = isFontUnderline;
            defLogFont.lfCharSet = (Win32Pinvoke.FontCharSet)Field.Charset;

            defLogFont.lfQuality = Win32Pinvoke.FontQuality.Proof;

            return defLogFont;
        }

        public Size CalculateTextSize(string text)
        {
            // We still apply system dpi when applicable
            if (Field.Screen.PS.Columns > 80)
            {
                return TextExtentContext.IgnoreFontWidth.GetTextExtent(Font.Info, text);
            }

            return TextExtentContext.Current.GetTextExtent(Font.Info, text);
        }

        public void UpdateFont()
        {
            CreateFont(true);
        }

        private int MulDivR(int nNumber, int nNumerator, int nDenominator)
        {
            // The product is widened to long so it cannot overflow. The division truncates rather
            // than rounds, and a zero denominator throws.
            return (int)(((long)nNumber * (long)nNumerator) / nDenominator);
        }

        private void OnNotifyFieldPropertyChanged(string propertyName)
        {
            NotifyPropertyChanged?.Invoke(propertyName);
        }
        #endregion
    }
}
