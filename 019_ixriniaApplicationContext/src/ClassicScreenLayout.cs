/*
 * Turns a character-grid screen into pixel geometry: it sizes every grid column and row, then uses
 * those sizes to place field controls, pick font cell sizes and report window sizes. ApplyLayout
 * drives the run: it clears the tables, seeds default cell sizes, nudges menu, radio and choice
 * alignment, then builds row and column sizes either from the fields alone or from arrays saved on
 * the screen. It then fits the grid to a reference screen size, stores the fitted arrays and
 * positions controls. Each column and row keeps a default, a minimum and a scaled pixel size.
 * Per-cell minimum tables feed those sizes. Every pixel position comes from sums of the scaled
 * sizes, so positioning and font sizing must run after the tables are filled and scaled.
 */
namespace ixrinia.ApplicationContext {
using System;
using System.Drawing;
using System.IO;
using System.Linq;

using ixrinia.Configuration;
using ixrinia.Fields;
using ixrinia.Fields.Interfaces;
using ixrinia.Objects;
using ixrinia.Recognition;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;

using Win32Pinvoke = ixrinia.Utilities.Win32Pinvoke;
using RECT = ixrinia.Utilities.Win32Pinvoke.RECT;
    /// <summary>
    /// A fixed grid layout for classic screens. Column and row tables hold pixel sizes: Size is the
    /// default, Min is the floor that shrinking respects, and Scaled is the current value after
    /// fitting. ColumnToX and RowToY turn grid indexes into pixels by summing Scaled entries.
    /// LayoutWidth and LayoutHeight hold the resulting overall size.
    /// </summary>
    public class ClassicScreenLayout : FixedScreenLayoutBase<ClassicFieldLayout>, IClassicScreenLayout {
        /// <summary>
        /// Snapshot of one field's scaling anchors for its four edges. Each edge has a column or
        /// row index, a minimum in pixels and an offset in 1/256ths of a cell; ScaleToX and
        /// ScaleToY show how the offset is applied. -999 as the index means that edge has no
        /// anchor.
        /// </summary>
        struct ScaleProperties {
            private int m_LeftCol;
            private int m_LeftMin;
            private int m_LeftOffset;
            private int m_RightCol;
            private int m_RightMin;
            private int m_RightOffset;
            private int m_TopRow;
            private int m_TopMin;
            private int m_TopOffset;
            private int m_BottomRow;
            private int m_BottomMin;
            private int m_BottomOffset;

            /// <summary>
            /// Gives a value with all four edges unanchored (-999) and zero minima and offsets, the
            /// same values the constructor falls back to when a field has no scaling properties.
            /// </summary>
            public static ScaleProperties Defaults() {
                return new ScaleProperties() {
                    m_LeftCol = -999,
                    m_LeftMin = 0,
                    m_LeftOffset = 0,
                    m_RightCol = -999,
                    m_RightMin = 0,
                    m_RightOffset = 0,
                    m_TopRow = -999,
                    m_TopMin = 0,
                    m_TopOffset = 0,
                    m_BottomRow = -999,
                    m_BottomMin = 0,
                    m_BottomOffset = 0
                };
            }

            /// <summary>
            /// Reads every anchor from the field layout, using -999 for missing indexes and 0 for
            /// missing minima and offsets. It then clamps the right column and bottom row so they
            /// index safely into sColSize (MAXCOLS + 2 entries) and sRowSize (MAXROWS + 1 entries).
            /// </summary>
            public ScaleProperties(ClassicFieldLayout fieldLayout) {
                m_LeftCol = fieldLayout.GetScalingLeftColumn(-999);
                m_LeftMin = fieldLayout.GetScalingLeftMin(0);
                m_LeftOffset = fieldLayout.GetScalingLeftOffset(0);
                m_RightCol = fieldLayout.GetScalingRightColumn(-999);
                m_RightMin = fieldLayout.GetScalingRightMin(0);
                m_RightOffset = fieldLayout.GetScalingRightOffset(0);
                m_TopRow = fieldLayout.GetScalingTopRow(-999);
                m_TopMin = fieldLayout.GetScalingTopMin(0);
                m_TopOffset = fieldLayout.GetScalingTopOffset(0);
                m_BottomRow = fieldLayout.GetScalingBottomRow(-999);
                m_BottomMin = fieldLayout.GetScalingBottomMin(0);
                m_BottomOffset = fieldLayout.GetScalingBottomOffset(0);
                // Math.Min keeps the -999 sentinel unchanged, so the "unanchored" checks still
                // work after clamping. A right column of 140 becomes 132, and a bottom row of 30
                // becomes 26.
                m_RightCol = Math.Min(this.RightCol, ClassicScreenLayout.MAXCOLS);
                m_BottomRow = Math.Min(this.BottomRow, ClassicScreenLayout.MAXROWS - 1);
            }

            /// <summary>
            /// LeftCol is the only writable property. LayoutChangedFieldCols raises a left column
            /// of 0 to 1 so that LeftCol - 1 is a valid index. The struct is passed by value, so
            /// that change stays inside that call.
            /// </summary>
            public int LeftCol { get { return this.m_LeftCol; } set { this.m_LeftCol = value; } }
            public int LeftMin { get { return this.m_LeftMin; } }
            public int LeftOffset { get { return this.m_LeftOffset; } }
            public int RightCol { get { return this.m_RightCol; } }
            public int RightMin { get { return this.m_RightMin; } }
            public int RightOffset { get { return this.m_RightOffset; } }
            public int TopRow { get { return this.m_TopRow; } }
            public int TopMin { get { return this.m_TopMin; } }
            public int TopOffset { get { return this.m_TopOffset; } }
            public int BottomRow { get { return this.m_BottomRow; } }
            public int BottomMin { get { return this.m_BottomMin; } }
            public int BottomOffset { get { return this.m_BottomOffset; } }
        }

        /// <summary>
        /// Overall layout width in pixels. LayoutScreenSize sets it to the summed scaled column
        /// widths plus 18, and Scale rescales it. Zero means nothing has been laid out, and Scale
        /// then does nothing.
        /// </summary>
        private int m_cx = 0;
        private int LayoutWidth {
            get { return this.m_cx; }
            set { this.m_cx = value; }
        }
        /// <summary>
        /// Overall layout height in pixels, the vertical twin of m_cx. LayoutScreenSize sets it to
        /// the summed scaled row heights plus 8.
        /// </summary>
        private int m_cy = 0;
        private int LayoutHeight {
            get { return this.m_cy; }
            set { this.m_cy = value; }
        }

        /// <summary>
        /// Width that ScaleScreen records once fitting is done. It is the base for PopupLeft and
        /// PopupWidth, which store thousandths of it, and the reference size in Scale and
        /// ScaleCtrlPositions. It stays zero until the first ScaleScreen finishes.
        /// </summary>
        private int m_LayoutDefaultWidth = 0;
        private int LayoutDefaultWidth {
            get { return this.m_LayoutDefaultWidth; }
            set { this.m_LayoutDefaultWidth = value; }
        }
        /// <summary>
        /// Height recorded by ScaleScreen. It plays the same role for PopupTop, PopupHeight and the
        /// vertical scaling that LayoutDefaultWidth plays horizontally.
        /// </summary>
        private int m_LayoutDefaultHeight = 0;
        private int LayoutDefaultHeight {
            get { return this.m_LayoutDefaultHeight; }
            set { this.m_LayoutDefaultHeight = value; }
        }
        
        /// <summary>
        /// A zero handle passed to GetDC, which returns the device context of the whole screen. The
        /// same zero window handle must be passed back to ReleaseDC.
        /// </summary>
        private static readonly IntPtr NULL = new IntPtr(0);

        /// <summary>
        /// GetDeviceCaps indexes for logical pixels per inch along the x and y axes. CalcXDelta and
        /// CalcYDelta use them.
        /// </summary>
        const int LOGPIXELSX = 88;
        const int LOGPIXELSY = 90;

        /// <summary>
        /// Reference client size used when the layout compatibility mode is Original. Otherwise
        /// DefaultScreenSize starts from 636 by 357.
        /// </summary>
        private const int CxServer8Default = 620;
        private const int CyServer8Default = 441;

        /// <summary>
        /// Padding is the centering margin that LeftOffset and TopOffset compute. Both are
        /// recomputed from DefaultScreenSize on every read.
        /// </summary>
        public override Thickness Padding {
            get { return new Thickness(LeftOffset, TopOffset); }
        }
        /// <summary>
        /// Position and size are read from GetPosition, which depends on whether the screen is a
        /// popup. Left and Top cannot be assigned.
        /// </summary>
        public override int Left {
            get {
                RECT pos = GetPosition();
                return pos.left;
            }
            set { throw new NotSupportedException(); }
        }
        public override int Top {
            get {
                RECT pos = GetPosition();
                return pos.top;
            }
            set { throw new NotSupportedException(); }
        }
        public override int Width {
            get {
                RECT pos = GetPosition();
                return pos.right - pos.left;
            }
            // Before the value reaches the base class, the setter subtracts 17 for non-popups or
            // CYCHAR80 (12) for popups. For a non-popup, setting 640 passes 623 to the base. The
            // getter does not read the base value back; it recomputes from GetPosition.
            set {
                if (!Screen.Popup)
                    value -= 17;
                else
                    value -= ClassicScreenLayout.CYCHAR80;
                base.Width = value;
            }
        }
        public override int Height {
            get {
                RECT pos = GetPosition();
                return pos.bottom - pos.top;
            }
            // Same adjustment as the Width setter: 17 is subtracted for non-popups and CYCHAR80
            // for popups before the base setter runs.
            set {
                if (!Screen.Popup)
                    value -= 17;
                else
                    value -= ClassicScreenLayout.CYCHAR80;
                base.Height = value;
            }
        }

        /// <summary>
        /// Half of (default screen width + CYCHAR80 - recorded default width), never negative. With
        /// a default screen width of 619 and LayoutDefaultWidth 600 it gives (619 + 12 - 600) / 2 =
        /// 15. When LayoutDefaultWidth is still zero, the screen width is used as its own default,
        /// so the result is 12 / 2 = 6.
        /// </summary>
        public int LeftOffset {
            get {
                var size = DefaultScreenSize();
                int width = size.Width;
                int defaultWidth = (LayoutDefaultWidth > 0) ? LayoutDefaultWidth : width;
                return Math.Max(0, (width + ClassicScreenLayout.CYCHAR80 - defaultWidth) / 2);
            }
        }
        /// <summary>
        /// Vertical twin of LeftOffset. With default height 340 and LayoutDefaultHeight 330 it
        /// gives (340 + 12 - 330) / 2 = 11, and 6 before any default height is recorded.
        /// </summary>
        public int TopOffset {
            get  {
                var size = DefaultScreenSize();
                int height = size.Height;
                int defaultHeight = (LayoutDefaultHeight > 0) ? LayoutDefaultHeight : height;
                return Math.Max(0, (height + ClassicScreenLayout.CYCHAR80 - defaultHeight) / 2);
            }
        }

        /// <summary>
        /// The left position is stored in the property bag as a short, in thousandths of
        /// LayoutDefaultWidth. With a stored 250 and LayoutDefaultWidth 640 the scale is 0.64, and
        /// the getter returns (int)(160 + 0.5) = 160. The setter inverts this: 160 / 0.64 + 0.5 =
        /// 250.5, cast to short gives 250.
        /// </summary>
        public override int PopupLeft {
            get {
                int leftValue = ScreenPropertyBag.Get((ushort)ScreenPropertyCodes.WindowLeftOpts, 0);
                float scale = (float)LayoutDefaultWidth / (float)1000;
                return (int)(float)(leftValue * scale + 0.5);
            }
            set {
                float scale = (float)LayoutDefaultWidth / (float)1000;
                short storedValue = (short)((float)value / (float)scale + (float)0.5);
                ScreenPropertyBag.Set((ushort)ScreenPropertyCodes.WindowLeftOpts, storedValue);
            }
        }
        /// <summary>
        /// Same thousandths encoding as PopupLeft, based on LayoutDefaultHeight. With a stored 500
        /// and LayoutDefaultHeight 400 the getter returns 200, and setting 200 stores 500.
        /// </summary>
        public override int PopupTop {
            get {
                int topValue = ScreenPropertyBag.Get((ushort)ScreenPropertyCodes.WindowTopOpts, 0);
                float scale = (float)LayoutDefaultHeight / (float)1000;
                return (int)(float)(topValue * scale + 0.5);
            }
            set {
                float scale = (float)LayoutDefaultHeight / (float)1000;
                short storedValue = (short)((float)value / (float)scale + (float)0.5);
                ScreenPropertyBag.Set((ushort)ScreenPropertyCodes.WindowTopOpts, storedValue);
            }
        }
        /// <summary>
        /// When no width is stored, this falls back to the default screen width plus 17, the same
        /// outer width GetPosition reports for a non-popup. Otherwise it decodes the stored
        /// thousandths of LayoutDefaultWidth, rounding half up.
        /// </summary>
        public override int PopupWidth {
            get {
                if (!ScreenPropertyBag.IsSet((ushort)ScreenPropertyCodes.WindowWidthOpts))
                    return Convert.ToInt32(DefaultScreenSize().Width + 17);
                int width = ScreenPropertyBag.Get((ushort)ScreenPropertyCodes.WindowWidthOpts, 0);
                float scale = (float)LayoutDefaultWidth / (float)1000;
                return (int)(float)(width * scale + 0.5);
            }
            set {
                float scale = (float)LayoutDefaultWidth / (float)1000;
                short storedValue = (short)(value / (float)scale + (float)0.5);
                ScreenPropertyBag.Set((ushort)ScreenPropertyCodes.WindowWidthOpts, storedValue);
            }
        }
        /// <summary>
        /// Height twin of PopupWidth: the default screen height plus 17 when unset, otherwise
        /// stored thousandths of LayoutDefaultHeight.
        /// </summary>
        public override int PopupHeight {
            get {
                if (!ScreenPropertyBag.IsSet((ushort)ScreenPropertyCodes.WindowHeightOpts))
                    return Convert.ToInt32(DefaultScreenSize().Height + 17);
                int height = ScreenPropertyBag.Get((ushort)ScreenPropertyCodes.WindowHeightOpts, 0);
                float scale = (float)LayoutDefaultHeight / (float)1000;
                return (int)(float)(height * scale + 0.5);
            }
            set {
                float scale = (float)LayoutDefaultHeight / (float)1000;
                short storedValue = (short)(value / (float)scale + (float)0.5);
                ScreenPropertyBag.Set((ushort)ScreenPropertyCodes.WindowHeightOpts, storedValue);
            }
        }

        /// <summary>
        /// Lets each field layout set itself up against this screen layout, passing on the
        /// property-bag and change-notification delegates it will use.
        /// </summary>
        protected override void InitialiseFieldLayout(ClassicFieldLayout fieldLayout, Field field, GetPropertyBagDelegate propertyBagCallback, NotifyPropertyChangedDelegate notifyPropertyChanged) {
            fieldLayout.Create(this, field, propertyBagCallback, notifyPropertyChanged);
        }

        /// <summary>
        /// Besides the base reset, this zeroes the overall and default sizes. Until the next
        /// ApplyLayout, LeftOffset and TopOffset fall back to their zero-default formula and Scale
        /// does nothing.
        /// </summary>
        public override void ResetLayout() {
            base.ResetLayout();
            this.m_cx = 0;
            this.m_cy = 0;
            this.m_LayoutDefaultWidth = 0;
            this.m_LayoutDefaultHeight = 0;
        }

        /// <summary>
        /// Integer multiply followed by a truncating divide. MulDivR(7, 3, 2) gives 21 / 2 = 10.
        /// InternalScaleFont uses it so font sizes round down.
        /// </summary>
        private int MulDivR(int nNumber, int nNumerator, int nDenominator) {
            return (nNumber * nNumerator) / nDenominator;
        }
        /// <summary>
        /// Returns 80 pixels scaled from 96 DPI to the screen's horizontal DPI, so 144 DPI gives 80
        /// * 144 / 96 = 120. When the DisableSystemDpi feature is on, the DPI is taken as 96 and
        /// the result is 80. The screen DC is released before returning.
        /// </summary>
        private int CalcXDelta() {
            IntPtr dc = Win32Pinvoke.GetDC(NULL);
            int dpi = ixrinia.Utilities.Features.DisableSystemDpi.IsEnabled ? 96 : Win32Pinvoke.GetDeviceCaps(dc, LOGPIXELSX);
            var delta = Win32Pinvoke.MulDiv(80, dpi, 96);
            Win32Pinvoke.ReleaseDC(NULL, dc);
            return delta;
        }
        /// <summary>
        /// Returns 60 pixels scaled by the vertical DPI, so 144 DPI gives 90. InternalScaleFont
        /// uses it as the height allowance that matches CalcXDelta's width allowance.
        /// </summary>
        private int CalcYDelta() {
            IntPtr dc = Win32Pinvoke.GetDC(NULL);
            int dpi = ixrinia.Utilities.Features.DisableSystemDpi.IsEnabled ? 96 : Win32Pinvoke.GetDeviceCaps(dc, LOGPIXELSY);
            var delta = Win32Pinvoke.MulDiv(60, dpi, 96);
            Win32Pinvoke.ReleaseDC(NULL, dc);
            return delta;
        }

        /// <summary>
        /// The cast requires a ClassicFieldLayout. Any other IFieldLayout throws
        /// InvalidCastException here.
        /// </summary>
        public override Win32Pinvoke.LOGFONT ScaleFont(IFieldLayout field, Win32Pinvoke.LOGFONT logFont, int avgCharWidth, int avgCharHeight) {
            return InternalScaleFont((ClassicFieldLayout)field, logFont, avgCharWidth, avgCharHeight);
        }

        /// <summary>
        /// Derives the font cell size from the ratio between the current layout size (cx, cy) and a
        /// reference size. A layout bigger than the reference gives bigger glyphs, and a smaller
        /// one gives smaller glyphs.
        /// </summary>
        private Win32Pinvoke.LOGFONT InternalScaleFont(ClassicFieldLayout field, Win32Pinvoke.LOGFONT logFont, int avgCharWidth, int avgCharHeight) {
            // The reference used for the grow allowance comes from the bottom-most screen's
            // layout, not from this one, so stacked screens share one allowance base.
            Screen screen = this.Screen.BottomMost;
            int cx = LayoutWidth, cy = LayoutHeight;
            Size defaultSize = ((ClassicScreenLayout)screen.ScreenLayout).DefaultScreenSize();
            int defaultWidth = defaultSize.Width, defaultHeight = defaultSize.Height;
            Size size = DefaultScreenSize();
            // For an added popup the popup's own size replaces the default screen size as the
            // reference the ratio is taken against.
            if (this.Screen.AddedPopup) {
                size.Width = PopupWidth;
                size.Height = PopupHeight;
            }
            int width = size.Width, height = size.Height;
            // If nothing has been laid out yet, the layout size equals the reference, so the ratio
            // is 1 and the font keeps its size (apart from margin truncation).
            if (0 >= cx || 0 >= cy) {
                cx = width;
                cy = height;
            }
            // When growing, a DPI-scaled allowance, itself scaled by width / defaultWidth, is
            // taken off, but never below the reference. With width = defaultWidth = 619, cx = 800
            // and 96 DPI: cx = max(619, 800 - 80) = 720.
            if (cx > width)
                cx = Math.Max(width, (cx - Win32Pinvoke.MulDiv(CalcXDelta(), width, defaultWidth)));
            // The same grow allowance for height, using CalcYDelta. With height = defaultHeight =
            // 340, cy = 500 and 96 DPI: cy = max(340, 440) = 440.
            if (cy > height)
                cy = Math.Max(height, (cy - Win32Pinvoke.MulDiv(CalcYDelta(), height, defaultHeight)));

            // The CYMARGIN padding of 4 is added before scaling and removed after, but only when
            // shrinking on either axis. The margin therefore shrinks with the glyph instead of
            // being lost from it.
            int iMargin = cx < width || cy < height ? ClassicScreenLayout.CYMARGIN : 0;

            // Width = (avgCharWidth + margin) * cx / width - margin, with at least 1. Shrinking
            // with avgCharWidth 7, cx 500 and width 619: 11 * 500 / 619 = 8 (truncated), then 8 -
            // 4 = 4. A zero reference width is replaced by 1 to avoid dividing by zero.
            logFont.lfWidth = Math.Max(1, MulDivR(avgCharWidth + iMargin, cx, width == 0 ? 1 : width) - iMargin);

            // The height is negative because a negative LOGFONT lfHeight asks GDI to match
            // character height rather than cell height. The magnitude comes from the same formula
            // as the width.
            logFont.lfHeight = -1 * Math.Max(1, MulDivR(avgCharHeight + iMargin, cy, height == 0 ? 1 : height) - iMargin);

            // If a glyph would be larger than the whole layout on either axis, the size is
            // recomputed from the field's own character cell against the real layout size. The
            // ratio cx / LayoutWidth then replaces the reference-based ratio.
            if (Math.Abs(logFont.lfHeight) > cy || Math.Abs(logFont.lfWidth) > cx) {
                width = Math.Max(1, LayoutWidth);
                height = Math.Max(1, LayoutHeight);
                logFont.lfWidth = Math.Max(1, MulDivR(field.CharWidth + iMargin, cx, width) - iMargin);

                logFont.lfHeight = -1 * Math.Max(1, MulDivR(field.CharHeight + iMargin, cy, height) - iMargin);
            }
            return logFont;
        }

        /// <summary>
        /// Reference size for a screen. It starts from one of two fixed pairs, chosen by the
        /// compatibility setting. Popups hosted in a screen with HasPS set take their share of it
        /// from the window-to-logical ratio. All other screens lose 17 on each axis.
        /// </summary>
        public override Size DefaultScreenSize() {
            int defaultWidth = 0, defaultHeight = 0;

            var original = Settings.Display.LayoutCompatibility == LayoutCompatibilityMode.Original;
            defaultWidth = (original) ? ClassicScreenLayout.CxServer8Default : 636;
            defaultHeight = (original) ? ClassicScreenLayout.CyServer8Default : 357;

            // For such popups the share is base * WindowWidth / LogicalColumns, never less than
            // the recorded default. With base 636, a 40-column window and 80 logical columns the
            // width is 318, assuming LayoutDefaultWidth is smaller. The floors of 280 by 140 then
            // apply.
            if (this.Screen.HostScreen.IsPopup && Screen.HostScreen.HasPS) {
                defaultWidth = Math.Max(LayoutDefaultWidth, Win32Pinvoke.MulDiv(defaultWidth,
                                            Screen.HostScreen.WindowWidth,
                                            Screen.HostScreen.LogicalColumns));
                defaultHeight = Math.Max(LayoutDefaultHeight, Win32Pinvoke.MulDiv(defaultHeight,
                                            Screen.HostScreen.WindowHeight,
                                            Screen.HostScreen.LogicalRows));

                defaultWidth = Math.Max(defaultWidth, 280);
                defaultHeight = Math.Max(defaultHeight, 140);
            }

            // This is the complement of the popup branch above, so exactly one branch runs. Only
            // non-popup screens, or popups without HasPS, have 17 removed.
            if (!Screen.HostScreen.IsPopup || !Screen.HostScreen.HasPS) {
                defaultWidth -= 17;
                defaultHeight -= 17;
            }
            return new Size(defaultWidth, defaultHeight);
        }

        /// <summary>
        /// Outer rectangle for the three kinds of screen. A non-popup sits at the origin with its
        /// stored size plus 17. An added popup uses the popup properties. Any other popup is placed
        /// from the host window's grid position.
        /// </summary>
        private RECT GetPosition() {
            RECT pos_default;
            pos_default = new RECT();
            if (!Screen.Popup) {
                pos_default.left = 0;
                pos_default.top = 0;
                // GetStoredWidth is given the current LayoutWidth; adding 17 matches the amount
                // the Width setter subtracts for non-popups.
                pos_default.right = this.GetStoredWidth(LayoutWidth) + 17;
                pos_default.bottom = this.GetStoredHeight(LayoutHeight) + 17;
                return pos_default;
            } else if (Screen.AddedPopup) {
                pos_default.left = PopupLeft;
                pos_default.top = PopupTop;
                // The popup's size here is the current layout size, not PopupWidth and
                // PopupHeight; only the origin comes from the stored popup values.
                pos_default.right = PopupLeft + LayoutWidth;
                pos_default.bottom = PopupTop + LayoutHeight;
                // Scroll bar widths are added only for screens with a ScreenID that have not set
                // NilScrollBars.
                if (null != Screen.ScreenID && !Screen.IsSet<ScreenPropertyCodes>(ScreenPropertyCodes.NilScrollBars)) {
                    pos_default.right += VScrollWidth;
                    pos_default.bottom += HScrollHeight;
                }
                return pos_default;
            } else {
                return GetHostPopupPosition();
            }
        }

        /// <summary>
        /// Maps the host window's grid rectangle to pixels in proportion to the reference size.
        /// With width 636 and 80 logical columns, WindowColumn 20 gives left 159, and a 40-column
        /// window gives 318 (at least LayoutWidth and at least 280). Right and bottom also add 17.
        /// </summary>
        private RECT GetHostPopupPosition() {
            Size size = DefaultScreenSize();
            int width = size.Width;
            int height = size.Height;
            int left = Win32Pinvoke.MulDiv(width, Screen.HostScreen.WindowColumn, Screen.HostScreen.LogicalColumns);
            int top = Win32Pinvoke.MulDiv(height, Screen.HostScreen.WindowRow, Screen.HostScreen.LogicalRows);
            width = Math.Max(LayoutWidth, Win32Pinvoke.MulDiv(width, Screen.HostScreen.WindowWidth, Screen.HostScreen.LogicalColumns));
            height = Math.Max(LayoutHeight, Win32Pinvoke.MulDiv(height, Screen.HostScreen.WindowHeight, Screen.HostScreen.LogicalRows));
            width = Math.Max(width, 280);
            height = Math.Max(height, 140);
            return new RECT { left = left,
                              top = top,
                              right = left + width + 17,
                              bottom = top + height + 17 };
        }

        /// <summary>
        /// Size limits of the tables, default cell sizes and margins. Screens wider than 80 columns
        /// start with 3-by-7 cells; others start with 6-by-12 cells (see Initialise). CXMARGIN and
        /// CYMARGIN shift every control from the grid origin.
        /// </summary>
        public const int MAXCOLS = 132;
        public const int MAXROWS = 27;
        public const int CXCHAR80 = 6;
        public const int CYCHAR80 = 12;
        public const int CXCHAR132 = 3;
        public const int CYCHAR132 = 7;
        public const int CXMARGIN = 9;
        public const int CYMARGIN = 4;

        /// <summary>
        /// Row tables hold the default, minimum and scaled pixel heights, plus whether any field
        /// has claimed the row. They have MAXROWS + 1 entries so row-end indexes such as WindowRow
        /// + WindowHeight stay in range.
        /// </summary>
        private readonly short[] sRowSize = new short[ClassicScreenLayout.MAXROWS + 1];
        private readonly short[] sRowMin = new short[ClassicScreenLayout.MAXROWS + 1];
        private readonly short[] sRowScaled = new short[ClassicScreenLayout.MAXROWS + 1];
        private readonly bool[] bRowUsed = new bool[ClassicScreenLayout.MAXROWS + 1];
        /// <summary>
        /// Column tables have two spare entries beyond MAXCOLS. Loops run to WindowColumn +
        /// WindowWidth inclusive, and ColumnToX may sum up to LogicalColumns + 2 entries.
        /// </summary>
        private readonly short[] sColSize = new short[ClassicScreenLayout.MAXCOLS + 1 + 1];
        private readonly short[] sColMin = new short[ClassicScreenLayout.MAXCOLS + 1 + 1];
        private readonly short[] sColScaled = new short[ClassicScreenLayout.MAXCOLS + 1 + 1];
        private readonly bool[] bColUsed = new bool[ClassicScreenLayout.MAXCOLS + 1 + 1];

        /// <summary>
        /// Per-cell minimum tables, addressed with INDEX(column, row). Left, center and right (and
        /// top, middle and bottom) record the minimum pixels that fields need from the cell's edge
        /// or body. The Offset tables add up those demands in 1/256ths of a cell: 256 per body
        /// demand, the anchor offset for each edge demand.
        /// </summary>
        private readonly int[] aLeftMin = new int[(ClassicScreenLayout.MAXCOLS + 1) * ClassicScreenLayout.MAXROWS];
        private readonly int[] aCenterMin = new int[(ClassicScreenLayout.MAXCOLS + 1) * ClassicScreenLayout.MAXROWS];
        private readonly int[] aRightMin = new int[(ClassicScreenLayout.MAXCOLS + 1) * ClassicScreenLayout.MAXROWS];
        private readonly int[] aHorzOffset = new int[(ClassicScreenLayout.MAXCOLS + 1) * ClassicScreenLayout.MAXROWS];
        private readonly int[] aTopMin = new int[(ClassicScreenLayout.MAXCOLS + 1) * ClassicScreenLayout.MAXROWS];
        private readonly int[] aMiddleMin = new int[(ClassicScreenLayout.MAXCOLS + 1) * ClassicScreenLayout.MAXROWS];
        private readonly int[] aBottomMin = new int[(ClassicScreenLayout.MAXCOLS + 1) * ClassicScreenLayout.MAXROWS];
        private readonly int[] aVertOffset = new int[(ClassicScreenLayout.MAXCOLS + 1) * ClassicScreenLayout.MAXROWS];


        // ---------------------------------------------------------------------
        // conversion routines
        // ---------------------------------------------------------------------

        private static int INDEX(int c, int r) {
            // Row-major index with MAXCOLS + 1 slots per row. Column 5 of row 2 maps to 2 * 133 +
            // 5 = 271.
            return r * (ClassicScreenLayout.MAXCOLS + 1) + c;
        }
        /// <summary>
        /// Writes each short as two little-endian bytes, so a 134-entry column array becomes 268
        /// bytes. ValidateLayoutTables reads the bytes back through ByteList&lt;short&gt;.
        /// </summary>
        private static byte[] ConvertArrayToBuffer(short[] theVector) {
            using (MemoryStream stream = new MemoryStream()) {
                BinaryWriter br = new BinaryWriter(stream);
                foreach (short s in theVector)
                    br.Write(s);
                br.Flush();
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Proportional scaling of a length, cx * cxCurrent / cxDefault. A 100-pixel width with
        /// current 900 and default 600 becomes 150.
        /// </summary>
        private static int ScaleWidth(int cx, int cxCurrent, int cxDefault) {
            return Win32Pinvoke.MulDiv(cx, cxCurrent, cxDefault);
        }

        public static int ScaleHeight(int cx, int cxCurrent, int cxDefault) {
            return Win32Pinvoke.MulDiv(cx, cxCurrent, cxDefault);
        }

        /// <summary>
        /// Scales a coordinate inside a frame widened by xOffset on each side, so the centering
        /// margin scales with the content. With x = 105, xOffset 15, current 870 and default 570:
        /// (120 * 900 / 600) - 15 = 165. The point x = -xOffset always maps to itself.
        /// </summary>
        public static int ScaleLeft(int x, int xOffset, int cxCurrent, int cxDefault) {
            return Win32Pinvoke.MulDiv(x + xOffset, cxCurrent + xOffset * 2, cxDefault + xOffset * 2) - xOffset;
        }

        public static int ScaleTop(int x, int xOffset, int cxCurrent, int cxDefault) {
            return Win32Pinvoke.MulDiv(x + xOffset, cxCurrent + xOffset * 2, cxDefault + xOffset * 2) - xOffset;
        }

        /// <summary>
        /// Percentages below 50, above 250, or exactly 100 return the value unchanged. Otherwise
        /// the value is multiplied and truncated: 150 percent of 640 is 960, and 125 percent of 635
        /// is 793.
        /// </summary>
        public static uint ScaleValue(int iScalingFactor, int iValue)
        {
            if (iScalingFactor < 50 || iScalingFactor > 250 || iScalingFactor == 100)
                return (uint)iValue;

            double scaleValue = (float)iScalingFactor / 100d;

            return (uint)(iValue * scaleValue);
        }

        /// <summary>
        /// System scroll bar thickness in pixels. Subfiles use it to reserve their last column, and
        /// scaling and popup sizing use it as an allowance.
        /// </summary>
        public static int VScrollWidth {
            get { return Win32Pinvoke.GetSystemMetrics(Win32Pinvoke.SystemMetric.SM_CXVSCROLL); }
        }
        public static int HScrollHeight {
            get { return Win32Pinvoke.GetSystemMetrics(Win32Pinvoke.SystemMetric.SM_CYHSCROLL); }
        }

        /// <summary>
        /// How many columns the host window has moved since the ScreenID values were saved. It is 0
        /// when there is no ScreenID. ChangedScreen adds it to field column anchors when it shifts
        /// the saved arrays.
        /// </summary>
        public int ColumnOffset {
            get {
                if (null != Screen.ScreenID) {
                    return Screen.HostScreen.WindowColumn - Screen.ScreenID.WindowColumn;
                }
                else {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Row counterpart of ColumnOffset, used by ChangedScreen to move row anchors.
        /// </summary>
        public int RowOffset {
            get {
                if (null != Screen.ScreenID) {
                    return Screen.HostScreen.WindowRow - Screen.ScreenID.WindowRow;
                }
                else {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Full layout pass. Later steps read tables that earlier steps fill, so the order must not
        /// change.
        /// </summary>
        public override void ApplyLayout() {
            base.ApplyLayout();
            // Clears every size and per-cell table, so nothing from a previous layout run carries
            // over.
            InitialiseTables();
            // Seeds the default column and row sizes for the window area and zeroes the overall
            // sizes.
            Initialise();
            Screen screen = this.Screen;
            DumpLayout("------------------ Layout init ---------------------");
            // Fonts are built unscaled before any sizing, ahead of the SetCtrlSize calls in
            // LayoutCtrlSize.
            CreateUnscaledFonts();
            LayoutCtrlSize();
            DumpLayout("------------------ Layout ctrl size ----------------");
            // These three steps change HostField AlignColumn and AlignRow, which the row and
            // column sizing below reads.
            LayoutMenuItems();
            LayoutRadioButtons();
            LayoutChoices();
            // Saved arrays are used only when the host screen has a ScreenID and both saved window
            // arrays are present. Otherwise sizes are built from the fields alone.
            if (screen.HostScreen.HasScreenID &&
                screen.HostScreen.GetPointer<ScreenPropertyCodes>(ScreenPropertyCodes.WindowColumnArray, null) != null &&
                screen.HostScreen.GetPointer<ScreenPropertyCodes>(ScreenPropertyCodes.WindowRowArray, null) != null)
            {
                ChangedScreen();
            }
            else {
                UnchangedScreen();
            }
            // Fits the grid to the reference size and positions the controls.
            ScaleScreen();

            // Scaled sizes are written back to the screen for later runs, except on columnar
            // screens. ValidateLayoutTables also skips its range check for columnar screens.
            if (screen.Layout != LayoutEngine.Columnar) {
                screen.LayoutColumnArray = ConvertArrayToBuffer(sColScaled);
                screen.LayoutRowArray = ConvertArrayToBuffer(sRowScaled);
            }

            // With server-side scaling, the percentage drives LegacyScale. Otherwise added popups
            // are rescaled to their stored size, and other screens just rebuild fonts at the
            // scaled size.
            if (Settings.Display.UseV9ServerSideScaling) {
                LegacyScale(Settings.Display.ScalingPercentage);
            }
            else {
                if (Screen.AddedPopup) {
                    Scale(PopupWidth, PopupHeight);
                } else
                    CreateScaledFonts();
            }
        }

        /// <summary>
        /// Rescales the overall layout to an outer size cx by cy, then rebuilds fonts and
        /// repositions controls. When shrinking below the reference, the new width is
        /// LayoutDefaultWidth * cx / defaultWidth, so 700 * 500 / 619 is about 565. When growing,
        /// the width is cx but never less than LayoutDefaultWidth.
        /// </summary>
        private void Scale(int cx, int cy) {
            Size size = DefaultScreenSize();
            int defaultWidth = size.Width, defaultHeight = size.Height;
            // Without a finished layout there is nothing to scale, so the call changes nothing.
            if (LayoutWidth != 0 && LayoutHeight != 0) {
                if (cx > defaultWidth) {
                    LayoutWidth = Math.Max(ScaleWidth(LayoutDefaultWidth, cx, LayoutDefaultWidth),
                                                        LayoutDefaultWidth);
                }
                else {
                    LayoutWidth = ScaleWidth(LayoutDefaultWidth, cx, defaultWidth);
                }

                if (cy > defaultHeight) {
                    LayoutHeight = Math.Max(ScaleHeight(LayoutDefaultHeight, cy, LayoutDefaultHeight),
                                                        LayoutDefaultHeight);
                } else  {
                    LayoutHeight = ScaleHeight(LayoutDefaultHeight, cy, defaultHeight);
                }
                CreateScaledFonts();

                ScaleCtrlPositions(cx, cy);
            }
        }

        /// <summary>
        /// Picks a base outer size by screen kind, applies the percentage through ScaleValue, then
        /// calls Scale. A non-popup at 150 percent with default width 619 asks for (619 + 17) * 1.5
        /// = 954.
        /// </summary>
        public void LegacyScale(int percentOfSize) {
            var cy = -1;
            var cx = -1;
            var defaultSize = DefaultScreenSize();

            if (Screen.AddedPopup) {
                cx = (int)ScaleValue(percentOfSize, Screen.PopupWidth);
                cy = (int)ScaleValue(percentOfSize, Screen.PopupHeight);
            }
            else if (!Screen.Popup) {
                cx = (int)ScaleValue(percentOfSize, defaultSize.Width + 17);
                cy = (int)ScaleValue(percentOfSize, defaultSize.Height + 17);
            }
            else {
                cx = (int)ScaleValue(percentOfSize, Screen.Width);
                cy = (int)ScaleValue(percentOfSize, Screen.Height);
            }
            Scale(cx, cy);
        }

        // ---------------------------------------------------------------------
        // Layout processing
        // ---------------------------------------------------------------------

        // LayoutObjects::UnchangedScreen
        private void UnchangedScreen() {
            LayoutRowColSize(false);
            DumpLayout("------------------ Layout row col size -------------");
            LayoutDefault();
            DumpLayout("------------------ Layout default ------------------");
            LayoutScreenSize();
            DumpLayout("------------------ Layout complete -----------------");
            DebugSingleton.Trace(LogCategory.ScreenLayout, "Setting window size to cx={0}, cy={1}", LayoutWidth, LayoutHeight);
        }

        // LayoutObjects::ChangedScreen
        private void ChangedScreen() {
            Screen screen = Screen;
            // Ensure that any persisted values are being used
            ValidateLayoutTables(screen, true);

            // No dynamic position change => shift preserved row column arrays
            if (screen.HostScreen.WindowWidth == screen.ScreenID.WindowWidth &&
                screen.HostScreen.WindowColumn - screen.ScreenID.WindowColumn != 0) {
                ShiftArrayWindow(sColSize, screen.ScreenID.WindowColumn, screen.HostScreen.WindowColumn, screen.ScreenID.WindowWidth);
                ShiftArrayWindow(sColScaled, screen.ScreenID.WindowColumn, screen.HostScreen.WindowColumn, screen.ScreenID.WindowWidth);

                // Only anchors that are set are moved; the -999 sentinel must stay -999 so
                // unanchored edges stay unanchored.
                foreach (ClassicFieldLayout fieldLayout in screen.Fields.Select(field => field.Layout).Cast<ClassicFieldLayout>()) {
                    int left = fieldLayout.GetScalingLeftColumn(-999);
                    if (left != -999)
                       fieldLayout.ScalingLeftColumn = left + this.ColumnOffset;
                    int right = fieldLayout.GetScalingRightColumn(-999);
                    if (right != -999)
                       fieldLayout.ScalingRightColumn = right + this.ColumnOffset;
                }
            }

            // No dynamic position change => shift preserved row column arrays
            if (screen.HostScreen.WindowHeight == screen.ScreenID.WindowHeight &&
                screen.HostScreen.WindowRow - screen.ScreenID.WindowRow != 0) {
                ShiftArrayWindow(sRowSize, screen.ScreenID.WindowRow, screen.HostScreen.WindowRow, screen.ScreenID.WindowHeight);
                ShiftArrayWindow(sRowScaled, screen.ScreenID.WindowRow, screen.HostScreen.WindowRow, screen.ScreenID.WindowHeight);

                foreach (ClassicFieldLayout fieldLayout in screen.Fields.Select(field => field.Layout).Cast<ClassicFieldLayout>()) {
                    int top = fieldLayout.GetScalingTopRow(-999);
                    if (top != -999)
                       fieldLayout.ScalingTopRow = top + this.RowOffset;
                    int bottom = fieldLayout.GetScalingBottomRow(-999);
                    if (bottom != -999)
                       fieldLayout.ScalingBottomRow = bottom + this.RowOffset;
                }
            }

            // Fix 'row' column min/size arrays
            int i;
            // Columns before the window and after its right edge are zeroed, so ColumnToX and the
            // valid-column scans ignore them.
            for (i = 0; i < screen.HostScreen.WindowColumn; i++) {
                sColMin[i] = 0;
                sColSize[i] = 0;
                sColScaled[i] = 0;
            }
            for (i = screen.HostScreen.WindowColumn + screen.HostScreen.WindowWidth; i >= 0 && i < screen.HostScreen.LogicalColumns; i++) {
                sColMin[i] = 0;
                sColSize[i] = 0;
                sColScaled[i] = 0;
            }

            // Inside the window, including the one extra column, a column with no default size
            // also gets no minimum, so shrinking never forces it open.
            for (i = screen.HostScreen.WindowColumn; i >= 0 && i < screen.HostScreen.WindowColumn + screen.HostScreen.WindowWidth + 1; i++) {
                if (sColSize[i] == 0)
                    sColMin[i] = 0;
            }
            // Sanitise the 'column' column min/size arrays
            for (i = 0; i < screen.HostScreen.WindowRow; i++) {
                sRowMin[i] = 0;
                sRowSize[i] = 0;
                sRowScaled[i] = 0;
            }
            for (i = screen.HostScreen.WindowRow + screen.HostScreen.WindowHeight; i >= 0 && i < screen.HostScreen.LogicalRows; i++) {
                sRowMin[i] = 0;
                sRowSize[i] = 0;
                sRowScaled[i] = 0;
            }

            // Row version of the same rule. The row range has no extra entry past the window.
            for (i = screen.HostScreen.WindowRow; i >= 0 && i < screen.HostScreen.WindowRow + screen.HostScreen.WindowHeight; i++) {
                if (sRowSize[i] == 0)
                    sRowMin[i] = 0;
            }

            DumpLayout("------------------ Set row col size ----------------");
            LayoutRowColSize(true);
            DumpLayout("------------------ Layout row col size -------------");
            LayoutScreenSize();
            DumpLayout("------------------ Layout complete -----------------");
            DebugSingleton.Trace(LogCategory.ScreenLayout, "Setting window size to cx={0}, cy={1}", LayoutWidth, LayoutHeight);
        }

        /// <summary>
        /// Copies windowLength entries from sourceOffset to destinationOffset through a zeroed
        /// temporary array, so every entry outside the moved window ends up zero. With length 10,
        /// source 2, destination 4 and window 3, entries 2..4 move to 4..6 and all others become 0.
        /// The start indexes are clamped into the array, and the count is cut so neither side runs
        /// past its end.
        /// </summary>
        public static void ShiftArrayWindow(short[] targetArray, int sourceOffset, int destinationOffset, int windowLength) {
            short[] tempArray = new short[targetArray.Length];
            int sourceIndex = Math.Max(0, Math.Min(targetArray.Length - 1, sourceOffset));
            int destinationIndex = Math.Max(0, Math.Min(targetArray.Length - 1, destinationOffset));
            int countAtSource = Math.Min((targetArray.Length - sourceOffset), windowLength);
            int countAtDestination = Math.Min((targetArray.Length - destinationOffset), windowLength);
            Array.Copy(targetArray, sourceIndex, tempArray, destinationIndex, Math.Min(countAtSource, countAtDestination));
            Array.Copy(tempArray, targetArray, targetArray.Length);
        }

        // LayoutObjects::Initialise
        protected virtual void Initialise() {
            Screen screen = Screen;
            Screen bottomMost = screen.BottomMost;
            for (int i = screen.HostScreen.WindowColumn; i >= 0 && i < screen.HostScreen.WindowColumn + screen.HostScreen.WindowWidth + 1; i++) {
                if (bottomMost.HostScreen.LogicalColumns > 80) {
                    sColSize[i] = ClassicScreenLayout.CXCHAR132;
                    sColMin[i] = (short)Math.Max(1, 1);
                } else {
                    sColSize[i] = ClassicScreenLayout.CXCHAR80;
                    sColMin[i] = (short)Math.Max(1, 3);
                }
                sColScaled[i] = sColSize[i];
                bColUsed[i] = false;
            }
            for (int i = screen.HostScreen.WindowRow; i >= 0 && i < screen.HostScreen.WindowRow + screen.HostScreen.WindowHeight; i++) {
                if (bottomMost.HostScreen.LogicalRows > 24) {
                    sRowSize[i] = ClassicScreenLayout.CYCHAR132;
                    sRowMin[i] = (short)Math.Max(1, 1);
                } else {
                    sRowSize[i] = ClassicScreenLayout.CYCHAR80;
                    sRowMin[i] = (short)Math.Max(1, 3);
                }
                sRowScaled[i] = sRowSize[i];
                bRowUsed[i] = false;
            }

            // Zeroing these makes LeftOffset, TopOffset and Scale behave as "not laid out" until
            // ScaleScreen sets them again.
            LayoutWidth = 0;
            LayoutHeight = 0;
            LayoutDefaultWidth = 0;
            LayoutDefaultHeight = 0;
        }
        /// <summary>
        /// Lets each live, sizeable field work out its control size, then keeps its minimum width
        /// and height at 1 or more before the sizing passes read them.
        /// </summary>
        protected void LayoutCtrlSize() {
            Screen screen = Screen;
            for (int i = 0; i < screen.FieldCount; i++) {
                if (screen[i].HostField.IsZapped)
                    continue;
                if (!screen[i].IsSizeable())
                    continue;
                ClassicFieldLayout fieldLayout = (ClassicFieldLayout)screen[i].Layout;
                fieldLayout.SetCtrlSize();
                fieldLayout.MinWidth = Math.Max(fieldLayout.MinWidth, 1);
                fieldLayout.MinHeight = Math.Max(fieldLayout.MinHeight, 1);
            }
        }
        /// <summary>
        /// Builds every field's font at unscaled size. The false argument is what separates this
        /// from CreateScaledFonts.
        /// </summary>
        private void CreateUnscaledFonts() {
            Screen.Fields.Select(field => field.Layout).Cast<ClassicFieldLayout>().
                ForEach(fieldLayout => fieldLayout.CreateFont(false));
        }

        // LayoutObjects::LayoutMenuItems
        private void LayoutMenuItems() {
            Screen screen = Screen;
            int i, o, column;
            bool[] menus = new bool[ClassicScreenLayout.MAXCOLS + 1];
            Populate(menus, false);
            for (i = screen.FieldCount - 1; i >= 0; i--) {
                if (screen[i].HostField.IsZapped)
                    continue;
                if (screen[i].HostField.Type != FieldType.Menu)
                    continue;
                column = screen[i].HostField.AlignColumn;
                for (o = 2; o >= -2; o--) {
                    // The candidate column must be inside the window, including the one extra
                    // column, before the claimed flag is checked.
                    if (column + o >= screen.HostScreen.WindowColumn && column + o < screen.HostScreen.WindowColumn + screen.HostScreen.WindowWidth + 1 && menus[column + o]) {
                        screen[i].HostField.AlignColumn = column + o;
                        screen[i].HostField.AlignWidth = screen[i].HostField.AlignWidth - o;
                        break;
                    }
                }
                menus[screen[i].HostField.AlignColumn] = true;
            }
        }

        // LayoutObjects::LayoutRadioButtons
        private void LayoutRadioButtons() {
            Screen screen = Screen;
            Point[] offsets = new Point[screen.FieldCount];

            // Calculate maximum offsets
            for (int i = 0; i < screen.FieldCount; i++) {
                if (screen[i].HostField.IsZapped)
                    continue;
                if (screen[i].HostField.Type != FieldType.Choice)
                    continue;
                if (screen[i].Link == null)
                    continue;

                int index = screen[i].Link.HostField.Index;
                Point p = offsets[index];
                if (p.X == -1 || p.Y == -1)
                    continue;
                // A linked field lying to the right of or below any member disqualifies the whole
                // group.
                if (screen[i].Link.HostField.AlignColumn > screen[i].HostField.AlignColumn ||
                    screen[i].Link.HostField.AlignRow > screen[i].HostField.AlignRow) {
                    offsets[index] = new Point(-1, -1);
                    continue;
                }
                // Only the first member to arrive sets the shift. Later members just re-check it
                // against their own surroundings, so the group ends up with the shift allowed by
                // every member.
                if (p.X == 0 && p.Y == 0)
                    offsets[index] = p = new Point(screen[i].HostField.OutColumn - screen[i].HostField.AlignColumn,
                                               screen[i].HostField.OutRow - screen[i].HostField.AlignRow);
                if (p.X != 0 || p.Y != 0) {
                    CheckChoiceOffset(i, FieldType.Choice, FieldClass.None, ref p);
                    // A shift that CheckChoiceOffset cuts to zero on both axes is marked
                    // disqualified, so later members cannot bring it back.
                    if (p.X == 0 && p.Y == 0)
                        offsets[index] = new Point(-1, -1);
                    else
                        offsets[index] = p;
                }
            }
            // Apply maximum offsets
            for (int i = 0; i < screen.FieldCount; i++) {
                if (screen[i].HostField.IsZapped)
                    continue;
                if (screen[i].HostField.Type != FieldType.Choice)
                    continue;
                if (screen[i].Link == null)
                    continue;

                int index = screen[i].Link.HostField.Index;
                Point p = offsets[index];
                if (p.X == -1 || p.Y == -1)
                    continue;
                // A shift that would move this field to a negative column or row is skipped for
                // this field only.
                if (p.X < -screen[i].HostField.AlignColumn ||
                    p.Y < -screen[i].HostField.AlignRow)
                    continue;
                screen[i].HostField.AlignColumn = screen[i].HostField.AlignColumn + p.X;
                screen[i].HostField.AlignRow = screen[i].HostField.AlignRow + p.Y;
            }
        }

        // LayoutObjects::LayoutChoices()
        private void LayoutChoices() {
            // OA Screens handle choice layout in a different way to RM Screens.  Display of the field choice
            // marker is controlled with a different psp as OA Screens need to know the Field Type which has to be
            // obtained at the time the screen is Processed for Choice Fields.
            Screen screen = Screen;
            // Nothing to do when the host screen itself shows field choices.
            if (screen.HostScreen.ShowFieldChoices)
                return;

            Point[] offsets = new Point[screen.FieldCount];

            // Calculate maximum offsets
            for (int i = 0; i < screen.FieldCount; i++) {
                if (screen[i].HostField.IsZapped)
                    continue;
                if (screen[i].HostField.Class != FieldClass.Choice)
                    continue;
                if (screen[i].Link == null)
                    continue;
                if (screen[i].Link.HostField.Class != FieldClass.Option && screen[i].Link.HostField.Class != FieldClass.OptionLink)
                    continue;

                int index = screen[i].HostField.Index;
                Point p = offsets[index];
                if (p.X == -1 || p.Y == -1)
                    continue;
                if (screen[i].Link.HostField.AlignColumn > screen[i].HostField.AlignColumn ||
                    screen[i].Link.HostField.AlignRow > screen[i].HostField.AlignRow) {
                    offsets[index] = new Point(-1, -1);
                    continue;
                }
                if (p.X == 0 && p.Y == 0) {
                    int last = i;

                    // For the first calculation, the loop walks back over earlier fields on the
                    // same row that are choices sharing this link. For each one with that flag bit
                    // set, it takes the gap between consecutive choices off the shift. last tracks
                    // the previously visited sibling, so each gap is measured between neighbours.
                    for (int nextFldIndex = i - 1; nextFldIndex >= screen.HostScreen.RowFirst(screen[i].HostField.Row); nextFldIndex--) {
                        if (screen[nextFldIndex].HostField.Class == FieldClass.Choice &&
                                screen[nextFldIndex].Link == screen[i].Link) {
                            if ((screen[nextFldIndex].HostField.Flags & 0x01000000) == 0x01000000) {
                                int colOffset = screen[last].HostField.AlignColumn - screen[nextFldIndex].HostField.AlignColumn;
                                int rowOffset = screen[last].HostField.AlignRow - screen[nextFldIndex].HostField.AlignRow;
                                offsets[index] = p = new Point(p.X - colOffset, p.Y - rowOffset);
                            }
                            last = nextFldIndex;
                        }
                    }

                }
                if (p.X != 0 || p.Y != 0) {
                    // The overlap check here excludes siblings by class rather than by type,
                    // because these fields are grouped by FieldClass.Choice.
                    CheckChoiceOffset(i, FieldType.None, FieldClass.Choice, ref p);
                    if (p.X == 0 && p.Y == 0)
                        offsets[index] = new Point(-1, -1);
                    else
                        offsets[index] = p;
                }
            }
            // Apply maximum offsets
            for (int i = 0; i < screen.FieldCount; i++) {
                if (screen[i].HostField.IsZapped)
                    continue;
                if (screen[i].HostField.Class != FieldClass.Choice)
                    continue;
                if (screen[i].Link == null)
                    continue;

                int index = screen[i].HostField.Index;
                Point p = offsets[index];
                if (p.X == -1 || p.Y == -1)
                    continue;
                screen[i].HostField.AlignColumn = screen[i].HostField.AlignColumn + p.X;
                screen[i].HostField.AlignRow = screen[i].HostField.AlignRow + p.Y;
            }
        }

        // LayoutObjects::LayoutRowColSize
        private void LayoutRowColSize(bool bChanged) {
            Screen screen = Screen;

            int i, iNext = -1;
            // The start value is the smallest positive normal float, and the comparison is strict.
            // A field whose average is zero or negative is therefore never picked and simply stays
            // outside the pass.
            float cxAvgMax = ClassicScreenLayout.FloatMinValue;

            // DONE is cleared first so flags left by an earlier run cannot hide fields.
            foreach (Field field in screen.Fields)
                field.HostField.Flags &= ~FieldFlags.DONE;

            while (true) {
                iNext = -1;
                cxAvgMax = ClassicScreenLayout.FloatMinValue;
                for (i = 0; i < screen.FieldCount; i++) {
                    Field field = screen[i];
                    if (field.HostField.IsZapped)
                        continue;
                    if (!field.IsSizeable())
                        continue;
                    if (field.HostField.Type == FieldType.Subfile)
                        continue;
                    if ((screen[i].HostField.Flags & FieldFlags.DONE) == FieldFlags.DONE)
                        continue;
                    // A non-original field whose aligned row differs from its real row takes no
                    // part in sizing.
                    if (!field.HostField.IsOriginal && field.HostField.Row != field.HostField.AlignRow)
                        continue;
                    ClassicFieldLayout fieldLayout = (ClassicFieldLayout)field.Layout;
                    // Strictly greater keeps the earliest field among equal averages, so ties go
                    // in field order.
                    if (fieldLayout.AverageWidth > cxAvgMax) {
                        cxAvgMax = fieldLayout.AverageWidth;
                        iNext = i;
                        if (LayoutManager.DEBUG_LAYOUT)
                            DebugSingleton.Trace(LogCategory.ScreenLayout, "layoutRowColSize: iNext: {0}, cxAvgMax: {1:0.000000}, screen[i].cxAvg: {2:0.000000}", iNext, cxAvgMax, ((ClassicFieldLayout)screen[i].Layout).AverageWidth);
                    }
                }
                if (LayoutManager.DEBUG_LAYOUT)
                    DebugSingleton.Trace(LogCategory.ScreenLayout, "layoutRowColSize: processing iNext: {0}", iNext);
                if (iNext == -1)
                    break;
                Field fieldNext = screen[iNext];
                ClassicFieldLayout fieldLayoutNext = (ClassicFieldLayout)fieldNext.Layout;

                // The field is marked before it is dispatched, so the loop ends even when no path
                // below uses the field.
                fieldNext.HostField.Flags |= FieldFlags.DONE;

                if (fieldNext.HostField.Type == FieldType.Any || fieldNext.HostField.Type == FieldType.Pan) {
                    if (screen.IsOpenAccessScreen)
                        continue;
                    LayoutUnchangedFieldCols(screen[iNext], bChanged);
                    continue;
                }
                ScaleProperties scaleProps = new ScaleProperties(fieldLayoutNext);
                if (scaleProps.LeftCol != -999 &&
                    scaleProps.RightCol != -999) {

                    LayoutChangedFieldCols(screen[iNext], scaleProps);
                    continue;
                }
                if (!fieldNext.IsAdded)
                    LayoutUnchangedFieldCols(screen[iNext], bChanged);
            }

            // DONE is cleared between passes so the row pass sees every field again.
            foreach (Field field in screen.Fields)
                field.HostField.Flags &= ~FieldFlags.DONE;

            // Only layout sizes which don't appear in any scaling PSP
            if (LayoutManager.DEBUG_LAYOUT)
                DebugSingleton.Trace(LogCategory.ScreenLayout, "Checking column sizes");
            // For each window cell, the left, center and right minima are added up. A summed
            // offset above 256 means more than one demand landed in the cell, so the total is
            // scaled by 256 / offset. For example, center 20 (256) plus right 10 (128) gives 30 *
            // 256 / 384 = 20. The result then raises the column's scaled, default and minimum
            // widths.
            for (int column = screen.HostScreen.WindowColumn; column >= 0 && column < ClassicScreenLayout.MAXCOLS && column < screen.HostScreen.WindowColumn + screen.HostScreen.WindowWidth + 1; column++) {
                for (int row = screen.HostScreen.WindowRow; row >= 0 && row < ClassicScreenLayout.MAXROWS && row < screen.HostScreen.WindowRow + screen.HostScreen.WindowHeight; row++) {
                    int cxMin = aLeftMin[ClassicScreenLayout.INDEX(column, row)] + aCenterMin[ClassicScreenLayout.INDEX(column, row)] + aRightMin[ClassicScreenLayout.INDEX(column, row)];
                    if (cxMin == 0)
                        continue;
                    if (aHorzOffset[ClassicScreenLayout.INDEX(column, row)] > 256) {
                        // NOTICE: Set min to account for fraction in offset
                        if (LayoutManager.DEBUG_LAYOUT)
                            DebugSingleton.Trace(LogCategory.ScreenLayout, "  Column {0} minimum reduced from {1} to {2} at row {3}", column, cxMin, (cxMin * 256L / aHorzOffset[ClassicScreenLayout.INDEX(column, row)]), row);
                        cxMin = Win32Pinvoke.MulDiv(cxMin, 256, aHorzOffset[ClassicScreenLayout.INDEX(column, row)]);
                    }
                    // Columnar screens cap the cell demand at the column's current default width,
                    // so columns there never grow past their defaults.
                    if (screen.Layout == LayoutEngine.Columnar)
                        cxMin = Math.Min(cxMin, sColSize[column]);
                    if (sColScaled[column] < cxMin) {
                        if (LayoutManager.DEBUG_LAYOUT)
                            DebugSingleton.Trace(LogCategory.ScreenLayout, "  Column {0} scaled changed from {1} to {2} at row {3}", column, sColScaled[column], cxMin, row);
                        sColScaled[column] = (short)cxMin;
                    }
                    if (sColSize[column] < cxMin) {
                        if (LayoutManager.DEBUG_LAYOUT)
                            DebugSingleton.Trace(LogCategory.ScreenLayout, "  Column {0} default changed from {1} to {2} at row {3}", column, sColSize[column], cxMin, row);
                        sColSize[column] = (short)cxMin;
                    }
                    if (sColMin[column] < cxMin) {
                        if (LayoutManager.DEBUG_LAYOUT)
                            DebugSingleton.Trace(LogCategory.ScreenLayout, "  Column {0} minimum changed from {1} to {2} at row {3}", column, sColMin[column], cxMin, row);
                        sColMin[column] = (short)cxMin;
                    }
                }
            }

            // Find (other) minimum/default width in descending order
            while (true) {
                iNext = -1;
                cxAvgMax = ClassicScreenLayout.FloatMinValue;
                for (i = 0; i < screen.FieldCount; i++) {
                    Field field = screen[i];
                    if (field.HostField.IsZapped)
                        continue;
                    if (!field.IsSizeable())
                        continue;
                    if (field.HostField.Type == FieldType.Subfile)
                        continue;
                    if ((screen[i].HostField.Flags & FieldFlags.DONE) == FieldFlags.DONE)
                        continue;
                    if (!field.HostField.IsOriginal && field.HostField.Row != field.HostField.AlignRow)
                        continue;
                    ClassicFieldLayout fieldLayout = (ClassicFieldLayout)field.Layout;
                    if (fieldLayout.AverageHeight > cxAvgMax) {
                        cxAvgMax = fieldLayout.AverageHeight;
                        iNext = i;
                    }
                }
                if (iNext == -1)
                    break;
                Field fieldNext = screen[iNext];
                ClassicFieldLayout fieldLayoutNext = (ClassicFieldLayout)fieldNext.Layout;

                fieldNext.HostField.Flags |= FieldFlags.DONE;

                if (fieldNext.HostField.Type == FieldType.Any || fieldNext.HostField.Type == FieldType.Pan) {
                    if (screen.IsOpenAccessScreen)
                        continue;
                    LayoutUnchangedFieldRows(screen[iNext], bChanged);
                    continue;
                }
                ScaleProperties scaleProps = new ScaleProperties(fieldLayoutNext);
                if (scaleProps.TopRow != -999 &&
                    scaleProps.BottomRow != -999) {
                    LayoutChangedFieldRows(screen[iNext], scaleProps);
                    continue;
                }
                if (!fieldNext.IsAdded)
                    LayoutUnchangedFieldRows(screen[iNext], bChanged);
            }

            // Only layout sizes which don't appear in any scaling PSP
            if (LayoutManager.DEBUG_LAYOUT)
                DebugSingleton.Trace(LogCategory.ScreenLayout, "Checking row sizes");
            // Row version of the cell check, using the top, middle and bottom minima and the
            // vertical offsets.
            for (int row = screen.HostScreen.WindowRow; row >= 0 && row < ClassicScreenLayout.MAXROWS && row < screen.HostScreen.WindowRow + screen.HostScreen.WindowHeight; row++) {
                for (int column = screen.HostScreen.WindowColumn; column >= 0 && column < ClassicScreenLayout.MAXCOLS && column < screen.HostScreen.WindowColumn + screen.HostScreen.WindowWidth + 1; column++) {
                    int cyMin = aTopMin[ClassicScreenLayout.INDEX(column, row)] + aMiddleMin[ClassicScreenLayout.INDEX(column, row)] + aBottomMin[ClassicScreenLayout.INDEX(column, row)];
                    if (cyMin == 0)
                        continue;
                    if (aVertOffset[ClassicScreenLayout.INDEX(column, row)] > 256) {
                        // NOTICE: Set min to account for fraction in offset
                        if (LayoutManager.DEBUG_LAYOUT)
                            DebugSingleton.Trace(LogCategory.ScreenLayout, "  Row {0} minimum reduced from {1} to {2} at column {3}", row, cyMin, (cyMin * 256L / aVertOffset[ClassicScreenLayout.INDEX(column, row)]), column);
                        cyMin = Win32Pinvoke.MulDiv(cyMin, 256, aVertOffset[ClassicScreenLayout.INDEX(column, row)]);
                    }
                    if (screen.Layout == LayoutEngine.Columnar)
                        cyMin = Math.Min(cyMin, sRowSize[row]);
                    if (sRowScaled[row] < cyMin) {
                        if (LayoutManager.DEBUG_LAYOUT)
                            DebugSingleton.Trace(LogCategory.ScreenLayout, "  Row {0} scaled changed from {1} to {2} at column {3}", row, sRowScaled[row], cyMin, column);
                        sRowScaled[row] = (short)cyMin;
                    }
                    if (sRowSize[row] < cyMin) {
                        if (LayoutManager.DEBUG_LAYOUT)
                            DebugSingleton.Trace(LogCategory.ScreenLayout, "  Row {0} default changed from {1} to {2} at column {3}", row, sRowSize[row], cyMin, column);
                        sRowSize[row] = (short)cyMin;
                    }
                    if (sRowMin[row] < cyMin) {
                        if (LayoutManager.DEBUG_LAYOUT)
                            DebugSingleton.Trace(LogCategory.ScreenLayout, "  Row {0} minimum changed from {1} to {2} at column {3}", row, sRowMin[row], cyMin, column);
                        sRowMin[row] = (short)cyMin;
                    }
                }
            }

            // Subfiles run last so their row heights and scroll bar column replace what the field
            // passes produced.
            LayoutSubfiles();
        }

        // ---------------------------------------------------------------------
        // layout unchanged columns
        // ---------------------------------------------------------------------

        // ASSUMPTION: pFld is an unchanged field
        // LayoutObjects::LayoutUnchangedFieldCols
        private void LayoutUnchangedFieldCols(Field field, bool bChanged) {
            Screen screen = Screen;

            int i, j, cxNew, cxMinNew;
            ClassicFieldLayout fieldLayout = (ClassicFieldLayout)field.Layout;

            if (LayoutManager.DEBUG_LAYOUT)
                DebugSingleton.Trace(LogCategory.ScreenLayout, "Checking unchanged field {0} columns: size = {1}, min = {2}, class = {3}, text = {4}", field.Index, fieldLayout.LayoutWidth, fieldLayout.MinWidth, field.HostField.Class, field.HostField.Text);
            int cxSize = fieldLayout.LayoutWidth, cxMin = fieldLayout.MinWidth;
            int nWidth = field.HostField.AlignWidth;
            // Current pixel span of the field's columns, used as the base for proportional shares
            // when saved arrays are in play.
            int cx_default = ColumnToX(field.HostField.AlignColumn + nWidth) - ColumnToX(field.HostField.AlignColumn);
            for (i = field.HostField.AlignColumn; i >= 0 && i < ClassicScreenLayout.MAXCOLS && i < field.HostField.AlignColumn + field.HostField.AlignWidth && i <= screen.HostScreen.WindowColumn + screen.HostScreen.WindowWidth; i++) {
                if (nWidth == 0)
                    break;
                if (!bChanged) {
                    // Fresh layouts split the remaining width evenly, rounding half up. A 50-pixel
                    // field over 4 columns gives 13, then 37 / 3 = 12, then 25 / 2 = 13, then 12.
                    cxNew = (int)((double)cxSize / (double)nWidth + 0.5);
                    cxMinNew = (int)((double)cxMin / (double)nWidth + 0.5);
                } else {
                    // With saved arrays, each column gets the share its saved default width holds
                    // in the remaining span. With cxSize 60, a 6-pixel column and a 30-pixel span,
                    // that is 12. If the span is zero, the even split is used instead.
                    if (cx_default != 0) {
                        cxNew = Win32Pinvoke.MulDiv(cxSize, sColSize[i], cx_default);
                        cxMinNew = Win32Pinvoke.MulDiv(cxMin, sColSize[i], cx_default);
                    } else {
                        // NOTICE: DS is very tight at this point
                        cxNew = (int)((double)cxSize / (double)nWidth + 0.5);
                        cxMinNew = (int)((double)cxMin / (double)nWidth + 0.5);
                    }
                }
                // A column never takes less than its default width, and the larger value is what
                // gets taken off cxSize, so later columns receive less.
                if (cxNew < sColSize[i])
                    cxNew = sColSize[i];

                // The minimum is raised to the largest center minimum already in this column
                // across all window rows. Every row of the column therefore asks for the same
                // floor.
                for (j = screen.HostScreen.WindowRow; j >= 0 && j < ClassicScreenLayout.MAXROWS && j < screen.HostScreen.WindowRow + screen.HostScreen.WindowHeight; j++) {
                    if (cxMinNew < aCenterMin[ClassicScreenLayout.INDEX(i, j)])
                        cxMinNew = aCenterMin[ClassicScreenLayout.INDEX(i, j)];
                }

                // Each covered row records the raised center minimum and adds a full cell (256) to
                // the offset tally, which the cell check in LayoutRowColSize later divides by.
                for (j = field.HostField.AlignRow; j >= 0 && j < ClassicScreenLayout.MAXROWS && j < field.HostField.AlignRow + field.HostField.AlignHeight; j++) {
                    if (aCenterMin[ClassicScreenLayout.INDEX(i, j)] < cxMinNew) {
                        if (LayoutManager.DEBUG_LAYOUT)
                            DebugSingleton.Trace(LogCategory.ScreenLayout, "  Column {0} row {1} center minimum changed from {2} to {3} by field {4}", i, j, aCenterMin[ClassicScreenLayout.INDEX(i, j)], cxMinNew, field.Index);
                        aCenterMin[ClassicScreenLayout.INDEX(i, j)] = cxMinNew;
                        aHorzOffset[ClassicScreenLayout.INDEX(i, j)] += 256;
                    }
                }
                cxSize = Math.Max(0, cxSize - cxNew);
                cxMin = Math.Max(0, cxMin - cxMinNew);
                // The span shrinks by this column's default width, so the next column's proportion
                // is taken from what remains.
                if (cx_default != 0)
                    cx_default -= sColSize[i];

                nWidth--;
                bColUsed[i] = true;
            }
        }

        // ---------------------------------------------------------------------
        // layout unchanged rows
        // ---------------------------------------------------------------------

        // ASSUMPTION: pFld is an unchanged field
        // LayoutObjects::LayoutUnchangedFieldRows
        private void LayoutUnchangedFieldRows(Field field, bool bChanged) {
            Screen screen = Screen;

            int i, j, cyNew, cyMinNew;
            ClassicFieldLayout fieldLayout = (ClassicFieldLayout)field.Layout;

            if (LayoutManager.DEBUG_LAYOUT)
                DebugSingleton.Trace(LogCategory.ScreenLayout, "Checking unchanged field {0} rows: size = {1}, min = {2}, class = {3}, text = {4}", field.Index, fieldLayout.LayoutHeight, fieldLayout.MinHeight, field.HostField.Class, field.HostField.Text);
            int cySize = fieldLayout.LayoutHeight, cyMin = fieldLayout.MinHeight;
            int nHeight = field.HostField.AlignHeight;
            int cy_default = RowToY(field.HostField.AlignRow + nHeight) - RowToY(field.HostField.AlignRow);
            for (j = field.HostField.AlignRow; j >= 0 && j < ClassicScreenLayout.MAXROWS && j < field.HostField.AlignRow + field.HostField.AlignHeight; j++) {
                if (nHeight == 0)
                    break;
                if (!bChanged) {
                    cyNew = (int)((double)cySize / (double)nHeight + 0.5);
                    cyMinNew = (int)((double)cyMin / (double)nHeight + 0.5);
                } else {
                    if (cy_default != 0) {
                        cyNew = Win32Pinvoke.MulDiv(cySize, sRowSize[j], cy_default);
                        cyMinNew = Win32Pinvoke.MulDiv(cyMin, sRowSize[j], cy_default);
                    } else {
                        // NOTICE: DS is very tight at this point
                        cyNew = (int)((double)cySize / (double)nHeight + 0.5);
                        cyMinNew = (int)((double)cyMin / (double)nHeight + 0.5);
                    }
                }
                if (cyNew < sRowSize[j])
                    cyNew = sRowSize[j];

                // Unlike the column version, this scan stops before the extra column past the
                // window.
                for (i = screen.HostScreen.WindowColumn; i >= 0 && i < ClassicScreenLayout.MAXCOLS && i < screen.HostScreen.WindowColumn + screen.HostScreen.WindowWidth; i++) {
                    if (cyMinNew < aMiddleMin[ClassicScreenLayout.INDEX(i, j)])
                        cyMinNew = aMiddleMin[ClassicScreenLayout.INDEX(i, j)];
                }

                for (i = field.HostField.AlignColumn; i >= 0 && i < ClassicScreenLayout.MAXCOLS && i < field.HostField.AlignColumn + field.HostField.AlignWidth; i++) {
                    if (aMiddleMin[ClassicScreenLayout.INDEX(i, j)] < cyMinNew) {
                        if (LayoutManager.DEBUG_LAYOUT)
                            DebugSingleton.Trace(LogCategory.ScreenLayout, "  Column {0} row {1} middle minimum changed from {2} to {3} by field {4}", i, j, aMiddleMin[ClassicScreenLayout.INDEX(i, j)], cyMinNew, field.Index);
                        aMiddleMin[ClassicScreenLayout.INDEX(i, j)] = cyMinNew;
                        aVertOffset[ClassicScreenLayout.INDEX(i, j)] += 256;
                    }
                }
                cySize = Math.Max(0, cySize - cyNew);
                cyMin = Math.Max(0, cyMin - cyMinNew);
                if (cy_default != 0)
                    cy_default -= sRowSize[j];
                nHeight--;
                bRowUsed[j] = true;
            }
        }

        // ---------------------------------------------------------------------
        // layout changed columns
        // ---------------------------------------------------------------------

        // ASSUMPTION: pFld is a changed field
        // LayoutObjects::LayoutChangedFieldCols
        private void LayoutChangedFieldCols(Field field, ScaleProperties scaleProps) {
            Screen screen = Screen;

            int cxSize, cxMin;

            ClassicFieldLayout fieldLayout = (ClassicFieldLayout)field.Layout;

            if (LayoutManager.DEBUG_LAYOUT)
                DebugSingleton.Trace(LogCategory.ScreenLayout, "Checking changed field {0} columns: size = {1}, min = {2}, class = {3}, text = {4}", field.Index, fieldLayout.LayoutWidth, fieldLayout.MinWidth, field.HostField.Class, field.HostField.Text);
            cxSize = fieldLayout.LayoutWidth;
            cxMin = fieldLayout.MinWidth;

            int firstValidColumn;
            // First and last columns with a non-zero scaled width. An edge outside them has no
            // neighbouring column to record a minimum in.
            for (firstValidColumn = 0; firstValidColumn < this.sColScaled.Length && this.sColScaled[firstValidColumn] == 0; firstValidColumn++)
            { ; }

            int lastValidColumn;
            // The scan starts at LogicalColumns + 1, which the two spare column entries cover.
            for (lastValidColumn = screen.HostScreen.LogicalColumns + 1; lastValidColumn > 0 && this.sColScaled[lastValidColumn] == 0; lastValidColumn--)
            { ; }

            int rowFrom;
            int rowTo;
            // The cell rows to mark come from the field's row anchors, moved up one row when an
            // offset is negative because that edge then sits in the row above. Without row
            // anchors, the aligned rows are used.
            if (scaleProps.TopRow != -999 && scaleProps.BottomRow != -999) {
                rowFrom = (scaleProps.TopOffset < 0 ? Math.Max((scaleProps.TopRow - 1), 0) : scaleProps.TopRow);
                rowTo = (scaleProps.BottomOffset < 0 ? Math.Max((scaleProps.BottomRow - 1), 0) : scaleProps.BottomRow);
            } else {
                rowFrom = field.HostField.AlignRow;
                rowTo = (field.HostField.AlignRow + field.HostField.AlignHeight) - 1;
            }

            // A negative left offset reaches back into column LeftCol - 1 by -offset/256 of that
            // column. An offset of -128 on a 12-pixel column gives 6 pixels. Those pixels and up
            // to LeftMin of the minimum come off the field's totals.
            if (scaleProps.LeftOffset != 0) {
                if (scaleProps.LeftCol == 0)
                    scaleProps.LeftCol = 1;
                int cx_default = this.sColSize[scaleProps.LeftCol - 1] * (-scaleProps.LeftOffset) / 256;
                int cxMinNew = Math.Min(scaleProps.LeftMin, fieldLayout.MinWidth);

                // At or before the first valid column there is no column to record into, so only
                // the totals are reduced.
                if (scaleProps.LeftCol <= firstValidColumn) {
                    cxSize = Math.Max(0, cxSize - cx_default);
                    cxMin = Math.Max(0, cxMin - cxMinNew);
                } else {
                    if (field.Visible) {
                        for (int row = rowFrom; row >= 0 && row < ClassicScreenLayout.MAXROWS && row <= rowTo; row++) {
                            if (aRightMin[ClassicScreenLayout.INDEX(scaleProps.LeftCol - 1, row)] < cxMinNew) {
                                if (LayoutManager.DEBUG_LAYOUT)
                                    DebugSingleton.Trace(LogCategory.ScreenLayout, "  Column {0} row {1} right minimum changed from {2} to {3} by field {4}", scaleProps.LeftCol - 1, row, aRightMin[ClassicScreenLayout.INDEX(scaleProps.LeftCol - 1, row)], cxMinNew, field.Index);
                                aRightMin[ClassicScreenLayout.INDEX(scaleProps.LeftCol - 1, row)] = cxMinNew;
                                // Subtracting the negative offset adds its size to the tally, so
                                // an offset of -128 adds half a cell for the cell check in
                                // LayoutRowColSize.
                                aHorzOffset[ClassicScreenLayout.INDEX(scaleProps.LeftCol - 1, row)] -= scaleProps.LeftOffset;
                            }
                        }
                    }
                    cxSize = Math.Max(0, cxSize - cx_default);
                    cxMin = Math.Max(0, cxMin - cxMinNew);
                    bColUsed[scaleProps.LeftCol - 1] = true;
                }
            }
            // A right offset claims RightOffset/256 of column RightCol past the right anchor. An
            // offset of 64 on a 6-pixel column gives 1 pixel. It is recorded as that column's left
            // minimum.
            if (scaleProps.RightOffset != 0) {
                int cx_default = sColSize[scaleProps.RightCol] * scaleProps.RightOffset / 256;
                int cxMinNew = Math.Min(scaleProps.RightMin, fieldLayout.MinWidth);
                if (scaleProps.RightCol > lastValidColumn) {
                    cxSize = Math.Max(0, cxSize - cx_default);
                    cxMin = Math.Max(0, cxMin - cxMinNew);
                } else {
                    cxMinNew = Math.Min(scaleProps.RightMin, fieldLayout.MinWidth);
                    if (field.Visible) {
                        for (int row = rowFrom; row >= 0 && row < ClassicScreenLayout.MAXROWS && row <= rowTo; row++) {
                            if (aLeftMin[ClassicScreenLayout.INDEX(scaleProps.RightCol, row)] < cxMinNew) {
                                if (LayoutManager.DEBUG_LAYOUT)
                                    DebugSingleton.Trace(LogCategory.ScreenLayout, "  Column {0} row {1} left minimum changed from {2} to {3} by field {4}", scaleProps.RightCol, row, aLeftMin[ClassicScreenLayout.INDEX(scaleProps.RightCol, row)], cxMinNew, field.Index);
                                aLeftMin[ClassicScreenLayout.INDEX(scaleProps.RightCol, row)] = cxMinNew;
                                aHorzOffset[ClassicScreenLayout.INDEX(scaleProps.RightCol, row)] += scaleProps.RightOffset;
                            }
                        }
                    }
                    cxSize = Math.Max(0, cxSize - cx_default);
                    cxMin = Math.Max(0, cxMin - cxMinNew);
                    bColUsed[scaleProps.RightCol] = true;
                }
            }

            // The interior columns LeftCol up to RightCol - 1 each take their default width. The
            // minimum is shared in proportion: cxMin 30, cxSize 60 and a 6-pixel column give 3.
            // Once cxSize reaches zero, the remaining columns take nothing.
            for (int column = scaleProps.LeftCol; column >= 0 && column < ClassicScreenLayout.MAXCOLS && column < scaleProps.RightCol; column++) {
                int cxNew;
                int cxMinNew;
                // Hidden fields take no space, but the columns are still marked used below so
                // LayoutDefault does not trim them.
                if (field.Visible) {
                    if (cxSize == 0) {
                        cxNew = cxMinNew = 0;
                    } else {
                        cxNew = sColSize[column];
                        cxMinNew = Win32Pinvoke.MulDiv(cxMin, cxNew, cxSize);
                    }
                    if (cxNew < sColSize[column])
                        cxNew = sColSize[column];
                    for (int row = screen.HostScreen.WindowRow; row >= 0 && row < ClassicScreenLayout.MAXROWS && row < screen.HostScreen.WindowRow + screen.HostScreen.WindowHeight; row++) {
                        if (cxMinNew < aCenterMin[ClassicScreenLayout.INDEX(column, row)])
                            cxMinNew = aCenterMin[ClassicScreenLayout.INDEX(column, row)];
                    }
                    for (int row = rowFrom; row >= 0 && row < ClassicScreenLayout.MAXROWS && row <= rowTo; row++) {
                        // Find the most offset centre min
                        if (aCenterMin[ClassicScreenLayout.INDEX(column, row)] < cxMinNew) {
                            if (LayoutManager.DEBUG_LAYOUT)
                                DebugSingleton.Trace(LogCategory.ScreenLayout, "  Column {0} row {1} center minimum changed from {2} to {3} by field {4}", column, row, aCenterMin[ClassicScreenLayout.INDEX(column, row)], cxMinNew, field.Index);
                            aCenterMin[ClassicScreenLayout.INDEX(column, row)] = cxMinNew;
                            aHorzOffset[ClassicScreenLayout.INDEX(column, row)] += 256;
                        }
                    }
                    cxSize = Math.Max(0, cxSize - cxNew);
                    cxMin = Math.Max(0, cxMin - cxMinNew);
                }

                // Ensure this column is only checked for default min's and sizes
                bColUsed[column] = true;
            }
        }

        // ---------------------------------------------------------------------
        // layout changed rows
        // ---------------------------------------------------------------------

        // ASSUMPTION: pFld is a changed field
        // LayoutObjects::LayoutChangedFieldRows
        private void LayoutChangedFieldRows(Field field, ScaleProperties scaleProps) {
            Screen screen = Screen;

            int cySize, cyMin;
            ClassicFieldLayout fieldLayout = (ClassicFieldLayout)field.Layout;

            if (LayoutManager.DEBUG_LAYOUT)
                DebugSingleton.Trace(LogCategory.ScreenLayout, "Checking changed field {0} rows: size = {1}, min = {2}, class = {3}, text = {4}", field.Index, fieldLayout.LayoutHeight, fieldLayout.MinHeight, field.HostField.Class, field.HostField.Text);
            cySize = fieldLayout.LayoutHeight;
            cyMin = fieldLayout.MinHeight;

            int firstValidRow;
            int lastValidRow = screen.HostScreen.LogicalRows;
            // When every scaled row is zero, the first valid row is 0 and the last stays at
            // LogicalRows. Otherwise both are found by scanning the non-zero entries.
            if (this.sRowScaled.All(x => x == 0)) {
                firstValidRow = 0;
            } else {
                for (firstValidRow = 0; firstValidRow < this.sRowScaled.Length && this.sRowScaled[firstValidRow] == 0; firstValidRow++)
                { ; }
                for (; 0 < lastValidRow && sRowScaled[lastValidRow] == 0; lastValidRow--) { ; }
            }


            int columnFrom;
            int columnTo;
            if (scaleProps.LeftCol != -999 && scaleProps.RightCol != -999) {
                columnFrom = (scaleProps.LeftOffset < 0 ? Math.Max((scaleProps.LeftCol - 1), 0) : scaleProps.LeftCol);
                columnTo = (scaleProps.RightOffset < 0 ? Math.Max((scaleProps.RightCol - 1), 0) : scaleProps.RightCol);
            } else {
                columnFrom = field.HostField.AlignColumn;
                columnTo = (field.HostField.AlignColumn + field.HostField.AlignWidth) - 1;
            }

            if (0 != scaleProps.TopOffset) {
                // The index is kept at 0 or more. The branch that writes to row TopRow - 1 runs
                // only when TopRow is above firstValidRow, which is at least 0, so that index is
                // valid there too.
                var cy_default = sRowSize[Math.Max(scaleProps.TopRow - 1, 0)] * (-scaleProps.TopOffset) / 256;
                var cyMinNew = Math.Min(scaleProps.TopMin, fieldLayout.MinHeight);

                if (scaleProps.TopRow <= firstValidRow) {
                    cySize = Math.Max(0, cySize - cy_default);
                    cyMin = Math.Max(0, cyMin - cyMinNew);
                } else {
                    if (field.Visible)
                        for (var column = columnFrom; column >= 0 && column < ClassicScreenLayout.MAXCOLS && column <= columnTo; column++) {
                            if (aBottomMin[ClassicScreenLayout.INDEX(column, scaleProps.TopRow - 1)] < cyMinNew) {
                                if (LayoutManager.DEBUG_LAYOUT)
                                    DebugSingleton.Trace(LogCategory.ScreenLayout, "  Column {0} row {1} bottom minimum changed from {2} to {3} by field {4}", column, scaleProps.TopRow, aBottomMin[ClassicScreenLayout.INDEX(column, scaleProps.TopRow - 1)], scaleProps.TopMin, field.Index);
                                aBottomMin[ClassicScreenLayout.INDEX(column, scaleProps.TopRow - 1)] = cyMinNew;
                                aVertOffset[ClassicScreenLayout.INDEX(column, scaleProps.TopRow - 1)] -= scaleProps.TopOffset;
                            }
                        }

                    cySize = Math.Max(0, cySize - cy_default);
                    cyMin = Math.Max(0, cyMin - cyMinNew);
                    bRowUsed[scaleProps.TopRow - 1] = true;
                }
            }
            if (scaleProps.BottomOffset != 0) {
                int cy_default = sRowSize[scaleProps.BottomRow] * scaleProps.BottomOffset / 256;
                int cyMinNew = Math.Min(scaleProps.BottomMin, fieldLayout.MinHeight);
                if (scaleProps.BottomRow > lastValidRow) {
                    // Past the last valid row, this branch takes BottomMin, not the claimed part
                    // of the row, off both running totals.
                    cySize = Math.Max(0, cySize - scaleProps.BottomMin);
                    cyMin = Math.Max(0, cyMin - scaleProps.BottomMin);
                } else {
                    cyMinNew = Math.Min(scaleProps.BottomMin, fieldLayout.MinHeight);

                    if (field.Visible) {
                        for (int column = columnFrom; column >= 0 && column < ClassicScreenLayout.MAXCOLS && column <= columnTo; column++) {
                            if (aTopMin[ClassicScreenLayout.INDEX(column, scaleProps.BottomRow)] < cyMinNew) {
                                if (LayoutManager.DEBUG_LAYOUT)
                                    DebugSingleton.Trace(LogCategory.ScreenLayout, "  Column {0} row {1} top minimum changed from {2} to {3} by field {4}", column, scaleProps.BottomRow, aTopMin[ClassicScreenLayout.INDEX(column, scaleProps.BottomRow)], scaleProps.BottomMin, field.Index);
                                aTopMin[ClassicScreenLayout.INDEX(column, scaleProps.BottomRow)] = cyMinNew;
                                aVertOffset[ClassicScreenLayout.INDEX(column, scaleProps.BottomRow)] += scaleProps.BottomOffset;
                            }
                        }

                    }

                    cySize = Math.Max(0, cySize - cy_default);
                    cyMin = Math.Max(0, cyMin - cyMinNew);
                    bRowUsed[scaleProps.BottomRow] = true;
                }
            }

            // Interior rows TopRow up to BottomRow - 1 take their default heights, and the minimum
            // is spread in proportion, as in the column version.
            for (int row = scaleProps.TopRow; row >= 0 && row < ClassicScreenLayout.MAXROWS && row < scaleProps.BottomRow; row++) {
                int cyNew;
                int cyMinNew;

                if (field.Visible) {
                    if (cySize == 0) {
                        cyNew = 0;
                        cyMinNew = 0;
                    }
                    else {
                        cyNew = sRowSize[row];
                        cyMinNew = Win32Pinvoke.MulDiv(cyMin, cyNew, cySize);
                    }
                    cyNew = Math.Max(cyNew, (int)sRowSize[row]);

                    for (int column = screen.HostScreen.WindowColumn; column >= 0 && column < ClassicScreenLayout.MAXCOLS && column < screen.HostScreen.WindowColumn + screen.HostScreen.WindowWidth; column++) {
                        if (cyMinNew < aMiddleMin[ClassicScreenLayout.INDEX(column, row)])
                            cyMinNew = aMiddleMin[ClassicScreenLayout.INDEX(column, row)];
                    }


                    for (int column = columnFrom; column >= 0 && column < ClassicScreenLayout.MAXCOLS && column <= columnTo; column++) {
                        // Find the most offset centre min
                        if (aMiddleMin[ClassicScreenLayout.INDEX(column, row)] < cyMinNew) {
                            if (LayoutManager.DEBUG_LAYOUT)
                                DebugSingleton.Trace(LogCategory.ScreenLayout, "  Column {0} row {1} middle minimum changed from {2} to {3} by field {4}", column, row, aMiddleMin[ClassicScreenLayout.INDEX(column, row)], cyMinNew, field.Index);
                            aMiddleMin[ClassicScreenLayout.INDEX(column, row)] = cyMinNew;
                            aVertOffset[ClassicScreenLayout.INDEX(column, row)] += 256;
                        }
                    }
                    cySize = Math.Max(0, cySize - cyNew);
                    cyMin = Math.Max(0, cyMin - cyMinNew);
                }

                // Ensure this row is only checked for default min's and sizes
                bRowUsed[row] = true;
            }
        }

        // ---------------------------------------------------------------------
        // layout subfiles
        // ---------------------------------------------------------------------

        // LayoutObjects::LayoutSubfiles
        private void LayoutSubfiles() {
            Screen screen = Screen;

            int iSbo = VScrollWidth;

            // The flag is declared outside the loop. Once one subfile finds a header row, later
            // subfiles in the same call also get the 5-pixel allowance.
            bool fMultiline = false;
            for (int i = 0; i < screen.FieldCount; i++) {
                Field field = screen[i];
                if (field.HostField.IsZapped)
                    continue;
                if (field.HostField.Type != FieldType.Subfile)
                    continue;
                if (field.HostField.IsAdded)
                    continue;

                int column = field.HostField.AlignColumn + field.HostField.AlignWidth - 1;
                // The column is capped at MAXCOLS, which still fits the column tables because they
                // have two spare entries.
                column = Math.Min(ClassicScreenLayout.MAXCOLS, column);
                if (column < 0)
                    continue;
                sColSize[column] = Math.Max(sColSize[column], (short)iSbo);
                sColMin[column] = Math.Max(sColMin[column], (short)iSbo);

                bColUsed[column] = true;

                int firstRow = field.HostField.Row;
                int lastRow = (field.HostField.Row + field.HostField.Height) - 1;

                // Scans every covered row except the last for an Any-type field linked to this
                // subfile. When one is found, data rows start below it. The last match found sets
                // the start.
                for (int row = field.HostField.Row; row >= 0 && row < field.HostField.Row + field.HostField.Height - 1; row++) {
                    int firstField = screen.HostScreen.RowFirst(row), lastField = screen.HostScreen.RowLast(row);
                    for (int k = firstField; k >= 0 && k <= lastField; k++) {
                        if (screen[k].HostField.Type == FieldType.Any && screen[k].Link == field) {
                            firstRow = row + 1;
                            fMultiline = true;
                            break;
                        }
                    }
                }

                var fontInfo = CreateFont(screen.DisplayAttributes[DisplayCategory.SUBFILE], MaintainAspectRatio);
                // With a 14-pixel character height the starting height is 18. It is then raised to
                // the tallest existing row, with the last row's extra amount taken off first.
                int cySize = fontInfo.Item1.Info.CharHeight + ClassicScreenLayout.CYMARGIN, cyMin = cySize;
                for (int row = firstRow; row >= 0 && row <= lastRow; row++) {
                    if (row == lastRow) {
                        cySize = Math.Max(cySize, sRowSize[row] - (fMultiline ? 5 : 3));
                        cyMin = Math.Max(cyMin, sRowMin[row] - (fMultiline ? 5 : 3));
                    }
                    else {
                        cySize = Math.Max(cySize, (int)sRowSize[row]);
                        cyMin = Math.Max(cyMin, (int)sRowMin[row]);
                    }
                }

                // Writes the common height back. With 18 and no header row, every row becomes 18
                // and the last becomes 21. All these rows are marked used.
                for (int row = firstRow; row >= 0 && row <= lastRow; row++) {
                    if (row == lastRow) {
                        sRowSize[row] = (short)(cySize + (fMultiline ? 5 : 3));
                        sRowMin[row] = (short)(cyMin + (fMultiline ? 5 : 3));
                    }
                    else {
                        sRowSize[row] = (short)cySize;
                        sRowMin[row] = (short)cyMin;
                    }
                    bRowUsed[row] = true;
                }
            }
        }

        // ---------------------------------------------------------------------
        // layout default
        // ---------------------------------------------------------------------

        // LayoutObjects::LayoutDefault
        private void LayoutDefault() {
            Screen screen = Screen;

            // The first copy and size run gives a complete picture before trimming. The second,
            // after trimming, makes Scaled and LayoutWidth and LayoutHeight reflect the zeroed
            // entries.
            LayoutSetDefault();
            LayoutScreenSize();

            if (!bRowUsed[screen.HostScreen.WindowRow])
                sRowMin[screen.HostScreen.WindowRow] = sRowSize[screen.HostScreen.WindowRow] = 0;
            for (int j = screen.HostScreen.WindowRow + screen.HostScreen.WindowHeight - 1; j >= screen.HostScreen.WindowRow + screen.HostScreen.WindowHeight - 3; j--) {
                if (bRowUsed[j])
                    break;
                sRowMin[j] = sRowSize[j] = 0;
            }
            if (!bColUsed[screen.HostScreen.WindowColumn])
                sColMin[screen.HostScreen.WindowColumn] = sColSize[screen.HostScreen.WindowColumn] = 0;
            // The trailing column check starts at the extra column past the window and then looks
            // at the window's last column.
            for (int j = screen.HostScreen.WindowColumn + screen.HostScreen.WindowWidth; j >= screen.HostScreen.WindowColumn + screen.HostScreen.WindowWidth - 1; j--) {
                if (bColUsed[j])
                    break;
                sColMin[j] = sColSize[j] = 0;
            }

            LayoutSetDefault();
            LayoutScreenSize();

        }

        // LayoutObjects::LayoutScreenSize
        public void LayoutScreenSize() {
            int cx = CalculateCx();
            int cy = CalculateCy();
            LayoutWidth = cx + 18;
            LayoutHeight = cy + 8;
        }

        // LayoutObjects::LayoutSetDefault
        private void LayoutSetDefault() {
            for (int i = 0; i <= ClassicScreenLayout.MAXCOLS; i++)
                sColScaled[i] = sColSize[i];
            for (int i = 0; i < ClassicScreenLayout.MAXROWS; i++)
                sRowScaled[i] = sRowSize[i];
        }

        // LayoutObjects::ScaleScreen
        private void ScaleScreen() {
            Size size = DefaultScreenSize();
            int width = size.Width, height = size.Height;

            LayoutSetDefault();
            LayoutScreenSize();
            DumpLayout("------------------ Scale default -------------------");
            ScaleColumns(width);
            DumpLayout("------------------ Scale columns -------------------");
            ScaleRows(height);
            DumpLayout("------------------ Scale rows ----------------------");
            LayoutScreenSize();

            // The layout never goes below the reference size, and the default records the same
            // value. ScaleCtrlPositions therefore sees a target equal to its own default.
            LayoutWidth = Math.Max(LayoutWidth, width);
            LayoutDefaultWidth = Math.Max(LayoutWidth, width);
            LayoutHeight = Math.Max(LayoutHeight, height);
            LayoutDefaultHeight = Math.Max(LayoutHeight, height);
            ScaleCtrlPositions(LayoutWidth, LayoutHeight);
            DumpLayout("------------------ Scale ctrl pos ------------------");
            LayoutScreenSize();

            // The defaults are set again after the last LayoutScreenSize, so they match the table
            // sums exactly.
            LayoutDefaultWidth = LayoutWidth;
            LayoutDefaultHeight = LayoutHeight;

            DumpLayout("------------------ Scaling complete ----------------");
            DebugSingleton.Trace(LogCategory.ScreenLayout, "Setting window size to cx={0}, cy={1}", LayoutWidth, LayoutHeight);
        }

        // LayoutObjects::ScaleColumns
        private void ScaleColumns(int cx) {
            int cxChange;
            // LayoutWidth is not updated inside this method. The difference is measured once
            // against the width before scaling.
            int remainingWidthChange = LayoutWidth - cx;
            if (remainingWidthChange > 0) {
                // When shrinking, only columns still above their minimum can give width, and their
                // default widths set their shares.
                int totalUnscaledMinColumnWidths = 0;
                for (int i = this.Screen.HostScreen.WindowColumn; i >= 0 && i < this.Screen.HostScreen.WindowColumn + this.Screen.HostScreen.WindowWidth + 1; i++) {
                    if (this.sColScaled[i] > this.sColMin[i])
                        totalUnscaledMinColumnWidths += this.sColSize[i];
                }
                while (totalUnscaledMinColumnWidths != 0 && remainingWidthChange != 0) {
                    int totalDefaultWidthsToDistribute = totalUnscaledMinColumnWidths;
                    int widthChangeToDistribute = remainingWidthChange;
                    totalUnscaledMinColumnWidths = 0;
                    for (int i = this.Screen.HostScreen.WindowColumn + this.Screen.HostScreen.WindowWidth; i >= this.Screen.HostScreen.WindowColumn; i--) {
                        if (this.sColScaled[i] > this.sColMin[i]) {
                            // Share = change / (total / own size), rounded and at least 1. If the
                            // total divided by this column's size is zero in integers, the share
                            // is 1. With 30 pixels to lose over two 6-pixel columns (total 12),
                            // each is offered 15, and then the amount is cut to its slack above
                            // the minimum.
                            cxChange = (this.sColSize[i] == 0 || totalDefaultWidthsToDistribute / this.sColSize[i] == 0) ? 1 :
                                Math.Max((int)((widthChangeToDistribute / ((double)totalDefaultWidthsToDistribute / this.sColSize[i])) + 0.5), 1);
                            int appliedWidthChange = Math.Min(cxChange, Math.Min((this.sColScaled[i] - this.sColMin[i]), remainingWidthChange));
                            this.sColScaled[i] = (short)(this.sColScaled[i] - appliedWidthChange);
                            remainingWidthChange -= appliedWidthChange;
                            if (remainingWidthChange <= 0)
                                break;
                            // A column that still has slack is counted again for the next round.
                            // Columns that reached their minimum drop out, so the total shrinks
                            // and the loop ends.
                            if (this.sColScaled[i] > this.sColMin[i])
                                totalUnscaledMinColumnWidths += this.sColSize[i];
                        }
                    }
                }
            } else if (remainingWidthChange < 0) {
                // When growing, every column with a non-zero default width takes part. Zero-width
                // columns stay closed.
                int totalUnscaledDefaultColumnWidths = 0;
                for (int i = this.Screen.HostScreen.WindowColumn; i >= 0 && i < this.Screen.HostScreen.WindowColumn + this.Screen.HostScreen.WindowWidth; i++) {
                    if (this.sColSize[i] != 0) totalUnscaledDefaultColumnWidths += this.sColSize[i];
                }
                remainingWidthChange = -remainingWidthChange;
                while (totalUnscaledDefaultColumnWidths != 0 && remainingWidthChange != 0) {
                    int totalDefaultWidthsToDistribute = totalUnscaledDefaultColumnWidths;
                    int widthChangeToDistribute = remainingWidthChange;
                    totalUnscaledDefaultColumnWidths = 0;
                    for (int i = this.Screen.HostScreen.WindowColumn + this.Screen.HostScreen.WindowWidth; i >= this.Screen.HostScreen.WindowColumn; i--) {
                        if (this.sColSize[i] != 0) {
                            // Same share rule when growing. A deficit of 12 over three 6-pixel
                            // columns (total 18) gives each 12 / 3 = 4 pixels, and the third
                            // column uses up the change.
                            cxChange = (this.sColSize[i] == 0 || totalDefaultWidthsToDistribute / this.sColSize[i] == 0) ? 1 :
                                Math.Max((int)((widthChangeToDistribute / ((double)totalDefaultWidthsToDistribute / this.sColSize[i])) + 0.5), 1);
                            int appliedWidthChange = Math.Min(cxChange, remainingWidthChange);
                            this.sColScaled[i] = (short)(this.sColScaled[i] + ((short)appliedWidthChange));
                            remainingWidthChange -= appliedWidthChange;
                            if (remainingWidthChange <= 0)
                                break;
                            if (this.sColSize[i] != 0) totalUnscaledDefaultColumnWidths += this.sColSize[i];
                        }
                    }
                }
            }

            // Any column left below its minimum is raised to it. The amount added triggers another
            // call with a target reduced by it, plus the scroll bar width, so the others give some
            // of it back.
            int totalMinimumColumnWidth = 0;
            for (int i = this.Screen.HostScreen.WindowColumn; i >= 0 && i < this.Screen.HostScreen.WindowColumn + this.Screen.HostScreen.WindowWidth; i++) {
                if (this.sColScaled[i] < this.sColMin[i]) {
                    totalMinimumColumnWidth += this.sColMin[i] - this.sColScaled[i];
                    this.sColScaled[i] = this.sColMin[i];
                }
            }
            if (totalMinimumColumnWidth > 0)
                ScaleColumns((LayoutWidth + ClassicScreenLayout.VScrollWidth) - totalMinimumColumnWidth);
        }

        // LayoutObjects::ScaleRows
        private void ScaleRows(int cy) {
            var windowRow = this.Screen.HostScreen.WindowRow;
            var windowRowHeight = this.Screen.HostScreen.WindowHeight;
            int cyChange;
            int remainingHeightChange = LayoutHeight - cy;
            if (remainingHeightChange > 0) {
                int totalUnscaledMinRowHeights = 0;
                for (int i = windowRow; i >= 0 && i < windowRow + windowRowHeight; i++) {
                    if (sRowScaled[i] > sRowMin[i])
                        totalUnscaledMinRowHeights += sRowSize[i];
                }
                while (totalUnscaledMinRowHeights != 0 && remainingHeightChange != 0) {
                    int defaultHeightToDistribute = totalUnscaledMinRowHeights;
                    int heightToDistribute = remainingHeightChange;
                    totalUnscaledMinRowHeights = 0;
                    for (int i = windowRow + windowRowHeight - 1; i >= windowRow; i--) {
                        if (sRowScaled[i] > sRowMin[i]) {
                            // Same share rule as for columns. With 20 pixels to lose over rows of
                            // 12 and 8 that both have slack, the offers are round(20 / (20/12)) =
                            // 12 and round(20 / (20/8)) = 8, each then cut to the row's slack and
                            // to the remaining change.
                            cyChange = (sRowSize[i] == 0 || defaultHeightToDistribute / sRowSize[i] == 0) ? 1 :
                                Math.Max((int)((heightToDistribute / ((double)defaultHeightToDistribute / sRowSize[i])) + 0.5), 1);
                            int appliedHeightChange = Math.Min(cyChange, Math.Min(sRowScaled[i] - sRowMin[i], remainingHeightChange));
                            sRowScaled[i] = (short)(sRowScaled[i] - appliedHeightChange);
                            remainingHeightChange -= appliedHeightChange;
                            if (remainingHeightChange <= 0)
                                break;
                            if (sRowScaled[i] > sRowMin[i])
                                totalUnscaledMinRowHeights += sRowSize[i];
                        }
                    }
                }
            } else if (remainingHeightChange < 0) {
                int totalRowsAvailableForResizing = 0;
                for (int i = windowRow; i >= 0 && i < windowRow + windowRowHeight; i++) {
                    if (sRowSize[i] != 0)
                        totalRowsAvailableForResizing += sRowSize[i];
                }
                remainingHeightChange = -remainingHeightChange;

                while (totalRowsAvailableForResizing != 0 && remainingHeightChange != 0) {
                    int defaultHeightToDistribute = totalRowsAvailableForResizing;
                    int heightToDistribute = remainingHeightChange;
                    totalRowsAvailableForResizing = 0;
                    for (int i = windowRow + windowRowHeight - 1; i >= windowRow; i--) {
                        if (sRowSize[i] != 0) {
                            cyChange = (sRowSize[i] == 0 || defaultHeightToDistribute / sRowSize[i] == 0) ? 1 :
                                Math.Max((int)((heightToDistribute / ((double)defaultHeightToDistribute / sRowSize[i])) + 0.5), 1);
                            int appliedHeightChange = Math.Min(cyChange, remainingHeightChange);
                            sRowScaled[i] = (short)(sRowScaled[i] + appliedHeightChange);
                            remainingHeightChange -= appliedHeightChange;
                            if (remainingHeightChange <= 0)
                                break;
                            totalRowsAvailableForResizing += sRowSize[i];
                        }
                    }
                }
            }
            int totalMinimumRowHeight = 0;
            for (int i = windowRow; i >= 0 && i < windowRow + windowRowHeight; i++) {
                if (sRowScaled[i] < sRowMin[i]) {
                    totalMinimumRowHeight += sRowMin[i] - sRowScaled[i];
                    sRowScaled[i] = sRowMin[i];
                }
            }
            if (totalMinimumRowHeight > 0)
                ScaleRows((LayoutHeight + ClassicScreenLayout.HScrollHeight) - totalMinimumRowHeight);
        }
        /// <summary>
        /// Builds each field's font with scaling on. It must run after LayoutWidth and LayoutHeight
        /// are final, because InternalScaleFont reads them.
        /// </summary>
        protected void CreateScaledFonts() {
            Screen.Fields.Select(field => field.Layout).Cast<ClassicFieldLayout>().
                ForEach(fieldLayout => fieldLayout.CreateFont(true));
        }

        /// <summary>
        /// These return -999 when the field has no such anchor, the same sentinel the
        /// ScaleProperties code checks.
        /// </summary>
        private int GetScaleLeftCol(Field field) {
            return ((ClassicFieldLayout)field.Layout).GetScalingLeftColumn(-999);
        }
        private int GetScaleTopRow(Field field) {
            return ((ClassicFieldLayout)field.Layout).GetScalingTopRow(-999);
        }
        private int GetScaleRightCol(Field field) {
            return ((ClassicFieldLayout)field.Layout).GetScalingRightColumn(-999);
        }
        private int GetScaleBottomRow(Field field) {
            return ((ClassicFieldLayout)field.Layout).GetScalingBottomRow(-999);
        }

        // LayoutObjects::ScaleCtrlPositions
        protected virtual void ScaleCtrlPositions(int cx, int cy) {
            Screen screen = Screen;
            int left, top;
            int rows;
            int m = 0;

            Size defaultSize = DefaultScreenSize();
            int width = defaultSize.Width, height = defaultSize.Height;
            int smOffsetX = this.LeftOffset, smOffsetY = this.TopOffset;

            // When both the target and the recorded default are larger than the reference, the
            // default becomes the reference. If the target is not larger than that default, the
            // target is reduced to it too, so the ratio is 1. With width 619, default 700 and cx
            // 650, cx and width both become 700.
            if (cx > width && LayoutDefaultWidth > width) {
                if (cx > LayoutDefaultWidth)
                    width = LayoutDefaultWidth;
                else
                    cx = width = LayoutDefaultWidth;
            }
            if (cy > height && LayoutDefaultHeight > height) {
                if (cy > LayoutDefaultHeight)
                    height = LayoutDefaultHeight;
                else
                    cy = height = LayoutDefaultHeight;
            }

            for (int i = 0; i < screen.FieldCount; i++) {
                Field field = screen[i];
                ClassicFieldLayout fieldLayout = (ClassicFieldLayout)field.Layout;
                if (field.HostField.IsZapped)
                    continue;
                // The overlap flag is cleared on every live field here, including non-sizeable
                // ones, before the check at the end sets it again.
                field.HostField.Flags &= ~FieldFlags.OVERLAP;
                if (!field.IsSizeable())
                    continue;

                // Repositioning only happens for screens with a ScreenID or columnar screens, and
                // only for fields that have none of the four relative or fixed edge properties
                // tested here.
                if ((null != this.Screen.ScreenID || Screen.Layout == LayoutEngine.Columnar) &&
                    ( !field.IsSet(FieldPropertyCodes.RelativeRightCol) &&
                      !field.IsSet(FieldPropertyCodes.FixedRightCol) &&
                      !field.IsSet(FieldPropertyCodes.RelativeBottomRow) &&
                      !field.IsSet(FieldPropertyCodes.FixedTopRow) )         )
                {

                    // The && groups bind tighter than ||, so this reads: Any or Pan, or neither a
                    // pixel left nor a pixel top has been set. Such fields take the rectangle of
                    // their aligned grid cells.
                    if (field.HostField.Type == FieldType.Any || field.HostField.Type == FieldType.Pan ||
                        fieldLayout.GetLeft(-999) == -999 &&
                        fieldLayout.GetTop(-999) == -999) {
                        fieldLayout.LayoutLeft = ScaleLeft(ColumnToX(field.HostField.AlignColumn) + ClassicScreenLayout.CXMARGIN, smOffsetX, cx, width);
                        fieldLayout.LayoutTop = ScaleTop(RowToY(field.HostField.AlignRow) + ClassicScreenLayout.CYMARGIN, smOffsetY, cy, height);
                        // Width and height are taken as the difference between scaled right and
                        // left edges, not by scaling the width itself. Adjacent fields therefore
                        // meet exactly after rounding.
                        fieldLayout.LayoutWidth = ScaleLeft(ColumnToX(field.HostField.AlignColumn + field.HostField.AlignWidth) + ClassicScreenLayout.CXMARGIN, smOffsetX, cx, width) - fieldLayout.LayoutLeft;
                        fieldLayout.LayoutHeight = ScaleTop(RowToY(field.HostField.AlignRow + field.HostField.AlignHeight) + ClassicScreenLayout.CYMARGIN, smOffsetY, cy, height) - fieldLayout.LayoutTop;
                        if (field.HostField.Type == FieldType.Check ||
                            field.HostField.Type == FieldType.Radio ||
                            field.HostField.Type == FieldType.Tab ||
                            field.HostField.Type == FieldType.MultiLineCheck ||
                            field.HostField.Type == FieldType.PushButton) {
                            // Button-like controls are centred vertically at the smaller of the
                            // cell height and their scaled minimum. A 24-pixel cell with a
                            // 16-pixel minimum gives top + 4 and height 16.
                            int cyMin = Math.Min(fieldLayout.LayoutHeight, ScaleHeight(fieldLayout.MinHeight, cy, height));
                            fieldLayout.LayoutTop = fieldLayout.LayoutTop + ((fieldLayout.LayoutHeight - cyMin) / 2);
                            fieldLayout.LayoutHeight = cyMin;
                        }
                        else if (field.HostField.Type == FieldType.Option ||
                                 field.HostField.Class == FieldClass.OptionItem) {
                            // An option takes its linked field's top and height, moves 1 pixel
                            // right, and gets the smaller of its cell width and scaled minimum,
                            // less 2.
                            if (field.Link != null) {
                                ClassicFieldLayout fieldLayoutMatching = (ClassicFieldLayout)field.Link.Layout;
                                fieldLayout.LayoutLeft = fieldLayout.LayoutLeft + 1;
                                fieldLayout.LayoutWidth = Math.Min(fieldLayout.LayoutWidth, ScaleWidth(fieldLayout.MinWidth, cx, width)) - 2;
                                fieldLayout.LayoutTop = fieldLayoutMatching.LayoutTop;
                                fieldLayout.LayoutHeight = fieldLayoutMatching.LayoutHeight;
                            }
                        }
                        else if (field.HostField.Class == FieldClass.Info) {
                            // Info-class fields keep 8/10 of the cell height, centred. A 20-pixel
                            // cell gives height 16 and top + 2.
                            fieldLayout.LayoutWidth = Math.Min(fieldLayout.LayoutWidth, ScaleWidth(fieldLayout.MinWidth, cx, width)) - 2;
                            int cyMin = Win32Pinvoke.MulDiv(fieldLayout.LayoutHeight, 8, 10);
                            fieldLayout.LayoutTop = fieldLayout.LayoutTop + ((fieldLayout.LayoutHeight - cyMin) / 2);
                            fieldLayout.LayoutHeight = cyMin;
                        }
                    }
                    if (field.HostField.Type == FieldType.Unformatted ||
                        field.HostField.Type == FieldType.Choice ||
                        field.HostField.Type == FieldType.Masked) {
                        // NOTE: This is for right alignment of numeric fields
                        if (field.HostField.IsNumeric &&
                            field.HostField.Class != FieldClass.PageRow &&
                            field.HostField.Class != FieldClass.PageColumn) {
                            // For numeric entry fields, the alignment point is the pixel distance
                            // from the field's left edge to the column AlignOffset columns before
                            // its right end.
                            fieldLayout.InternalAlignPos = ScaleLeft(ColumnToX(field.HostField.AlignColumn + field.HostField.AlignWidth - field.HostField.AlignOffset) + ClassicScreenLayout.CXMARGIN, smOffsetX, cx, width) - ScaleLeft(ColumnToX(field.HostField.AlignColumn) + ClassicScreenLayout.CXMARGIN, smOffsetX, cx, width);
                        }
                    }
                    if (field.HostField.Type == FieldType.Read) {
                        fieldLayout.LayoutHeight = 2;
                    }

                    // Horizontal position sensitive fields
                    if (field.HostField.Class == FieldClass.PageRow ||
                        field.HostField.Class == FieldClass.PageColumn) {
                        fieldLayout.LayoutWidth = field.HostField.Length * fieldLayout.CharWidthScaled;
                        if (field.Column > 0) {
                            int indexPrevious = field.HostField.Row * screen.PsCols + field.HostField.Column;
                            int index = indexPrevious;
                            int row = field.HostField.Column;
                            // index and row step left together while the cell to the left is
                            // identified and belongs to one of the page classes. If none
                            // qualifies, index is unchanged and the grid position stands.
                            while (row > 0) {
                                if (!screen.HostScreen.Map[index - 1].IsIdentified ||
                                    screen.HostScreen.Map[index - 1].Class != FieldClass.PageRow &&
                                    screen.HostScreen.Map[index - 1].Class != FieldClass.PageColumn) {
                                    break;
                                }
                                row--;
                                index--;
                            }
                            // The position is taken from the field found at the run start if there
                            // is one. Otherwise it comes from the scaled pixel position of the
                            // run's starting column.
                            if (indexPrevious != index) {
                                Field fieldPrevious = screen.FindFieldByOffset(index);
                                if (fieldPrevious != null) {
                                    ClassicFieldLayout fieldLayoutPrevious = (ClassicFieldLayout)fieldPrevious.Layout;
                                    fieldLayout.LayoutLeft = fieldLayoutPrevious.LayoutLeft + (field.HostField.Column - fieldPrevious.HostField.Column) * fieldLayoutPrevious.CharWidthScaled;
                                } else {
                                    int xPrevious = ScaleLeft(ColumnToX(row) + ClassicScreenLayout.CXMARGIN, smOffsetX, cx, width);
                                    fieldLayout.LayoutLeft = xPrevious + (field.HostField.Column - row) * fieldLayout.CharWidthScaled;
                                }
                            }
                        }
                    }

                    // For other field types, explicit values override the computed rectangle.
                    // Pixel left, top, width and height come first (width and height also set the
                    // minimum), then the scaling anchors. Left and top are set before width and
                    // height because those are measured from the new left and top.
                    if (field.HostField.Type != FieldType.Any && field.HostField.Type != FieldType.Pan) {
                        int value;

                        // Override calculated layouts using scaling PSPs

                        if ((left = fieldLayout.GetLeft(-999)) != -999) {
                            fieldLayout.LayoutLeft = left;
                        }
                        if ((top = fieldLayout.GetTop(-999)) != -999) {
                            fieldLayout.LayoutTop = top;
                        }
                        if ((value = fieldLayout.GetWidth(-999)) != -999) {
                            fieldLayout.LayoutWidth = fieldLayout.MinWidth = value;
                        }
                        if ((value = fieldLayout.GetHeight(-999)) != -999) {
                            fieldLayout.LayoutHeight = fieldLayout.MinHeight = value;
                        }
                        
                        // ScaleToX gives the anchored pixel x, and ScaleLeft then maps it from the
                        // reference size to the target, like any grid-derived edge.
                        if ((left = GetScaleLeftCol(field)) != -999) {
                            m = fieldLayout.GetScalingLeftOffset(0);
                            rows = fieldLayout.GetScalingLeftMin(0);
                            fieldLayout.LayoutLeft = ScaleLeft(ScaleToX(left, m, rows) + ClassicScreenLayout.CXMARGIN, smOffsetX, cx, width);
                        }
                        if ((top = GetScaleTopRow(field)) != -999) {
                            m = fieldLayout.GetScalingTopOffset(0);
                            rows = fieldLayout.GetScalingTopMin(0);
                            fieldLayout.LayoutTop = ScaleTop(ScaleToY(top, m, rows) + ClassicScreenLayout.CYMARGIN, smOffsetY, cy, height);
                        }
                        if ((left = GetScaleRightCol(field)) != -999) {
                            m = fieldLayout.GetScalingRightOffset(0);
                            rows = fieldLayout.GetScalingRightMin(0);
                            fieldLayout.LayoutWidth = ScaleLeft(ScaleToX(left, m, rows) + ClassicScreenLayout.CXMARGIN, smOffsetX, cx, width) - fieldLayout.LayoutLeft;
                        } else if (GetScaleLeftCol(field) != -999) {
                            fieldLayout.LayoutWidth = ScaleLeft(ColumnToX(field.HostField.AlignColumn + field.HostField.AlignWidth) + ClassicScreenLayout.CXMARGIN, smOffsetX, cx, width) - fieldLayout.LayoutLeft;
                        }
                        if ((top = GetScaleBottomRow(field)) != -999) {
                            m = fieldLayout.GetScalingBottomOffset(0);
                            rows = fieldLayout.GetScalingBottomMin(0);
                            fieldLayout.LayoutHeight = ScaleTop(ScaleToY(top, m, rows) + ClassicScreenLayout.CYMARGIN, smOffsetY, cy, height) - fieldLayout.LayoutTop;
                        }
                        // Ensure that LAYOUT_METHOD_COLUMNAR layout does not change size of controls
                        if (screen.Layout != LayoutEngine.Columnar ||
                            !field.HasPropertyValue(FieldPropertyCodes.FixedLeftCol)) {
                            if (field.Left != fieldLayout.LayoutLeft) {
                                field.Left = fieldLayout.LayoutLeft;
                            }
                        }
                        if (screen.Layout != LayoutEngine.Columnar ||
                            !field.HasPropertyValue(FieldPropertyCodes.FixedTopRow)) {
                            if (field.Top != fieldLayout.LayoutTop) {
                                field.Top = fieldLayout.LayoutTop;
                            }
                        }
                        if (screen.Layout != LayoutEngine.Columnar ||
                            !field.HasPropertyValue(FieldPropertyCodes.FixedRightCol)) {
                            if (field.Width != fieldLayout.LayoutWidth && fieldLayout.LayoutWidth >= 0) {
                                field.Width = fieldLayout.LayoutWidth;
                            }
                        }
                        if (screen.Layout != LayoutEngine.Columnar ||
                            !field.HasPropertyValue(FieldPropertyCodes.FixedBottomRow)) {
                            if (field.Height != fieldLayout.LayoutHeight && fieldLayout.LayoutHeight >= 0) {
                                field.Height = fieldLayout.LayoutHeight;
                            }
                        }
                    }
                }
            }

            // Check for edit control obscurement
            for (int i = 0; i < screen.FieldCount; i++) {
                RECT rc1;
                rc1 = new RECT();

                RECT rc2;
                rc2 = new RECT();

                RECT rcIntersect;
                rcIntersect = new RECT();

                Field field1 = screen[i];
                ClassicFieldLayout fieldLayout1 = (ClassicFieldLayout)field1.Layout;
                if (field1.HostField.IsZapped)
                    continue;
                if (field1.HostField.Type != FieldType.Unformatted &&
                    field1.HostField.Type != FieldType.Masked &&
                    field1.HostField.Type != FieldType.Read &&
                    field1.HostField.Type != FieldType.Check &&
                    field1.HostField.Type != FieldType.Scroll) {
                    continue;
                }
                rc1 = new RECT(fieldLayout1.LayoutLeft, fieldLayout1.LayoutTop, fieldLayout1.LayoutLeft + fieldLayout1.LayoutWidth, fieldLayout1.LayoutTop + fieldLayout1.LayoutHeight);
                for (int j = 0; j < screen.FieldCount; j++) {
                    Field field2 = screen[j];
                    if (field2.HostField.IsZapped)
                        continue;
                    if (j == i)
                        continue;
                    if (field1.Parent != field2.Parent)
                        continue;
                    ClassicFieldLayout fieldLayout2 = (ClassicFieldLayout)field2.Layout;
                    rc2 = new RECT(fieldLayout2.LayoutLeft, fieldLayout2.LayoutTop, fieldLayout2.LayoutLeft + fieldLayout2.LayoutWidth, fieldLayout2.LayoutTop + fieldLayout2.LayoutHeight);
                    Win32Pinvoke.IntersectRect(out rcIntersect, ref rc1, ref rc2);
                    if (!Win32Pinvoke.IsRectEmpty(ref rcIntersect)) {
                        field1.HostField.Flags |= FieldFlags.OVERLAP;
                        break;
                    }
                }
            }
        }

        // LayoutObjects::CheckChoiceOffset
        private void CheckChoiceOffset(int iIndex, FieldType type, FieldClass _class, ref Point ppt) {
            Screen screen = Screen;
            // An index outside the field list leaves the shift unchanged.
            if (iIndex < 0 || iIndex >= screen.FieldCount)
                return;
            Field fieldNext = screen[iIndex];
            for (int i = 0; i < screen.FieldCount; i++) {
                if (screen[i].HostField.IsZapped)
                    continue;
                if (screen[i] == fieldNext)
                    continue;
                if (type != FieldType.None && screen[i].HostField.Type == type && screen[i].HostField.Link == fieldNext.HostField.Link)
                    continue;
                if (_class != FieldClass.None && screen[i].HostField.Class == _class && screen[i].HostField.Link == fieldNext.HostField.Link)
                    continue;

                // Avoid intersections
                if (ppt.X != 0 && fieldNext.HostField.AlignRow + ppt.Y < screen[i].HostField.AlignRow + screen[i].HostField.AlignHeight && fieldNext.HostField.AlignRow + fieldNext.HostField.AlignHeight + ppt.Y > screen[i].HostField.AlignRow && fieldNext.HostField.AlignColumn + ppt.X < screen[i].HostField.AlignColumn + screen[i].HostField.AlignWidth && fieldNext.HostField.AlignColumn + fieldNext.HostField.AlignWidth + ppt.X > screen[i].HostField.AlignColumn) {
                    if (ppt.X < 0)
                        ppt.X = Math.Max(ppt.X, Math.Min(0, fieldNext.HostField.AlignColumn - (screen[i].HostField.AlignColumn + screen[i].HostField.AlignWidth)));
                    else
                        ppt.X = Math.Min(ppt.X, Math.Max(0, screen[i].HostField.AlignColumn + screen[i].HostField.AlignWidth - fieldNext.HostField.AlignColumn));
                }
                if (ppt.Y != 0 && fieldNext.HostField.AlignColumn + ppt.X < screen[i].HostField.AlignColumn + screen[i].HostField.AlignWidth && fieldNext.HostField.AlignColumn + fieldNext.HostField.AlignWidth + ppt.X > screen[i].HostField.AlignColumn && fieldNext.HostField.AlignRow + ppt.Y < screen[i].HostField.AlignRow + screen[i].HostField.AlignHeight && fieldNext.HostField.AlignRow + fieldNext.HostField.AlignHeight + ppt.Y > screen[i].HostField.AlignRow) {
                    if (ppt.Y < 0)
                        ppt.Y = Math.Max(ppt.Y, Math.Min(0, fieldNext.HostField.AlignRow - (screen[i].HostField.AlignRow + screen[i].HostField.AlignHeight)));
                    else
                        ppt.Y = Math.Min(ppt.Y, Math.Max(0, screen[i].HostField.AlignRow + screen[i].HostField.AlignHeight - fieldNext.HostField.AlignRow));
                }
            }
        }

        // ---------------------------------------------------------------------
        // conversion routines
        // ---------------------------------------------------------------------
        private static void Populate<T>(T[] arr, T value) {
            for (int i = 0; i < arr.Length; i++) {
                arr[i] = value;
            }
        }

        /// <summary>
        /// Smallest positive normal single-precision value. It seeds the searches in
        /// LayoutRowColSize, so a field is picked only if its average is strictly positive.
        /// </summary>
        public const float FloatMinValue = 1.1754944E-38f;

        // LayoutObjects::_ctor
        // LayoutObjects::Initialise
        private void InitialiseTables() {
            Populate(aLeftMin, 0);
            Populate(aCenterMin, 0);
            Populate(aRightMin, 0);
            Populate(aHorzOffset, 0);
            Populate(aTopMin, 0);
            Populate(aMiddleMin, 0);
            Populate(aBottomMin, 0);
            Populate(aVertOffset, 0);
            Populate(sRowSize, (short)0);
            Populate(sRowMin, (short)0);
            Populate(sRowScaled, (short)0);
            Populate(bRowUsed, false);
            Populate(sColSize, (short)0);
            Populate(sColMin, (short)0);
            Populate(sColScaled, (short)0);
            Populate(bColUsed, false);

        }
        /// <summary>
        /// Writes the window's column and row tables to the trace, including the extra column. It
        /// returns at once unless debug logging for screen layout is on, so the calls in
        /// ApplyLayout cost little otherwise.
        /// </summary>
        private void DumpLayout(string prefixTitle) {
            if (!DebugSingleton.IsLogCategoryEnabled(LogCategory.ScreenLayout, LogLevel.Debug)) {
                return;
            }
            using (var output = new TraceWriter(LogCategory.ScreenLayout, LogLevel.Debug)) {
                output.WriteLine(prefixTitle);
                output.WriteLine("COLUMN DUMP:");
                output.WriteLine("COL |DEF |SCL |MIN");
                output.WriteLine("----+----+----+----");
                Screen screen = Screen;
                for (int i = screen.HostScreen.WindowColumn; i >= 0 && i < screen.HostScreen.WindowColumn + screen.HostScreen.WindowWidth + 1; i++) {
                    output.WriteLine("{0,5}|{1,4}|{2,3}|{3,4}", i, sColSize[i], sColScaled[i], sColMin[i]);
                }
                output.WriteLine("----+----+----+----");
                output.WriteLine("ROW DUMP:");
                output.WriteLine("ROW |DEF |SCL |MIN");
                output.WriteLine("----+----+----+----");
                for (int i = screen.HostScreen.WindowRow; i >= 0 && i < screen.HostScreen.WindowRow + screen.HostScreen.WindowHeight; i++) {
                    output.WriteLine("{0,5}|{1,4}|{2,4}|{3,4}", i, sRowSize[i], sRowScaled[i], sRowMin[i]);
                }
                output.WriteLine("----+----+----+----");
            }
        }

        // LayoutObjects::ColumnToX
        public int ColumnToX(int c) {
            int i = 0, cx = 0;
            Screen screen = Screen;
            if (c > screen.HostScreen.LogicalColumns + 2)
                c = screen.HostScreen.LogicalColumns + 2;
            for (; i < c; i++)
                cx += sColScaled[i];
            return cx;
        }

        // LayoutObjects::RowToY
        public int RowToY(int r) {
            int j = 0, cy = 0;
            Screen screen = Screen;
            if (r > screen.HostScreen.LogicalRows + 1)
                r = screen.HostScreen.LogicalRows + 1;
            for (; j < r; j++)
                cy += sRowScaled[j];
            return cy;
        }

        /// <summary>
        /// Index of the first column with a non-zero scaled width, or -1 when all are zero. The
        /// Last, Row and Column variants below follow the same rule.
        /// </summary>
        public int FirstValidScaleColumn() {
            int ret = Array.FindIndex(sColScaled, value => value != 0);
            if (ret < 0)
                return -1;
            return ret;
        }
        public int LastValidScaleColumn() {
            int ret = Array.FindLastIndex(sColScaled, value => value != 0);
            if (ret < 0)
                return -1;
            return ret;
        }
        public int FirstValidScaleRow() {
            int ret = Array.FindIndex(sRowScaled, value => value != 0);
            if (ret < 0)
                return -1;
            return ret;
        }
        public int LastValidScaleRow() {
            int ret = Array.FindLastIndex(sRowScaled, value => value != 0);
            if (ret < 0)
                return -1;
            return ret;
        }

        // LayoutObjects::ScaleToX
        public int ScaleToX(int col, int offset, int min) {
            if (col < 0)
                throw new ArgumentOutOfRangeException("col", col, "Call to 'Screen.ScaleToX' has invalid argument");
            // Columns past the end of the table are clamped to its last entry, and negative
            // columns throw instead.
            col = Math.Min(col, sColScaled.Length - 1);
            int firstValidScaleColumn = this.FirstValidScaleColumn();
            if (firstValidScaleColumn < 0) return -1;
            int sign = 0;
            if (offset >= 0) {
                sign = 1;
            }
            else {
                sign = -1;
                offset = -offset;
            }
            if (offset != 0) {
                if (sign >= 0)
                    offset = Win32Pinvoke.MulDiv(sColScaled[col], offset, 256);
                else if (col > firstValidScaleColumn)
                    offset = Win32Pinvoke.MulDiv(sColScaled[col - 1], offset, 256);
                else
                    offset = 0;
            }
            offset = Math.Max(offset, min);
            return (ColumnToX(col) + offset * sign);
        }

        // LayoutObjects::ScaleToY
        public int ScaleToY(int row, int offset, int min) {
            if (row < 0)
                throw new ArgumentOutOfRangeException("row", row, "Call to 'Screen.ScaleToY' has invalid argument");
            row = Math.Min(row, sRowScaled.Length - 1);
            int firstValidScaleRow = this.FirstValidScaleRow();
            if (firstValidScaleRow < 0) return -1;
            int sign = 0;
            if (offset >= 0) {
                sign = 1;
            }
            else {
                sign = -1;
                offset = -offset;
            }
            if (offset != 0) {
                if (sign >= 0)
                    offset = Win32Pinvoke.MulDiv(sRowScaled[row], offset, 256);
                else if (row > firstValidScaleRow)
                    offset = Win32Pinvoke.MulDiv(sRowScaled[row - 1], offset, 256);
                else
                    offset = 0;
            }
            offset = Math.Max(offset, min);
            return (RowToY(row) + offset * sign);
        }

        // LayoutObjects::XToScale
        public bool XToScale(int x, int sign, ref int pcol, ref int poffset, ref int pmin) {
            pcol = 0;
            poffset = 0;
            pmin = 0;

            int i, j = 0, previous = 0, cx = 0;
            int cxTmp;
            int firstValidScaleColumn = this.FirstValidScaleColumn();
            if (firstValidScaleColumn < 0) return false;
            int lastValidScaleColumn = this.LastValidScaleColumn();
            if (lastValidScaleColumn < 0) return false;

            // Before the first valid column or after the last, the offset is returned in pixels,
            // equal to the minimum, rather than in 1/256ths.
            if (x <= (cx = ColumnToX(firstValidScaleColumn))) {
                pcol = firstValidScaleColumn;
                pmin = cx - x;
                poffset = -pmin;
                return true;
            }
            else if (x >= (cx = ColumnToX(lastValidScaleColumn + 1))) {
                pcol = lastValidScaleColumn + 1;
                pmin = x - cx;
                poffset = pmin;
                return true;
            }
            // The walk can start at 0 because every column before the first valid one has zero
            // width, so ColumnToX of that column is 0.
            cxTmp = cx = 0;
            if (sign < 0) {
                for (i = firstValidScaleColumn; i <= lastValidScaleColumn + 1; i++) {
                    if (cx >= x) {
                        j = i;
                        previous = i - 1;
                        break;
                    } else {
                        cxTmp = cx;
                        cx += sColScaled[i];
                    }
                }
                pcol = j;
                pmin = cx - x;
                poffset = pmin != 0 ? -Win32Pinvoke.MulDiv(pmin, 256, sColScaled[previous]) : 0;
            } else {
                for (i = firstValidScaleColumn; i <= lastValidScaleColumn + 1; i++) {
                    if (cx > x) {
                        j = i;
                        previous = i - 1;
                        break;
                    } else {
                        cxTmp = cx;
                        cx += sColScaled[i];
                    }

                }
                pcol = previous;
                pmin = x - cxTmp;
                poffset = pmin != 0 ? Win32Pinvoke.MulDiv(pmin, 256, sColScaled[previous]) : 0;
            }
            return true;
        }

        // LayoutObjects::YToScale
        public bool YToScale(int y, int sign, ref int prow, ref int poffset, ref int pmin) {
            prow = 0;
            poffset = 0;
            pmin = 0;

            int i, j = 0, previous = 0, cy = 0;
            int cyTmp;
            int firstValidScaleRow = this.FirstValidScaleRow();
            if (firstValidScaleRow < 0) return false;
            int lastValidScaleRow = this.LastValidScaleRow();
            if (lastValidScaleRow < 0) return false;

            Screen screen = Screen;
            for (firstValidScaleRow = 0; firstValidScaleRow < this.sRowScaled.Length && this.sRowScaled[firstValidScaleRow] == 0; firstValidScaleRow++)
            { ; }
            for (lastValidScaleRow = screen.HostScreen.LogicalRows; lastValidScaleRow >= 0 && this.sRowScaled[lastValidScaleRow] == 0; lastValidScaleRow--)
            { ; }
            if (y <= (cy = RowToY(firstValidScaleRow))) {
                prow = firstValidScaleRow;
                pmin = cy - y;
                poffset = -pmin;
                return true;
            }
            else if (y >= (cy = RowToY(lastValidScaleRow + 1))) {
                prow = lastValidScaleRow + 1;
                pmin = y - cy;
                poffset = pmin;
                return true;
            }
            cyTmp = cy = 0;
            if (sign < 0) {
                for (i = firstValidScaleRow; i <= lastValidScaleRow + 1; i++) {
                    if (cy >= y) {
                        j = i;
                        previous = i - 1;
                        break;
                    } else {
                        cyTmp = cy;
                        cy += sRowScaled[i];
                    }
                }
                prow = j;
                pmin = cy - y;
                poffset = pmin != 0 ? -Win32Pinvoke.MulDiv(pmin, 256, sRowScaled[previous]) : 0;
            } else {
                for (i = firstValidScaleRow; i <= lastValidScaleRow + 1; i++) {
                    if (cy > y) {
                        j = i;
                        previous = i - 1;
                        break;
                    } else {
                        cyTmp = cy;
                        cy += sRowScaled[i];
                    }

                }
                prow = previous;
                pmin = y - cyTmp;
                poffset = pmin != 0 ? Win32Pinvoke.MulDiv(pmin, 256, sRowScaled[previous]) : 0;
            }
            return true;
        }

        /// <summary>
        /// Pixel width of the window's columns plus the one extra column after them, the span
        /// LayoutScreenSize adds 18 to.
        /// </summary>
        public int CalculateCx() {
            Screen bottomMost = this.Screen;
            return ColumnToX(bottomMost.HostScreen.WindowColumn + bottomMost.HostScreen.WindowWidth + 1) - ColumnToX(bottomMost.HostScreen.WindowColumn);
        }
        /// <summary>
        /// Pixel height of the window's rows, without an extra row.
        /// </summary>
        public int CalculateCy() {
            Screen bottomMost = this.Screen;
            return RowToY(bottomMost.HostScreen.WindowRow + bottomMost.HostScreen.WindowHeight) - RowToY(bottomMost.HostScreen.WindowRow);
        }

        // LayoutObjects::Validate
        public bool ValidateLayoutTables(Screen screen, bool loading = false) {
            bool result = true;

            // Retrieve the persisted values
            var columnArray = new ByteList<short>(screen.LayoutColumnArray);
            var rowArray = new ByteList<short>(screen.LayoutRowArray);

            // Check the values are within a valid range
            if (screen.Layout != LayoutEngine.Columnar) {
                for (int i = screen.HostScreen.WindowColumn; result && i >= 0 && i < screen.HostScreen.WindowColumn + screen.HostScreen.WindowWidth + 1; i++) {
                    if (columnArray[i] < 0 || columnArray[i] > 60)
                        result = false;
                }
                for (int j = screen.HostScreen.WindowRow; result && j >= 0 && j < screen.HostScreen.WindowRow + screen.HostScreen.WindowHeight + 1; j++) {
                    if (rowArray[j] < 0 || rowArray[j] > 120)
                        result = false;
                }
            }

            if (result == true) {
                if (loading == true) {
                    // populate the column min/size/scaled arrays
                    Array.Copy(columnArray.ToArray(), sColSize, Math.Min(columnArray.Count, sColSize.Length));
                    Array.Copy(columnArray.ToArray(), sColScaled, Math.Min(columnArray.Count, sColScaled.Length));

                    // populate the row min/size/scaled arrays
                    Array.Copy(rowArray.ToArray(), sRowSize, Math.Min(rowArray.Count, sRowSize.Length));
                    Array.Copy(rowArray.ToArray(), sRowScaled, Math.Min(rowArray.Count, sRowScaled.Length));
                }
            } else {
                // Reset the layout tables to defaults
                if (loading == true) {
                    LayoutSetDefault();
                }
            }

            return result;
        }
    }
}
