/*
 * Computes pixel sizes for the columns and rows of a character-grid screen from the fields placed
 * on it, then scales those sizes and each field's pixel rectangle to a target window size.
 * ApplyLayout drives one full pass. It zeroes and seeds the per-column and per-row tables and lets
 * each field claim minimum widths and heights cell by cell. It either starts from sizes saved on
 * the screen or derives them fresh, then shrinks or grows the scaled sizes toward the default
 * screen size and writes them back onto the screen as bytes. Every method shares the instance
 * tables, so the steps must run in ApplyLayout's order. ColumnToX, RowToY, ScaleToX/ScaleToY and
 * XToScale/YToScale convert between grid anchors (a cell, an offset in 256ths of a cell, and a
 * pixel minimum) and pixels, using the current scaled sizes.
 */
using ixrinia.Configuration;
using ixrinia.Fields;
using ixrinia.Fields.Interfaces;
using ixrinia.Objects;
using ixrinia.Repository;
using ixrinia.Repository.Interfaces;
using ixrinia.Runtime.Interfaces;
using ixrinia.Utilities;
using ixrinia.Utilities.Interfaces;
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using static ixrinia.Utilities.Win32Pinvoke;

namespace ixrinia.ApplicationContext
{
    public partial class ClassicLayoutManager : LayoutManager
    {
        /// <summary>
        /// Smallest positive normal float. LayoutRowColSize starts its search for the largest
        /// average width or height here, so a field whose average is zero or negative is never
        /// picked and claims nothing.
        /// </summary>
        public const float FloatMinValue = 1.17549435E-38f;
        /// <summary>
        /// Grid limits and default cell sizes in pixels. The a*Min tables hold MAXCOLS + 1 columns
        /// for each of 27 rows. CXCHAR80/CYCHAR80 seed narrow screens and CXCHAR132/CYCHAR132 seed
        /// wide ones. CXMARGIN and CYMARGIN are added to every grid-derived position in
        /// ScaleCtrlPositions, and LayoutScreenSize adds twice each (18 and 8) to the window size.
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
        /// Set on HostField.Flags once LayoutRowColSize has handled a field in the current column
        /// or row pass, so the repeated largest-average search skips it; the flag is cleared before
        /// the column pass and again before the row pass.
        /// </summary>
        private const uint LAYOUT_PROCESSED_FLAG = 4u;
        /// <summary>
        /// Bit on a choice field's flags that LayoutChoices tests to decide whether the distance to
        /// that earlier sibling choice is folded into the offset of a later choice.
        /// </summary>
        private const uint CHOICE_GROUP_FLAG = 0x1000000u;

        /// <summary>
        /// Per-cell minimum pixel claims, indexed by INDEX(column, row). Left/Right and Top/Bottom
        /// hold claims from fields that start or end partway into a cell; Center and Middle hold
        /// claims from fields that span the whole cell. aHorzOffset and aVertOffset add 256 for
        /// every whole-cell claim and the 1/256 offset for every partial one, so LayoutRowColSize
        /// can scale a cell's summed minimum down once the claims exceed one cell.
        /// </summary>
        private readonly int[] aLeftMin = new int[(MAXCOLS + 1) * 27];
        private readonly int[] aCenterMin = new int[(MAXCOLS + 1) * 27];
        private readonly int[] aRightMin = new int[(MAXCOLS + 1) * 27];
        private readonly int[] aHorzOffset = new int[(MAXCOLS + 1) * 27];
        private readonly int[] aTopMin = new int[(MAXCOLS + 1) * 27];
        private readonly int[] aMiddleMin = new int[(MAXCOLS + 1) * 27];
        private readonly int[] aBottomMin = new int[(MAXCOLS + 1) * 27];
        private readonly int[] aVertOffset = new int[(MAXCOLS + 1) * 27];

        /// <summary>
        /// Per-row pixel sizes. sRowSize is the default size, sRowMin the smallest a row may be
        /// scaled to, and sRowScaled the current size that RowToY sums. bRowUsed marks rows some
        /// field occupies, so layoutDefault keeps them when trimming edges.
        /// </summary>
        private short[] sRowSize = new short[27 + 1];
        private short[] sRowMin = new short[27 + 1];
        private short[] sRowScaled = new short[27 + 1];
        private bool[] bRowUsed = new bool[27 + 1];

        /// <summary>
        /// Column counterparts of the row arrays, with two entries beyond MAXCOLS; ColumnToX may
        /// sum up to LogicalColumns + 2 entries.
        /// </summary>
        private short[] sColSize = new short[132 + 2];
        private short[] sColMin = new short[132 + 2];
        private short[] sColScaled = new short[132 + 2];
        private bool[] bColUsed = new bool[132 + 2];

        /// <summary>
        /// Flattens a (column, row) cell into the a*Min tables row by row, with MAXCOLS + 1 = 133
        /// entries per row, so INDEX(5, 2) is 2 * 133 + 5 = 271.
        /// </summary>
        private static int INDEX(int c, int r) => ((r) * (MAXCOLS + 1) + (c));

        /// <summary>
        /// Serialises a short array as two bytes per element, in BinaryWriter's little-endian
        /// order, so the 134-entry column array becomes 268 bytes. ApplyLayout stores these bytes
        /// on the screen, and ChangedScreen reads them back through ByteList&lt;short&gt; on a
        /// later pass.
        /// </summary>
        private static byte[] ConvertArrayToBuffer(short[] theVector)
        {
            using (var memoryStream = new MemoryStream())
            using (var binaryWriter = new BinaryWriter(memoryStream))
            {
                foreach (var item in theVector)
                {
                    binaryWriter.Write(item);
                }
                binaryWriter.Flush();
                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// ScaleWidth and ScaleHeight are plain proportions through MulDiv: a size measured against
        /// cxDefault becomes size * cxCurrent / cxDefault, so 50 pixels against a default of 400
        /// become 100 against 800.
        /// </summary>
        public static int ScaleWidth(int cx, int cxCurrent, int cxDefault) => MulDiv(cx, cxCurrent, cxDefault);
        public static int ScaleHeight(int cx, int cxCurrent, int cxDefault) => MulDiv(cx, cxCurrent, cxDefault);
        /// <summary>
        /// ScaleLeft and ScaleTop scale a position as if the area had xOffset extra on both sides:
        /// shift in by the offset, scale the widened span, then shift back. With x = 100, xOffset =
        /// 10, current 400 and default 200, MulDiv(110, 420, 220) is 210, and the result is 200.
        /// </summary>
        public static int ScaleLeft(int x, int xOffset, int cxCurrent, int cxDefault) => MulDiv(x + xOffset, cxCurrent + (xOffset * 2), cxDefault + (xOffset * 2)) - xOffset;
        public static int ScaleTop(int x, int xOffset, int cxCurrent, int cxDefault) => MulDiv(x + xOffset, cxCurrent + (xOffset * 2), cxDefault + (xOffset * 2)) - xOffset;

        /// <summary>
        /// Applies a percentage. Exactly 100, or any factor below 50 or above 250, returns the
        /// value unchanged. Otherwise the product is truncated toward zero, so 617 at 150 percent
        /// gives 925.
        /// </summary>
        public static uint ScaleValue(int iScalingFactor, int iValue)
        {
            if ((iScalingFactor == 100) || (iScalingFactor < 50) || (iScalingFactor > 250))
            {
                return (uint)iValue;
            }
            var fscalingFactor = (float)iScalingFactor / 100.0;
            return (uint)(iValue * fscalingFactor);
        }

        /// <summary>
        /// Width of the system vertical scroll bar. LayoutSubfiles widens a subfile's last column
        /// to at least this, and ScaleColumns adds it to its retry target.
        /// </summary>
        public static int VScrollWidth => GetSystemMetrics(SystemMetric.SM_CXVSCROLL);

        /// <summary>
        /// Height of the system horizontal scroll bar, which ScaleRows adds to its retry target.
        /// </summary>
        public static int HScrollHeight => GetSystemMetrics(SystemMetric.SM_CYHSCROLL);

        public ClassicLayoutManager(Screen screen) : base(screen)
        {
        }

        /// <summary>
        /// The cast holds only for layouts built by CreateScreenLayout below; a ScreenLayout of any
        /// other type makes it throw.
        /// </summary>
        protected ClassicScreenLayout ScreenLayout => (ClassicScreenLayout)this.Screen.ScreenLayout;

        public override ScreenLayout CreateScreenLayout(Screen screen, PropertyBag propertyBag)
        {
            return new ClassicScreenLayout(this, screen, propertyBag);
        }

        public override FieldLayout CreateFieldLayout(Field field, Func<PropertyBag> propertyBagCallback)
        {
            return new ClassicFieldLayout(this, this.ScreenLayout, field, propertyBagCallback);
        }

        // Offset between window and screen
        public int ColumnOffset
        {
            get
            {
                // Without a ScreenID there is nothing to compare against, so the offset is zero.
                // Otherwise the result is how many columns the host window's start lies right of
                // the start recorded in the ScreenID; ChangedScreen adds it to the fields' scaling
                // columns.
                if (this.Screen.ScreenID != null)
                {
                    return (this.Screen.HostScreen.WindowColumn - this.Screen.ScreenID.WindowColumn);
                }
                else
                {
                    return (0);
                }
            }
        }

        public int RowOffset
        {
            get
            {
                // Row counterpart of ColumnOffset, comparing the host window's first row with the
                // one recorded in the ScreenID.
                if (this.Screen.ScreenID != null)
                {
                    return (this.Screen.HostScreen.WindowRow - this.Screen.ScreenID.WindowRow);
                }
                else
                {
                    return (0);
                }
            }
        }

        /// <summary>
        /// The order of steps matters. The tables are zeroed and seeded before any field raises a
        /// minimum, and fonts and control sizes exist before LayoutRowColSize reads field widths
        /// and averages. Menu items, toggles and choices get their final aligned cells before those
        /// cells are sized, and ScaleScreen needs the row and column sizes that ChangedScreen or
        /// UnchangedScreen produce.
        /// </summary>
        public override void ApplyLayout()
        {
            InitialiseTables();

            // Initial set up
            Initialise();

            var screen = this.Screen;
            DebugSingleton.Trace(TraceMode.LAYOUT, "------------------ Layout init ---------------------");
            DumpLayout();

            CreateUnscaledFonts();

            LayoutCtrlSize();
            DebugSingleton.Trace(TraceMode.LAYOUT, "------------------ Layout ctrl size ----------------");
            DumpLayout();
            LayoutMenuItems();
            LayoutRadioButtons();
            LayoutChoices();

            // Saved sizes are reused only when the host screen has an ID and both its column and
            // row arrays are present; otherwise the sizes come from the fields alone.
            if (screen.HostScreen.HasScreenID &&
              (screen.HostScreen.GetPointer<Fields.ScreenPropertyCodes>(Fields.ScreenPropertyCodes.COLUMN_ARRAY, null) != null) &&
              (screen.HostScreen.GetPointer<Fields.ScreenPropertyCodes>(Fields.ScreenPropertyCodes.ROW_ARRAY, null) != null))
            {
                ChangedScreen();
            }
            else
            {
                UnchangedScreen();
            }

            ScaleScreen();

            // The scaled sizes are kept on the screen as bytes, so a later pass over the same
            // screen can start from them in ChangedScreen.
            screen.LayoutColumnArray = ConvertArrayToBuffer(sColScaled);
            screen.LayoutRowArray = ConvertArrayToBuffer(sRowScaled);

            // A popup is rescaled straight to the popup size recorded on the screen layout, and
            // Scale also creates the scaled fonts. Other screens need only the fonts, since
            // ScaleScreen has already placed their controls.
            if (this.Screen.AddedPopup)
            {
                Scale(this.ScreenLayout.PopupWidth, this.ScreenLayout.PopupHeight);
            }
            else
            {
                CreateScaledFonts();
            }
        }

        /// <summary>
        /// After the screen layout resets its own state, the window size is recomputed from the
        /// scaled column and row arrays as they stand, without rerunning any sizing.
        /// </summary>
        public override void ResetLayout()
        {
            this.ScreenLayout.ResetLayout();
            LayoutScreenSize();
        }

        /// <summary>
        /// A fixed-size screen is scaled here: 17 pixels are added to each default dimension before
        /// the percentage is applied, so a 600 by 400 default at 150 percent asks Scale for 925 by
        /// 625. A resizable screen handles the percentage itself.
        /// </summary>
        public void ScaleByPercent(int percentOfSize)
        {
            var default_size = this.ScreenLayout.DefaultScreenSize();
            if (!this.Screen.Resizable)
            {
                var new_cx = (int)ScaleValue(percentOfSize, default_size.Width + 17);
                var new_cy = (int)ScaleValue(percentOfSize, default_size.Height + 17);
                Scale(new_cx, new_cy);
            }
            else
            {
                this.Screen.ScaleByPercent(percentOfSize);
            }
        }

        /// <summary>
        /// Resizes the layout to cx by cy and repositions every control. Nothing happens before a
        /// layout pass has set a nonzero width and height. Beyond the default screen size, the
        /// width becomes cx, but never less than LayoutDefaultWidth, because scaling the default by
        /// cx over itself yields cx. At or below it, the default layout width is scaled by cx over
        /// the default screen width, so a default of 800 on a 640 screen asked for 320 becomes 400.
        /// Height follows the same rule.
        /// </summary>
        private void Scale(int cx, int cy)
        {
            var screen = this.Screen;
            var default_size = this.ScreenLayout.DefaultScreenSize();
            var cxDefaultScreen = default_size.Width;
            var cyDefaultScreen = default_size.Height;

            if ((this.ScreenLayout.LayoutWidth != 0) && (this.ScreenLayout.LayoutHeight != 0))
            {
                if (cx > cxDefaultScreen)
                {
                    this.ScreenLayout.LayoutWidth = Math.Max(ScaleWidth(this.ScreenLayout.LayoutDefaultWidth, cx, this.ScreenLayout.LayoutDefaultWidth), this.ScreenLayout.LayoutDefaultWidth);
                }
                else
                {
                    this.ScreenLayout.LayoutWidth = ScaleWidth(this.ScreenLayout.LayoutDefaultWidth, cx, cxDefaultScreen);
                }

                if (cy > cyDefaultScreen)
                {
                    this.ScreenLayout.LayoutHeight = Math.Max(ScaleHeight(this.ScreenLayout.LayoutDefaultHeight, cy, this.ScreenLayout.LayoutDefaultHeight), this.ScreenLayout.LayoutDefaultHeight);
                }
                else
                {
                    this.ScreenLayout.LayoutHeight = ScaleHeight(this.ScreenLayout.LayoutDefaultHeight, cy, cyDefaultScreen);
                }

                // Fonts are rebuilt before the positions, because ScaleCtrlPositions sizes entry
                // fields from each layout's CharWidthScaled.
                CreateScaledFonts();

                ScaleCtrlPositions(cx, cy);
            }
        }

        /// <summary>
        /// Derives sizes without saved arrays. Fields spread their sizes evenly over their cells
        /// (bChanged false), layoutDefault trims unused edge rows and columns, and the window size
        /// is computed from the result.
        /// </summary>
        private void UnchangedScreen()
        {
            var screen = this.Screen;
            LayoutRowColSize(false);
            DebugSingleton.Trace(TraceMode.LAYOUT, "------------------ Layout row col size -------------");
            DumpLayout();
            layoutDefault();
            DebugSingleton.Trace(TraceMode.LAYOUT, "------------------ Layout default ------------------");
            DumpLayout();

            LayoutScreenSize();

            DebugSingleton.Trace(TraceMode.LAYOUT, "------------------ Layout complete -----------------");
            DumpLayout();

            DebugSingleton.Trace(TraceMode.LAYOUT, "Setting window size to cx={0}, cy={1}", this.ScreenLayout.LayoutWidth, this.ScreenLayout.LayoutHeight);
        }

        /// <summary>
        /// Starts from the row and column sizes saved on the screen by an earlier pass, moves them
        /// if the window has shifted, clears everything outside the window, and then lets the
        /// fields raise them.
        /// </summary>
        private void ChangedScreen()
        {
            var screen = this.Screen;
            bool valid = true;
            var psScreenID = this.Screen.ScreenID;
            var columnArray = new ByteList<short>(screen.LayoutColumnArray);
            var rowArray = new ByteList<short>(screen.LayoutRowArray);

            // Saved values are accepted only if every column in the window, plus one past its
            // width, lies between 0 and 60, and every window row plus one lies between 0 and 120.
            // A single bad value discards both arrays, and the defaults from Initialise are used
            // instead.
            int ndx = this.Screen.HostScreen.WindowColumn;
            for (; valid && ndx >= 0 && ndx < this.Screen.HostScreen.WindowColumn + this.Screen.HostScreen.WindowWidth + 1; ndx++)
            {
                if (columnArray[ndx] < 0 || columnArray[ndx] > 60)
                {
                    valid = false;
                }
            }
            ndx = this.Screen.HostScreen.WindowRow;
            for (; valid && ndx >= 0 && ndx < this.Screen.HostScreen.WindowRow + this.Screen.HostScreen.WindowHeight + 1; ndx++)
            {
                if (rowArray[ndx] < 0 || rowArray[ndx] > 120)
                {
                    valid = false;
                }
            }

            if (valid)
            {
                // Each copy stops at the shorter array, so surplus saved entries are dropped and
                // missing ones keep their Initialise values. The saved values seed both the
                // default and the scaled sizes; minimums stay as Initialise set them.
                System.Array.Copy(columnArray.ToArray(), sColSize, Math.Min(columnArray.Count, sColSize.Length));
                System.Array.Copy(columnArray.ToArray(), sColScaled, Math.Min(columnArray.Count, sColScaled.Length));
                System.Array.Copy(rowArray.ToArray(), sRowSize, Math.Min(rowArray.Count, sRowSize.Length));
                System.Array.Copy(rowArray.ToArray(), sRowScaled, Math.Min(rowArray.Count, sRowScaled.Length));
            }
            else
            {
                // Reset to default
                LayoutSetDefault();
            }

            //  Check scaling factor for arrays vs virtual window - adjust as necessary

            if (this.Screen.HostScreen.WindowWidth == psScreenID.WindowWidth)
            {
                // The window has the same width as when the arrays were saved but starts at
                // another column. The saved sizes move to the new start, and every field's scaling
                // left and right columns move by ColumnOffset. A -999 marker means no column is
                // set and is left alone.
                if (this.Screen.HostScreen.WindowColumn - psScreenID.WindowColumn != 0)
                {
                    ShiftArrayWindow(sColSize, psScreenID.WindowColumn, this.Screen.HostScreen.WindowColumn, psScreenID.WindowWidth);
                    ShiftArrayWindow(sColScaled, psScreenID.WindowColumn, this.Screen.HostScreen.WindowColumn, psScreenID.WindowWidth);

                    foreach (ClassicFieldLayout fieldLayout in this.Screen.Fields.Select(field => field.FieldLayout).Cast<ClassicFieldLayout>())
                    {
                        var left = fieldLayout.GetScalingLeftColumn(-999);
                        if (left != -999)
                        {
                            fieldLayout.ScalingLeftColumn = left + ColumnOffset;
                        }
                        var right = fieldLayout.GetScalingRightColumn(-999);
                        if (right != -999)
                        {
                            fieldLayout.ScalingRightColumn = right + ColumnOffset;
                        }
                    }
                }
            }

            if (this.Screen.HostScreen.WindowHeight == psScreenID.WindowHeight)
            {
                if (this.Screen.HostScreen.WindowRow - psScreenID.WindowRow != 0)
                {
                    // Rows get the same shift when the window height matches but its first row
                    // moved; the fields' scaling top and bottom rows move by RowOffset.
                    ShiftArrayWindow(sRowSize, psScreenID.WindowRow, this.Screen.HostScreen.WindowRow, psScreenID.WindowHeight);
                    ShiftArrayWindow(sRowScaled, psScreenID.WindowRow, this.Screen.HostScreen.WindowRow, psScreenID.WindowHeight);

                    foreach (ClassicFieldLayout fieldLayout in this.Screen.Fields.Select(field => field.FieldLayout).Cast<ClassicFieldLayout>())
                    {
                        var top = fieldLayout.GetScalingTopRow(-999);
                        if (top != -999)
                        {
                            fieldLayout.ScalingTopRow = top + RowOffset;
                        }
                        var bottom = fieldLayout.GetScalingBottomRow(-999);
                        if (bottom != -999)
                        {
                            fieldLayout.ScalingBottomRow = bottom + RowOffset;
                        }
                    }
                }
            }

            // Check logical screen limits

            for (ndx = 0; ndx < this.Screen.HostScreen.WindowColumn; ndx++)
            {
                // All three arrays are zeroed left of the window and from WindowColumn +
                // WindowWidth up to LogicalColumns. This way ColumnToX, which sums from column 0,
                // measures from the window's first column.
                sColMin[ndx] = sColSize[ndx] = sColScaled[ndx] = 0;
            }
            for (ndx = this.Screen.HostScreen.WindowColumn + this.Screen.HostScreen.WindowWidth; ndx >= 0 && ndx < this.Screen.HostScreen.LogicalColumns; ndx++)
            {
                sColMin[ndx] = sColSize[ndx] = sColScaled[ndx] = 0;
            }
            for (ndx = this.Screen.HostScreen.WindowColumn; ndx >= 0 && ndx < this.Screen.HostScreen.WindowColumn + this.Screen.HostScreen.WindowWidth + 1; ndx++)
            {
                // Inside the window, a column whose default size is zero also gets a zero minimum,
                // so the clamp in ScaleColumns cannot raise it back above zero.
                if (sColSize[ndx] == 0)
                {
                    sColMin[ndx] = 0;
                }
            }

            for (ndx = 0; ndx < this.Screen.HostScreen.WindowRow; ndx++)
            {
                // Row version of the same clearing. The zero-minimum check here covers
                // WindowHeight rows, without the extra entry the column check includes.
                sRowMin[ndx] = sRowSize[ndx] = sRowScaled[ndx] = 0;
            }
            for (ndx = this.Screen.HostScreen.WindowRow + this.Screen.HostScreen.WindowHeight; ndx >= 0 && ndx < this.Screen.HostScreen.LogicalRows; ndx++)
            {
                sRowMin[ndx] = sRowSize[ndx] = sRowScaled[ndx] = 0;
            }
            for (ndx = this.Screen.HostScreen.WindowRow; ndx >= 0 && ndx < this.Screen.HostScreen.WindowRow + this.Screen.HostScreen.WindowHeight; ndx++)
            {
                if (sRowSize[ndx] == 0)
                {
                    sRowMin[ndx] = 0;
                }
            }

            DebugSingleton.Trace(TraceMode.LAYOUT, "------------------ Set row col size ----------------");
            DumpLayout();

            // With bChanged true, fields without scaling anchors spread their sizes in proportion
            // to these saved sizes rather than evenly.
            LayoutRowColSize(true);

            DebugSingleton.Trace(TraceMode.LAYOUT, "------------------ Layout row col size -------------");
            DumpLayout();

            LayoutScreenSize();

            DebugSingleton.Trace(TraceMode.LAYOUT, "------------------ Layout complete -----------------");
            DumpLayout();

            DebugSingleton.Trace(TraceMode.LAYOUT, "Setting window size to cx={0}, cy={1}", this.ScreenLayout.LayoutWidth, this.ScreenLayout.LayoutHeight);
        }

        /// <summary>
        /// Moves windowLength entries that start at sourceOffset so they start at
        /// destinationOffset. The block goes into a fresh zero array that then replaces the whole
        /// contents, so every entry outside the moved block ends up zero. For a 10-entry array with
        /// source 2, destination 4 and length 3, entries 2 to 4 land at 4 to 6 and the rest become
        /// 0. The count is the window length cut to the room left after each offset.
        /// </summary>
        public static void ShiftArrayWindow(short[] targetArray, int sourceOffset, int destinationOffset, int windowLength)
        {
            var originalArray = new short[targetArray.Length];
            var origOffset = Math.Max(0, Math.Min(targetArray.Length - 1, sourceOffset));
            var newOffset = Math.Max(0, Math.Min(targetArray.Length - 1, destinationOffset));
            var origAvail = Math.Min(targetArray.Length - sourceOffset, windowLength);
            var newAvail = Math.Min(targetArray.Length - destinationOffset, windowLength);
            Array.Copy(targetArray, origOffset, originalArray, newOffset, Math.Min(origAvail, newAvail));
            Array.Copy(originalArray, targetArray, targetArray.Length);
        }

        /// <summary>
        /// Seeds default sizes for each window column (WindowWidth + 1 of them) and each window
        /// row, and zeroes the layout's sizes, so Scale does nothing until a later step sets them.
        /// If the bottom-most screen has more than 80 logical columns, a column defaults to 3
        /// pixels with minimum 1; otherwise to 6 with minimum 3. More than 24 logical rows give 7
        /// with minimum 1, otherwise 12 with minimum 3. Scaled sizes start equal to the defaults,
        /// and nothing is marked used.
        /// </summary>
        protected virtual void Initialise()
        {
            var screen = this.Screen;
            var psBottomMost = screen.BottomMost;
            for (int iCurrent = screen.HostScreen.WindowColumn; iCurrent >= 0 && iCurrent < screen.HostScreen.WindowColumn + screen.HostScreen.WindowWidth + 1; iCurrent++)
            {
                if (psBottomMost.HostScreen.LogicalColumns > 80)
                {
                    sColSize[iCurrent] = CXCHAR132;
                    sColMin[iCurrent] = (short)System.Math.Max(1, (CXCHAR132 / 3.0));
                }
                else
                {
                    sColSize[iCurrent] = CXCHAR80;
                    sColMin[iCurrent] = (short)System.Math.Max(1, (CXCHAR80 / 2.0));
                }
                sColScaled[iCurrent] = sColSize[iCurrent];
                bColUsed[iCurrent] = false;
            }
            for (int iCurrent = screen.HostScreen.WindowRow; iCurrent >= 0 && iCurrent < screen.HostScreen.WindowRow + screen.HostScreen.WindowHeight; iCurrent++)
            {
                if (psBottomMost.HostScreen.LogicalRows > 24)
                {
                    sRowSize[iCurrent] = CYCHAR132;
                    sRowMin[iCurrent] = (short)System.Math.Max(1, (CYCHAR132 / 7.0));
                }
                else
                {
                    sRowSize[iCurrent] = CYCHAR80;
                    sRowMin[iCurrent] = (short)System.Math.Max(1, (CYCHAR80 / 4.0));
                }
                sRowScaled[iCurrent] = sRowSize[iCurrent];
                bRowUsed[iCurrent] = false;
            }

            this.ScreenLayout.LayoutWidth = 0;
            this.ScreenLayout.LayoutHeight = 0;
            this.ScreenLayout.LayoutDefaultWidth = 0;
            this.ScreenLayout.LayoutDefaultHeight = 0;
        }

        /// <summary>
        /// Lets each live, sizeable field layout compute its control size, then raises its minimum
        /// width and height to at least 1 pixel, so every such field claims something in both
        /// directions.
        /// </summary>
        protected void LayoutCtrlSize()
        {
            var screen = this.Screen;

            for (int i = 0; i < screen.FieldCount; i++)
            {
                if ((!screen[i].HostField.IsZapped) && (screen[i].IsSizeable()))
                {
                    var fieldLayout = (screen[i].FieldLayout as ClassicFieldLayout);

                    fieldLayout.SetCtrlSize();

                    fieldLayout.MinWidth = Math.Max(fieldLayout.MinWidth, 1);
                    fieldLayout.MinHeight = Math.Max(fieldLayout.MinHeight, 1);
                }
            }
        }

        /// <summary>
        /// Creates each field layout's font at unscaled size. ApplyLayout calls this before control
        /// sizes are computed, and CreateScaledFonts after scaling.
        /// </summary>
        protected void CreateUnscaledFonts()
        {
            this.Screen.Fields.Select(field => field.Layout).Cast<ClassicFieldLayout>().ForEach(fieldLayout =>
            {
                fieldLayout.CreateFont(false);
            });
        }

        /// <summary>
        /// Snaps menu items onto columns already taken by other menu items within two columns.
        /// Fields are visited from last to first. For each menu item, Col + 2 down to Col - 2 are
        /// tried inside the window; the first one already marked wins, and the width shrinks by the
        /// same amount so the right edge stays put. With Col 10, width 8 and only column 11 marked,
        /// the item moves to 11 with width 7 and still ends at 18.
        /// </summary>
        private void LayoutMenuItems()
        {
            int i, j, Col;
            var screen = this.Screen;
            var fGood = new bool[MAXCOLS + 1];

            Populate<bool>(fGood, false);

            for (i = screen.FieldCount - 1; i >= 0; i--)
            {
                if ((!screen[i].HostField.IsZapped) && (screen[i].HostField.Type == FieldType.MENU_ITEM))
                {
                    Col = screen[i].HostField.AlignColumn;
                    for (j = +2; j >= -2; j--)
                    {
                        if ((Col + j >= screen.HostScreen.WindowColumn) && (Col + j < screen.HostScreen.WindowColumn + screen.HostScreen.WindowWidth + 1) &&
                          fGood[Col + j])
                        {
                            screen[i].HostField.AlignColumn = Col + j;
                            screen[i].HostField.AlignWidth = screen[i].HostField.AlignWidth - j;
                            break;
                        }
                    }
                    // The item's final column is marked whether or not it moved, so items met
                    // later can snap onto it.
                    fGood[screen[i].HostField.AlignColumn] = true;
                }
            }
        }

        /// <summary>
        /// Moves each group of linked toggles by one shared offset, stored in layoutArray at the
        /// linked field's index. (0, 0) means not yet set, and (-1, -1) means the group stays where
        /// it is.
        /// </summary>
        private void LayoutRadioButtons()
        {
            int i;
            var screen = this.Screen;
            var layoutArray = new Point[screen.FieldCount];

            for (i = 0; i < screen.FieldCount; i++)
            {
                if ((!screen[i].HostField.IsZapped) && (screen[i].HostField.Type == FieldType.TOGGLE))
                {
                    if (screen[i].Link != null)
                    {
                        int indx = screen[i].Link.HostField.Index;
                        var ppt = layoutArray[indx];
                        if ((ppt.X != -1) && (ppt.Y != -1))
                        {
                            // The group is frozen as soon as one of its toggles lies left of or
                            // above the field it links to.
                            if (screen[i].Link.HostField.AlignColumn > screen[i].HostField.AlignColumn ||
                              screen[i].Link.HostField.AlignRow > screen[i].HostField.AlignRow)
                            {
                                layoutArray[indx] = new Point(-1, -1);
                            }
                            else
                            {
                                // The first toggle sets the offset to the distance from its
                                // aligned cell to its output cell. Because ppt still holds the old
                                // (0, 0), that first offset is stored without the overlap check.
                                // Each later toggle passes the stored offset through
                                // CheckChoiceOffset, which can only shrink it, and a shrink to
                                // zero freezes the group. If the first distance is itself zero,
                                // the next toggle computes it again.
                                if (ppt.X == 0 && ppt.Y == 0)
                                {
                                    layoutArray[indx] = new Point(screen[i].HostField.OutColumn - screen[i].HostField.AlignColumn, screen[i].HostField.OutRow - screen[i].HostField.AlignRow);
                                }
                                if (ppt.X != 0 || ppt.Y != 0)
                                {
                                    CheckChoiceOffset(i, FieldType.TOGGLE, FieldClass.NONE, ref ppt);
                                    if (ppt.X == 0 && ppt.Y == 0)
                                    {
                                        layoutArray[indx] = new Point(-1, -1);
                                    }
                                    else
                                    {
                                        layoutArray[indx] = ppt;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Second pass: applies each group's surviving offset to its toggles, skipping any
            // toggle it would push to a negative column or row.
            for (i = 0; i < screen.FieldCount; i++)
            {
                if ((!screen[i].HostField.IsZapped) && (screen[i].HostField.Type == FieldType.TOGGLE) && (screen[i].Link != null))
                {
                    var ppt = layoutArray[screen[i].Link.HostField.Index];
                    if ((ppt.X != -1) && (ppt.Y != -1) && (ppt.X >= -screen[i].HostField.AlignColumn) && (ppt.Y >= -screen[i].HostField.AlignRow))
                    {
                        screen[i].HostField.AlignColumn = screen[i].HostField.AlignColumn + ppt.X;
                        screen[i].HostField.AlignRow = screen[i].HostField.AlignRow + ppt.Y;
                    }
                }
            }
        }

        /// <summary>
        /// Follows the scheme of LayoutRadioButtons, but the offset is kept per choice field rather
        /// than per group, and only for choices linked to a choice-entry field. When the host
        /// screen shows field choices, nothing moves.
        /// </summary>
        private void LayoutChoices()
        {
            int i;
            var screen = this.Screen;

            if (screen.HostScreen.ShowFieldChoices)
            {
                return;
            }

            var layoutArray = new Point[screen.FieldCount];

            for (i = 0; i < screen.FieldCount; i++)
            {
                if ((!screen[i].HostField.IsZapped) && (screen[i].HostField.Class == FieldClass.FIELD_CHOICE) && (screen[i].Link != null))
                {
                    if ((screen[i].Link.HostField.Class == FieldClass.CHOICE_ENTRY) || (screen[i].Link.HostField.Class == FieldClass.CHOICE_NUMERIC_ENTRY))
                    {
                        int indx = screen[i].HostField.Index;
                        var ppt = layoutArray[indx];
                        if ((ppt.X != -1) && (ppt.Y != -1))
                        {
                            if (screen[i].Link.HostField.AlignColumn > screen[i].HostField.AlignColumn ||
                              screen[i].Link.HostField.AlignRow > screen[i].HostField.AlignRow)
                            {
                                layoutArray[indx] = new Point(-1, -1);
                            }
                            else
                            {
                                if (ppt.X == 0 && ppt.Y == 0)
                                {
                                    // The offset of a choice is built from earlier choices of the
                                    // same entry, walking back to HostScreen.RowFirst for its row.
                                    // For each one carrying CHOICE_GROUP_FLAG, the distance from
                                    // the previously visited choice to it is subtracted. With this
                                    // choice at column 30 and a flagged sibling at column 20, the
                                    // offset becomes (-10, 0).
                                    int previous = i;
                                    for (int j = i - 1; j >= screen.HostScreen.RowFirst(screen[i].HostField.Row); j--)
                                    {
                                        if ((screen[j].HostField.Class == FieldClass.FIELD_CHOICE) && (screen[j].Link == screen[i].Link))
                                        {
                                            if ((screen[j].HostField.Flags & CHOICE_GROUP_FLAG) == CHOICE_GROUP_FLAG)
                                            {
                                                int dx = screen[previous].HostField.AlignColumn - screen[j].HostField.AlignColumn;
                                                int dy = screen[previous].HostField.AlignRow - screen[j].HostField.AlignRow;
                                                ppt = new Point(ppt.X - dx, ppt.Y - dy);
                                                layoutArray[indx] = ppt;
                                            }
                                            previous = j;
                                        }
                                    }
                                }
                                // A nonzero offset is checked against other fields, ignoring
                                // choices of the same link. If the check collapses it to zero, the
                                // choice is marked to stay put.
                                if (ppt.X != 0 || ppt.Y != 0)
                                {
                                    CheckChoiceOffset(i, FieldType.NONE, FieldClass.FIELD_CHOICE, ref ppt);
                                    if (ppt.X == 0 && ppt.Y == 0)
                                    {
                                        layoutArray[indx] = new Point(-1, -1);
                                    }
                                    else
                                    {
                                        layoutArray[indx] = ppt;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Applies each choice's own surviving offset to its aligned column and row.
            for (i = 0; i < screen.FieldCount; i++)
            {
                if ((!screen[i].HostField.IsZapped) && (screen[i].HostField.Class == FieldClass.FIELD_CHOICE) && (screen[i].Link != null))
                {
                    var ppt = layoutArray[screen[i].HostField.Index];
                    if ((ppt.X != -1) && (ppt.Y != -1))
                    {
                        screen[i].HostField.AlignColumn = screen[i].HostField.AlignColumn + ppt.X;
                        screen[i].HostField.AlignRow = screen[i].HostField.AlignRow + ppt.Y;
                    }
                }
            }
        }

        /// <summary>
        /// Turns field sizes into per-column and per-row minimums and defaults. Columns come first.
        /// Fields are taken one at a time in order of falling AverageWidth, with ties going to the
        /// lower index, and each is flagged so it is taken only once. Order matters, because a
        /// helper raises a cell's claim, and adds to its counter, only when its own value is
        /// larger. After that, each window cell's summed minimum raises its column's sizes. Rows
        /// repeat this with AverageHeight, and LayoutSubfiles sizes subfile areas last.
        /// </summary>
        private void LayoutRowColSize(bool bChanged)
        {
            var screen = this.Screen;

            foreach (var field in screen.Fields)
            {
                field.HostField.Flags &= ~LAYOUT_PROCESSED_FLAG;
            }

            while (true)
            {
                int iNext = -1;
                float cxAvgMax = FloatMinValue;

                for (int i = 0; i < screen.FieldCount; i++)
                {
                    // Only fields that are original or still on their aligned row take part;
                    // subfiles are handled in LayoutSubfiles instead.
                    if ((!screen[i].HostField.IsZapped) && screen[i].IsSizeable() && (screen[i].HostField.Type != FieldType.SUBFILE) &&
                      ((screen[i].HostField.Flags & LAYOUT_PROCESSED_FLAG) != LAYOUT_PROCESSED_FLAG))
                    {
                        if (screen[i].HostField.IsOriginal || screen[i].HostField.Row == screen[i].HostField.AlignRow)
                        {
                            var fieldLayout = screen[i].FieldLayout as ClassicFieldLayout;
                            if (fieldLayout.AverageWidth > cxAvgMax)
                            {
                                cxAvgMax = fieldLayout.AverageWidth;
                                iNext = i;
                                if (DEBUG_LAYOUT)
                                {
                                    DebugSingleton.Trace(TraceMode.LAYOUT, "layoutRowColSize: iNext: {0}, cxAvgMax: {1:0.000000}, screen[i].cxAvg: {2:0.000000}", iNext, cxAvgMax, fieldLayout.AverageWidth);
                                }
                            }
                        }
                    }
                }

                if (DEBUG_LAYOUT)
                {
                    DebugSingleton.Trace(TraceMode.LAYOUT, "layoutRowColSize: processing iNext: {0}", iNext);
                }

                if (iNext == -1)
                {
                    break;
                }

                var nextField = screen[iNext];
                var nextLayout = nextField.FieldLayout as ClassicFieldLayout;
                nextField.HostField.Flags |= LAYOUT_PROCESSED_FLAG;

                // Subfile headings and folders always spread over their aligned columns, except on
                // open-access screens, where they claim nothing. Other fields with both a left and
                // a right scaling column use those anchors. Added fields that lack the pair claim
                // nothing.
                if ((nextField.HostField.Type == FieldType.SUBFILE_HEADING) || (nextField.HostField.Type == FieldType.SUBFILE_FOLDER))
                {
                    if (!screen.IsOpenAccessScreen)
                    {
                        LayoutUnchangedFieldCols(nextField, bChanged);
                    }
                }
                else
                {
                    var scaleProps = new ScaleProperties(nextLayout);
                    if (scaleProps.LeftCol != -999 && scaleProps.RightCol != -999)
                    {
                        LayoutChangedFieldCols(nextField, scaleProps);
                    }
                    else if (!nextField.IsAdded)
                    {
                        LayoutUnchangedFieldCols(nextField, bChanged);
                    }
                }
            }

            foreach (var field in screen.Fields)
            {
                field.HostField.Flags &= ~LAYOUT_PROCESSED_FLAG;
            }

            if (DEBUG_LAYOUT)
            {
                DebugSingleton.Trace(TraceMode.LAYOUT, "Checking column sizes");
            }

            for (int col = screen.HostScreen.WindowColumn; col >= 0 && col < MAXCOLS && col < screen.HostScreen.WindowColumn + screen.HostScreen.WindowWidth + 1; col++)
            {
                for (int row = screen.HostScreen.WindowRow; row >= 0 && row < MAXROWS && row < screen.HostScreen.WindowRow + screen.HostScreen.WindowHeight; row++)
                {
                    // Sums a cell's three claims. Once the counter exceeds 256 (more than one
                    // cell's worth of claims), the sum is scaled by 256 over the counter. A center
                    // claim of 10 raised twice has counter 512 and needs only 5. The column's
                    // scaled, default and minimum sizes are then raised, never lowered, to that
                    // amount.
                    int cxMin = aLeftMin[INDEX(col, row)] + aCenterMin[INDEX(col, row)] + aRightMin[INDEX(col, row)];
                    if (cxMin == 0)
                    {
                        continue;
                    }

                    if (aHorzOffset[INDEX(col, row)] > 256)
                    {
                        if (DEBUG_LAYOUT)
                        {
                            DebugSingleton.Trace(TraceMode.LAYOUT, "  Column {0} minimum reduced from {1} to {2} at row {3}", col, cxMin, cxMin * 256L / aHorzOffset[INDEX(col, row)], row);
                        }
                        cxMin = MulDiv(cxMin, 256, aHorzOffset[INDEX(col, row)]);
                    }
                    if (sColScaled[col] < cxMin)
                    {
                        if (DEBUG_LAYOUT)
                        {
                            DebugSingleton.Trace(TraceMode.LAYOUT, "  Column {0} default changed from {1} to {2} at row {3}", col, sColScaled[col], cxMin, row);
                        }
                        sColScaled[col] = (short)cxMin;
                    }
                    if (sColSize[col] < cxMin)
                    {
                        if (DEBUG_LAYOUT)
                        {
                            DebugSingleton.Trace(TraceMode.LAYOUT, "  Column {0} default changed from {1} to {2} at row {3}", col, sColSize[col], cxMin, row);
                        }
                        sColSize[col] = (short)cxMin;
                    }
                    if (sColMin[col] < cxMin)
                    {
                        if (DEBUG_LAYOUT)
                        {
                            DebugSingleton.Trace(TraceMode.LAYOUT, "  Column {0} minimum changed from {1} to {2} at row {3}", col, sColMin[col], cxMin, row);
                        }
                        sColMin[col] = (short)cxMin;
                    }
                }
            }

            // Row pass: the same largest-first selection by AverageHeight, dispatching to the row
            // helpers.
            while (true)
            {
                int iNext = -1;
                float cyAvgMax = FloatMinValue;

                for (int i = 0; i < screen.FieldCount; i++)
                {
                    if ((!screen[i].HostField.IsZapped) && screen[i].IsSizeable() && (screen[i].HostField.Type != FieldType.SUBFILE) &&
                      ((screen[i].HostField.Flags & LAYOUT_PROCESSED_FLAG) != LAYOUT_PROCESSED_FLAG))
                    {
                        if (screen[i].HostField.IsOriginal || screen[i].HostField.Row == screen[i].HostField.AlignRow)
                        {
                            var fieldLayout = screen[i].FieldLayout as ClassicFieldLayout;
                            if (fieldLayout.AverageHeight > cyAvgMax)
                            {
                                cyAvgMax = fieldLayout.AverageHeight;
                                iNext = i;
                            }
                        }
                    }
                }

                if (iNext == -1)
                {
                    break;
                }

                var nextField = screen[iNext];
                var nextLayout = nextField.FieldLayout as ClassicFieldLayout;
                nextField.HostField.Flags |= LAYOUT_PROCESSED_FLAG;

                if ((nextField.HostField.Type == FieldType.SUBFILE_HEADING) || (nextField.HostField.Type == FieldType.SUBFILE_FOLDER))
                {
                    if (!screen.IsOpenAccessScreen)
                    {
                        LayoutUnchangedFieldRows(nextField, bChanged);
                    }
                }
                else
                {
                    var scaleProps = new ScaleProperties(nextLayout);
                    if (scaleProps.TopRow != -999 && scaleProps.BottomRow != -999)
                    {
                        LayoutChangedFieldRows(nextField, scaleProps);
                    }
                    else if (!nextField.IsAdded)
                    {
                        LayoutUnchangedFieldRows(nextField, bChanged);
                    }
                }
            }

            if (DEBUG_LAYOUT)
            {
                DebugSingleton.Trace(TraceMode.LAYOUT, "Checking row sizes");
            }

            // Row version of the cell check: each window row is raised to its cells' scaled
            // minimum, scanning columns through the extra one past the window width.
            for (int row = screen.HostScreen.WindowRow; row >= 0 && row < MAXROWS && row < screen.HostScreen.WindowRow + screen.HostScreen.WindowHeight; row++)
            {
                for (int col = screen.HostScreen.WindowColumn; col >= 0 && col < MAXCOLS && col < screen.HostScreen.WindowColumn + screen.HostScreen.WindowWidth + 1; col++)
                {
                    int cyMin = aTopMin[INDEX(col, row)] + aMiddleMin[INDEX(col, row)] + aBottomMin[INDEX(col, row)];
                    if (cyMin == 0)
                    {
                        continue;
                    }

                    if (aVertOffset[INDEX(col, row)] > 256)
                    {
                        if (DEBUG_LAYOUT)
                        {
                            DebugSingleton.Trace(TraceMode.LAYOUT, "  Row {0} minimum reduced from {1} to {2} at column {3}", row, cyMin, cyMin * 256L / aVertOffset[INDEX(col, row)], col);
                        }
                        cyMin = MulDiv(cyMin, 256, aVertOffset[INDEX(col, row)]);
                    }
                    if (sRowScaled[row] < cyMin)
                    {
                        if (DEBUG_LAYOUT)
                        {
                            DebugSingleton.Trace(TraceMode.LAYOUT, "  Row {0} minimum changed from {1} to {2} at column {3}", row, sRowScaled[row], cyMin, col);
                        }
                        sRowScaled[row] = (short)cyMin;
                    }
                    if (sRowSize[row] < cyMin)
                    {
                        if (DEBUG_LAYOUT)
                        {
                            DebugSingleton.Trace(TraceMode.LAYOUT, "  Row {0} default changed from {1} to {2} at column {3}", row, sRowSize[row], cyMin, col);
                        }
                        sRowSize[row] = (short)cyMin;
                    }
                    if (sRowMin[row] < cyMin)
                    {
                        if (DEBUG_LAYOUT)
                        {
                            DebugSingleton.Trace(TraceMode.LAYOUT, "  Row {0} minimum changed from {1} to {2} at column {3}", row, sRowMin[row], cyMin, col);
                        }
                        sRowMin[row] = (short)cyMin;
                    }
                }
            }

            LayoutSubfiles();
        }

        /// <summary>
        /// Spreads a field's layout width and minimum width over its AlignWidth columns, left to
        /// right, as center claims in every row it covers. When bChanged is set and the span is
        /// nonzero, each column takes the remainder times its default size over the remaining span;
        /// otherwise the remainder is split evenly and rounded. For width 50 and minimum 20 over 4
        /// columns, the first column takes 13 and 5, leaving 37 and 15 for the other three.
        /// </summary>
        private void LayoutUnchangedFieldCols(Field field, bool bChanged)
        {
            int col, row, cxCol, cxMinCol;
            var screen = this.Screen;
            var fieldLayout = field.FieldLayout as ClassicFieldLayout;

            if (DEBUG_LAYOUT)
            {
                DebugSingleton.Trace(TraceMode.LAYOUT, "Checking unchanged field {0} columns: size = {1}, min = {2}, class = {3}, text = {4}", field.Index, fieldLayout.LayoutWidth, fieldLayout.MinWidth, field.HostField.Class, field.HostField.Text);
            }

            int cxRemaining = fieldLayout.LayoutWidth;
            int cxMinRemaining = fieldLayout.MinWidth;
            int colsRemaining = field.HostField.AlignWidth;
            // Pixel span of the field's columns, taken from the current scaled sizes; it drops by
            // each column's default size as columns are consumed.
            int cxDefault = ColumnToX(field.HostField.AlignColumn + colsRemaining) - ColumnToX(field.HostField.AlignColumn);

            for (col = field.HostField.AlignColumn; col >= 0 && col < MAXCOLS && col < field.HostField.AlignColumn + field.HostField.AlignWidth && col <= screen.HostScreen.WindowColumn + screen.HostScreen.WindowWidth; col++)
            {
                if (colsRemaining == 0)
                {
                    break;
                }

                if (bChanged && cxDefault != 0)
                {
                    cxCol = MulDiv(cxRemaining, sColSize[col], cxDefault);
                    cxMinCol = MulDiv(cxMinRemaining, sColSize[col], cxDefault);
                }
                else
                {
                    cxCol = (int)((double)cxRemaining / colsRemaining + 0.5);
                    cxMinCol = (int)((double)cxMinRemaining / colsRemaining + 0.5);
                }

                // A share below the column's default size is raised to that size, so wide columns
                // use up more of the remaining width.
                if (cxCol < sColSize[col])
                {
                    cxCol = sColSize[col];
                }

                // The minimum first rises to the largest center claim already made in this column
                // on any window row, so all rows of the column ask for the same width. The field's
                // own rows then take that value, and each raise adds one full cell (256) to the
                // counter.
                for (row = screen.HostScreen.WindowRow; row >= 0 && row < MAXROWS && row < screen.HostScreen.WindowRow + screen.HostScreen.WindowHeight; row++)
                {
                    if (cxMinCol < aCenterMin[INDEX(col, row)])
                    {
                        cxMinCol = aCenterMin[INDEX(col, row)];
                    }
                }
                for (row = field.HostField.AlignRow; row >= 0 && row < MAXROWS && row < field.HostField.AlignRow + field.HostField.AlignHeight; row++)
                {
                    if (aCenterMin[INDEX(col, row)] < cxMinCol)
                    {
                        if (DEBUG_LAYOUT)
                        {
                            DebugSingleton.Trace(TraceMode.LAYOUT, "  Column {0} row {1} center minimum changed from {2} to {3} by field {4}", col, row, aCenterMin[INDEX(col, row)], cxMinCol, field.Index);
                        }
                        aCenterMin[INDEX(col, row)] = cxMinCol;
                        aHorzOffset[INDEX(col, row)] += 256;
                    }
                }

                // Remainders never go below zero. bColUsed lets layoutDefault keep the column if
                // it sits at a window edge.
                cxRemaining = Math.Max(0, cxRemaining - cxCol);
                cxMinRemaining = Math.Max(0, cxMinRemaining - cxMinCol);
                if (cxDefault != 0)
                {
                    cxDefault -= sColSize[col];
                }
                colsRemaining--;
                bColUsed[col] = true;
            }
        }

        /// <summary>
        /// Row counterpart: height and minimum height spread over AlignHeight rows as middle
        /// claims. The scan for existing claims covers window columns without the extra column past
        /// the width.
        /// </summary>
        private void LayoutUnchangedFieldRows(Field field, bool bChanged)
        {
            int col, row, cyRow, cyMinRow;
            var screen = this.Screen;
            var fieldLayout = field.FieldLayout as ClassicFieldLayout;

            if (DEBUG_LAYOUT)
            {
                DebugSingleton.Trace(TraceMode.LAYOUT, "Checking unchanged field {0} rows: size = {1}, min = {2}, class = {3}, text = {4}", field.Index, fieldLayout.LayoutHeight, fieldLayout.MinHeight, field.HostField.Class, field.HostField.Text);
            }

            int cyRemaining = fieldLayout.LayoutHeight;
            int cyMinRemaining = fieldLayout.MinHeight;
            int rowsRemaining = field.HostField.AlignHeight;
            int cyDefault = RowToY(field.HostField.AlignRow + rowsRemaining) - RowToY(field.HostField.AlignRow);

            for (row = field.HostField.AlignRow; row >= 0 && row < MAXROWS && row < field.HostField.AlignRow + field.HostField.AlignHeight; row++)
            {
                if (rowsRemaining == 0)
                {
                    break;
                }

                if (bChanged && cyDefault != 0)
                {
                    cyRow = MulDiv(cyRemaining, sRowSize[row], cyDefault);
                    cyMinRow = MulDiv(cyMinRemaining, sRowSize[row], cyDefault);
                }
                else
                {
                    cyRow = (int)((double)cyRemaining / rowsRemaining + 0.5);
                    cyMinRow = (int)((double)cyMinRemaining / rowsRemaining + 0.5);
                }

                if (cyRow < sRowSize[row])
                {
                    cyRow = sRowSize[row];
                }

                for (col = screen.HostScreen.WindowColumn; col >= 0 && col < MAXCOLS && col < screen.HostScreen.WindowColumn + screen.HostScreen.WindowWidth; col++)
                {
                    if (cyMinRow < aMiddleMin[INDEX(col, row)])
                    {
                        cyMinRow = aMiddleMin[INDEX(col, row)];
                    }
                }
                for (col = field.HostField.AlignColumn; col >= 0 && col < MAXCOLS && col < field.HostField.AlignColumn + field.HostField.AlignWidth; col++)
                {
                    if (aMiddleMin[INDEX(col, row)] < cyMinRow)
                    {
                        if (DEBUG_LAYOUT)
                        {
                            DebugSingleton.Trace(TraceMode.LAYOUT, "  Column {0} row {1} middle minimum changed from {2} to {3} by field {4}", col, row, aMiddleMin[INDEX(col, row)], cyMinRow, field.Index);
                        }
                        aMiddleMin[INDEX(col, row)] = cyMinRow;
                        aVertOffset[INDEX(col, row)] += 256;
                    }
                }

                cyRemaining = Math.Max(0, cyRemaining - cyRow);
                cyMinRemaining = Math.Max(0, cyMinRemaining - cyMinRow);
                if (cyDefault != 0)
                {
                    cyDefault -= sRowSize[row];
                }
                rowsRemaining--;
                bRowUsed[row] = true;
            }
        }

        /// <summary>
        /// Spreads a field placed by scaling anchors. An anchor is a column plus an offset in
        /// 256ths of a column. A negative left offset means the field starts that far inside the
        /// previous column; a positive right offset means it ends that far inside RightCol. Those
        /// partial cells get right and left claims, with the offset added to the counter, and the
        /// columns from LeftCol up to RightCol get center claims.
        /// </summary>
        private void LayoutChangedFieldCols(Field field, ScaleProperties scaleProps)
        {
            int firstCol, lastCol, topRow, bottomRow, col, row, cxCol, cxMinCol;
            var screen = this.Screen;
            var fieldLayout = field.FieldLayout as ClassicFieldLayout;

            if (DEBUG_LAYOUT)
            {
                DebugSingleton.Trace(TraceMode.LAYOUT, "Checking changed field {0} columns: size = {1}, min = {2}, class = {3}, text = {4}", field.Index, fieldLayout.LayoutWidth, fieldLayout.MinWidth, field.HostField.Class, field.HostField.Text);
            }

            int cxRemaining = fieldLayout.LayoutWidth;
            int cxMinRemaining = fieldLayout.MinWidth;

            // firstCol and lastCol bound the nonzero scaled columns. lastCol scans down from
            // LogicalColumns + 1, the highest entry ColumnToX can reach. A partial claim outside
            // these bounds is not recorded, but its width still comes off the remainder.
            for (firstCol = 0; firstCol < sColScaled.Length && sColScaled[firstCol] == 0; firstCol++)
            {
            }
            for (lastCol = screen.HostScreen.LogicalColumns + 1; lastCol > 0 && sColScaled[lastCol] == 0; lastCol--)
            {
            }

            // The rows covered are the scaling rows, stepping back one where a negative offset
            // places an edge inside the row above; without a top and bottom anchor, the aligned
            // rows are used.
            if (scaleProps.TopRow != -999 && scaleProps.BottomRow != -999)
            {
                topRow = scaleProps.TopOffset < 0 ? Math.Max(0, scaleProps.TopRow - 1) : scaleProps.TopRow;
                bottomRow = scaleProps.BottomOffset < 0 ? Math.Max(0, scaleProps.BottomRow - 1) : scaleProps.BottomRow;
            }
            else
            {
                topRow = field.HostField.AlignRow;
                bottomRow = field.HostField.AlignRow + field.HostField.AlignHeight - 1;
            }

            if (scaleProps.LeftOffset != 0)
            {
                // LeftCol 0 becomes 1 so that LeftCol - 1 is a valid index. scaleProps is a struct
                // copy, so the change stays inside this call.
                if (scaleProps.LeftCol == 0)
                {
                    scaleProps.LeftCol = 1;
                }
                // Width taken from the previous column is its default size times the offset's
                // fraction, so a 6-pixel column with offset -128 gives 3 pixels. The partial
                // minimum is the anchor's minimum, capped by the field's minimum width.
                cxCol = (int)(sColSize[scaleProps.LeftCol - 1] * -scaleProps.LeftOffset / 256L);
                cxMinCol = Math.Min(scaleProps.LeftMin, fieldLayout.MinWidth);
                if (scaleProps.LeftCol > firstCol)
                {
                    if (field.Visible)
                    {
                        for (row = topRow; row >= 0 && row < MAXROWS && row <= bottomRow; row++)
                        {
                            if (aRightMin[INDEX(scaleProps.LeftCol - 1, row)] < cxMinCol)
                            {
                                if (DEBUG_LAYOUT)
                                {
                                    DebugSingleton.Trace(TraceMode.LAYOUT, "  Column {0} row {1} right minimum changed from {2} to {3} by field {4}", scaleProps.LeftCol - 1, row, aRightMin[INDEX(scaleProps.LeftCol - 1, row)], cxMinCol, field.Index);
                                }
                                aRightMin[INDEX(scaleProps.LeftCol - 1, row)] = cxMinCol;
                                // Subtracting a negative offset adds its magnitude, so a
                                // half-column claim adds 128 to the counter.
                                aHorzOffset[INDEX(scaleProps.LeftCol - 1, row)] -= scaleProps.LeftOffset;
                            }
                        }
                    }
                    bColUsed[scaleProps.LeftCol - 1] = true;
                }
                cxRemaining = Math.Max(0, cxRemaining - cxCol);
                cxMinRemaining = Math.Max(0, cxMinRemaining - cxMinCol);
            }

            if (scaleProps.RightOffset != 0)
            {
                // The right edge takes the offset's fraction of RightCol itself and records a left
                // claim there, provided RightCol is within the nonzero columns.
                cxCol = (int)(sColSize[scaleProps.RightCol] * scaleProps.RightOffset / 256L);
                cxMinCol = Math.Min(scaleProps.RightMin, fieldLayout.MinWidth);
                if (scaleProps.RightCol <= lastCol)
                {
                    if (field.Visible)
                    {
                        for (row = topRow; row >= 0 && row < MAXROWS && row <= bottomRow; row++)
                        {
                            if (aLeftMin[INDEX(scaleProps.RightCol, row)] < cxMinCol)
                            {
                                if (DEBUG_LAYOUT)
                                {
                                    DebugSingleton.Trace(TraceMode.LAYOUT, "  Column {0} row {1} left minimum changed from {2} to {3} by field {4}", scaleProps.RightCol, row, aLeftMin[INDEX(scaleProps.RightCol, row)], cxMinCol, field.Index);
                                }
                                aLeftMin[INDEX(scaleProps.RightCol, row)] = cxMinCol;
                                aHorzOffset[INDEX(scaleProps.RightCol, row)] += scaleProps.RightOffset;
                            }
                        }
                    }
                    bColUsed[scaleProps.RightCol] = true;
                }
                cxRemaining = Math.Max(0, cxRemaining - cxCol);
                cxMinRemaining = Math.Max(0, cxMinRemaining - cxMinCol);
            }

            // Full columns between the anchors keep their default size and take a share of the
            // minimum in proportion to that size over the width still remaining: 30 of 60
            // remaining on a 6-pixel column gives 3. Hidden fields mark the columns used but claim
            // nothing.
            for (col = scaleProps.LeftCol; col >= 0 && col < MAXCOLS && col < scaleProps.RightCol; col++)
            {
                if (field.Visible)
                {
                    // Once the width is used up, later columns bring no share of their own, though
                    // the column's existing center maximum is still applied to the field's rows.
                    if (cxRemaining == 0)
                    {
                        cxCol = cxMinCol = 0;
                    }
                    else
                    {
                        cxCol = sColSize[col];
                        cxMinCol = MulDiv(cxMinRemaining, cxCol, cxRemaining);
                    }
                    if (cxCol < sColSize[col])
                    {
                        cxCol = sColSize[col];
                    }

                    for (row = screen.HostScreen.WindowRow; row >= 0 && row < MAXROWS && row < screen.HostScreen.WindowRow + screen.HostScreen.WindowHeight; row++)
                    {
                        if (cxMinCol < aCenterMin[INDEX(col, row)])
                        {
                            cxMinCol = aCenterMin[INDEX(col, row)];
                        }
                    }
                    for (row = topRow; row >= 0 && row < MAXROWS && row <= bottomRow; row++)
                    {
                        if (aCenterMin[INDEX(col, row)] < cxMinCol)
                        {
                            if (DEBUG_LAYOUT)
                            {
                                DebugSingleton.Trace(TraceMode.LAYOUT, "  Column {0} row {1} center minimum changed from {2} to {3} by field {4}", col, row, aCenterMin[INDEX(col, row)], cxMinCol, field.Index);
                            }
                            aCenterMin[INDEX(col, row)] = cxMinCol;
                            aHorzOffset[INDEX(col, row)] += 256;
                        }
                    }

                    cxRemaining = Math.Max(0, cxRemaining - cxCol);
                    cxMinRemaining = Math.Max(0, cxMinRemaining - cxMinCol);
                }
                bColUsed[col] = true;
            }
        }

        /// <summary>
        /// Row counterpart of LayoutChangedFieldCols: partial top and bottom claims go into the
        /// bottom and top tables of the neighbouring rows, and whole rows get middle claims across
        /// the field's columns.
        /// </summary>
        private void LayoutChangedFieldRows(Field field, ScaleProperties scaleProps)
        {
            int firstRow, lastRow, leftCol, rightCol, col, row, cyRow = 0, cyMinRow = 0;
            var screen = this.Screen;
            var fieldLayout = field.FieldLayout as ClassicFieldLayout;

            if (DEBUG_LAYOUT)
            {
                DebugSingleton.Trace(TraceMode.LAYOUT, "Checking changed field {0} rows: size = {1}, min = {2}, class = {3}, text = {4}", field.Index, fieldLayout.LayoutHeight, fieldLayout.MinHeight, field.HostField.Class, field.HostField.Text);
            }

            int cyRemaining = fieldLayout.LayoutHeight;
            int cyMinRemaining = fieldLayout.MinHeight;

            // When every scaled row is zero, the whole logical screen counts as valid. Otherwise
            // firstRow and lastRow bound the nonzero rows, with the last found by scanning down
            // from LogicalRows.
            if (sRowScaled.All(value => value == 0))
            {
                firstRow = 0;
                lastRow = screen.HostScreen.LogicalRows;
            }
            else
            {
                for (firstRow = 0; firstRow < sRowScaled.Length && sRowScaled[firstRow] == 0; firstRow++)
                {
                }
                for (lastRow = screen.HostScreen.LogicalRows; sRowScaled[lastRow] == 0; lastRow--)
                {
                }
            }

            // Columns covered are the scaling columns, stepping back one for a negative offset;
            // without both anchors, the aligned columns are used.
            if (scaleProps.LeftCol != -999 && scaleProps.RightCol != -999)
            {
                leftCol = scaleProps.LeftOffset < 0 ? Math.Max(0, scaleProps.LeftCol - 1) : scaleProps.LeftCol;
                rightCol = scaleProps.RightOffset < 0 ? Math.Max(0, scaleProps.RightCol - 1) : scaleProps.RightCol;
            }
            else
            {
                leftCol = field.HostField.AlignColumn;
                rightCol = field.HostField.AlignColumn + field.HostField.AlignWidth - 1;
            }

            if (scaleProps.TopOffset != 0)
            {
                // The row above is read at index 0 when TopRow is 0, so the lookup stays inside
                // the array.
                cyRow = (int)(sRowSize[Math.Max(scaleProps.TopRow - 1, 0)] * -scaleProps.TopOffset / 256L);
                cyMinRow = Math.Min(scaleProps.TopMin, fieldLayout.MinHeight);
                if (scaleProps.TopRow > firstRow)
                {
                    if (field.Visible)
                    {
                        for (col = leftCol; col >= 0 && col < MAXCOLS && col <= rightCol; col++)
                        {
                            if (aBottomMin[INDEX(col, scaleProps.TopRow - 1)] < cyMinRow)
                            {
                                if (DEBUG_LAYOUT)
                                {
                                    DebugSingleton.Trace(TraceMode.LAYOUT, "  Column {0} row {1} bottom minimum changed from {2} to {3} by field {4}", col, scaleProps.TopRow, aBottomMin[INDEX(col, scaleProps.TopRow - 1)], scaleProps.TopMin, field.Index);
                                }
                                aBottomMin[INDEX(col, scaleProps.TopRow - 1)] = cyMinRow;
                                aVertOffset[INDEX(col, scaleProps.TopRow - 1)] -= scaleProps.TopOffset;
                            }
                        }
                    }
                    bRowUsed[scaleProps.TopRow - 1] = true;
                }
                cyRemaining = Math.Max(0, cyRemaining - cyRow);
                cyMinRemaining = Math.Max(0, cyMinRemaining - cyMinRow);
            }

            if (scaleProps.BottomOffset != 0)
            {
                cyRow = (int)(sRowSize[scaleProps.BottomRow] * scaleProps.BottomOffset / 256L);
                cyMinRow = Math.Min(scaleProps.BottomMin, fieldLayout.MinHeight);
                // A bottom anchor below the last nonzero row only takes its minimum off both
                // remainders; no claim is recorded and no row is marked used.
                if (scaleProps.BottomRow > lastRow)
                {
                    cyRemaining = Math.Max(0, cyRemaining - scaleProps.BottomMin);
                    cyMinRemaining = Math.Max(0, cyMinRemaining - scaleProps.BottomMin);
                }
                else
                {
                    if (field.Visible)
                    {
                        for (col = leftCol; col >= 0 && col < MAXCOLS && col <= rightCol; col++)
                        {
                            if (aTopMin[INDEX(col, scaleProps.BottomRow)] < cyMinRow)
                            {
                                if (DEBUG_LAYOUT)
                                {
                                    DebugSingleton.Trace(TraceMode.LAYOUT, "  Column {0} row {1} top minimum changed from {2} to {3} by field {4}", col, scaleProps.BottomRow, aTopMin[INDEX(col, scaleProps.BottomRow)], scaleProps.BottomMin, field.Index);
                                }
                                aTopMin[INDEX(col, scaleProps.BottomRow)] = cyMinRow;
                                aVertOffset[INDEX(col, scaleProps.BottomRow)] += scaleProps.BottomOffset;
                            }
                        }
                    }
                    cyRemaining = Math.Max(0, cyRemaining - cyRow);
                    cyMinRemaining = Math.Max(0, cyMinRemaining - cyMinRow);
                    bRowUsed[scaleProps.BottomRow] = true;
                }
            }

            // Whole rows between the anchors take shares of the minimum in proportion to their
            // default sizes, as the column version does.
            for (row = scaleProps.TopRow; row >= 0 && row < MAXROWS && row < scaleProps.BottomRow; row++)
            {
                if (field.Visible)
                {
                    if (cyRemaining == 0)
                    {
                        cyRow = cyMinRow = 0;
                    }
                    else
                    {
                        cyRow = sRowSize[row];
                        cyMinRow = MulDiv(cyMinRemaining, cyRow, cyRemaining);
                    }
                    if (cyRow < sRowSize[row])
                    {
                        cyRow = sRowSize[row];
                    }

                    for (col = screen.HostScreen.WindowColumn; col >= 0 && col < MAXCOLS && col < screen.HostScreen.WindowColumn + screen.HostScreen.WindowWidth; col++)
                    {
                        if (cyMinRow < aMiddleMin[INDEX(col, row)])
                        {
                            cyMinRow = aMiddleMin[INDEX(col, row)];
                        }
                    }
                    for (col = leftCol; col >= 0 && col < MAXCOLS && col <= rightCol; col++)
                    {
                        if (aMiddleMin[INDEX(col, row)] < cyMinRow)
                        {
                            if (DEBUG_LAYOUT)
                            {
                                DebugSingleton.Trace(TraceMode.LAYOUT, "  Column {0} row {1} middle minimum changed from {2} to {3} by field {4}", col, row, aMiddleMin[INDEX(col, row)], cyMinRow, field.Index);
                            }
                            aMiddleMin[INDEX(col, row)] = cyMinRow;
                            aVertOffset[INDEX(col, row)] += 256;
                        }
                    }

                    cyRemaining = Math.Max(0, cyRemaining - cyRow);
                    cyMinRemaining = Math.Max(0, cyMinRemaining - cyMinRow);
                }
                bRowUsed[row] = true;
            }
        }

        /// <summary>
        /// Sizes the area of each live, non-added subfile. Its last column becomes at least as wide
        /// as a vertical scroll bar, and its rows below any heading share one body height.
        /// </summary>
        private void LayoutSubfiles()
        {
            var screen = this.Screen;
            int scrollWidth = VScrollWidth;
            int firstRow, lastRow, lastCol, cyRow, cyMinRow;
            bool hasHeading = false;

            for (int i = 0; i < screen.FieldCount; i++)
            {
                var subfile = screen[i];
                if (subfile.HostField.IsZapped || subfile.HostField.Type != FieldType.SUBFILE || subfile.HostField.IsAdded)
                {
                    continue;
                }

                // The last column is capped at MAXCOLS, and a negative result skips the subfile
                // entirely.
                lastCol = subfile.HostField.AlignColumn + subfile.HostField.AlignWidth - 1;
                lastCol = Math.Min(MAXCOLS, lastCol);
                if (lastCol < 0)
                {
                    continue;
                }

                sColSize[lastCol] = Math.Max(sColSize[lastCol], (short)scrollWidth);
                sColMin[lastCol] = Math.Max(sColMin[lastCol], (short)scrollWidth);
                bColUsed[lastCol] = true;

                firstRow = subfile.HostField.Row;
                lastRow = subfile.HostField.Row + subfile.HostField.Height - 1;

                // Looks for a heading linked to this subfile on every row but the last, checking
                // fields from the row's RowFirst to RowLast index. The body starts under the
                // lowest row that has one.
                for (int row = subfile.HostField.Row; row >= 0 && row < subfile.HostField.Row + subfile.HostField.Height - 1; row++)
                {
                    int first = screen.HostScreen.RowFirst(row);
                    int last = screen.HostScreen.RowLast(row);
                    for (int j = first; j >= 0 && j <= last; j++)
                    {
                        if (screen[j].HostField.Type == FieldType.SUBFILE_HEADING && screen[j].Link == subfile)
                        {
                            firstRow = row + 1;
                            hasHeading = true;
                            break;
                        }
                    }
                }

                // Body height starts at the subfile font's character height plus 4, then rises to
                // the tallest body row. The last row carries an extra 5 pixels with a heading, or
                // 3 without; that extra is left out when comparing and added back afterward.
                cyRow = screen.DisplayAttributes[DisplayCategory.SUBFILE].CreateFont(this.ScreenLayout.MaintainAspectRatio).Item1.Info.CharHeight + 4;
                cyMinRow = cyRow;

                for (int row = firstRow; row >= 0 && row <= lastRow; row++)
                {
                    if (row == lastRow)
                    {
                        cyRow = Math.Max(cyRow, sRowSize[row] - (hasHeading ? 5 : 3));
                        cyMinRow = Math.Max(cyMinRow, sRowMin[row] - (hasHeading ? 5 : 3));
                    }
                    else
                    {
                        cyRow = Math.Max(cyRow, (int)sRowSize[row]);
                        cyMinRow = Math.Max(cyMinRow, (int)sRowMin[row]);
                    }
                }

                // With a 12-pixel font (16) and body rows of 12 whose last row is 20 without a
                // heading, the last row counts as 17, so body rows become 17 and the last one
                // becomes 20. Minimums follow the same rule.
                for (int row = firstRow; row >= 0 && row <= lastRow; row++)
                {
                    if (row == lastRow)
                    {
                        sRowSize[row] = (short)(cyRow + (hasHeading ? 5 : 3));
                        sRowMin[row] = (short)(cyMinRow + (hasHeading ? 5 : 3));
                    }
                    else
                    {
                        sRowSize[row] = (short)cyRow;
                        sRowMin[row] = (short)cyMinRow;
                    }
                    bRowUsed[row] = true;
                }
            }
        }

        /// <summary>
        /// Trims unused grid edges after sizing. The first window row and column are zeroed when no
        /// field uses them. Up to three trailing rows and two trailing columns are zeroed as well,
        /// stopping at the first used one from the end. The scaled arrays and window size are
        /// refreshed before and after, since ScaleScreen and the coordinate methods read the scaled
        /// arrays.
        /// </summary>
        private void layoutDefault()
        {
            var screen = this.Screen;

            LayoutSetDefault();
            LayoutScreenSize();

            if (!bRowUsed[screen.HostScreen.WindowRow])
            {
                sRowSize[screen.HostScreen.WindowRow] = sRowMin[screen.HostScreen.WindowRow] = 0;
            }
            for (int row = screen.HostScreen.WindowRow + screen.HostScreen.WindowHeight - 1; row >= screen.HostScreen.WindowRow + screen.HostScreen.WindowHeight - 3; row--)
            {
                if (bRowUsed[row])
                {
                    break;
                }
                sRowSize[row] = sRowMin[row] = 0;
            }

            if (!bColUsed[screen.HostScreen.WindowColumn])
            {
                sColSize[screen.HostScreen.WindowColumn] = sColMin[screen.HostScreen.WindowColumn] = 0;
            }
            for (int col = screen.HostScreen.WindowColumn + screen.HostScreen.WindowWidth; col >= screen.HostScreen.WindowColumn + screen.HostScreen.WindowWidth - 1; col--)
            {
                if (bColUsed[col])
                {
                    break;
                }
                sColSize[col] = sColMin[col] = 0;
            }

            LayoutSetDefault();
            LayoutScreenSize();
        }

        /// <summary>
        /// The window size is the pixel span of the window's columns and rows plus 18 and 8, which
        /// is twice CXMARGIN and twice CYMARGIN.
        /// </summary>
        public void LayoutScreenSize()
        {
          int cx = CalculateCx();
          int cy = CalculateCy();

          this.ScreenLayout.LayoutWidth = cx + 18;
          this.ScreenLayout.LayoutHeight = cy + 8;
        }

        /// <summary>
        /// Discards any scaling by copying default sizes into the scaled arrays: entries 0 to
        /// MAXCOLS for columns and 0 to MAXROWS - 1 for rows, so the final entry of each array
        /// keeps what it held.
        /// </summary>
        private void LayoutSetDefault()
        {
          int ndx;

          for (ndx = 0; ndx <= MAXCOLS; ndx++)
          {
            sColScaled[ndx] = sColSize[ndx];
          }
          for (ndx = 0; ndx < MAXROWS; ndx++)
          {
            sRowScaled[ndx] = sRowSize[ndx];
          }
        }

        /// <summary>
        /// Fits the grid to the default screen size. Scaled sizes restart from the defaults;
        /// columns and rows are shrunk toward their minimums or grown to meet the default width and
        /// height, and the size is measured again. The layout is never made smaller than the
        /// default screen. Controls are placed for that size, the size is measured once more, and
        /// the result becomes the default that Scale later scales from.
        /// </summary>
        private void ScaleScreen()
        {
          var screen = this.Screen;
          var default_size = this.ScreenLayout.DefaultScreenSize();
          var cxDefaultScreen = default_size.Width;
          var cyDefaultScreen = default_size.Height;

          LayoutSetDefault();

          LayoutScreenSize();

          DebugSingleton.Trace(TraceMode.LAYOUT, "------------------ Scale default -------------------");
          DumpLayout();

          ScaleColumns(cxDefaultScreen);

          DebugSingleton.Trace(TraceMode.LAYOUT, "------------------ Scale columns -------------------");
          DumpLayout();

          ScaleRows(cyDefaultScreen);

          DebugSingleton.Trace(TraceMode.LAYOUT, "------------------ Scale rows ----------------------");
          DumpLayout();

          LayoutScreenSize();

          // LayoutDefaultWidth and LayoutDefaultHeight are interim values here. ScaleCtrlPositions
          // compares against them, and they are overwritten after the final measurement below.
          this.ScreenLayout.LayoutWidth = Math.Max(this.ScreenLayout.LayoutWidth, cxDefaultScreen);
          this.ScreenLayout.LayoutDefaultWidth = Math.Max(this.ScreenLayout.LayoutWidth, cxDefaultScreen);
          this.ScreenLayout.LayoutHeight = Math.Max(this.ScreenLayout.LayoutHeight, cyDefaultScreen);
          this.ScreenLayout.LayoutDefaultHeight = Math.Max(this.ScreenLayout.LayoutHeight, cyDefaultScreen);

          ScaleCtrlPositions(this.ScreenLayout.LayoutWidth, this.ScreenLayout.LayoutHeight);

          DebugSingleton.Trace(TraceMode.LAYOUT, "------------------ Scale ctrl pos ------------------");
          DumpLayout();

          LayoutScreenSize();

          this.ScreenLayout.LayoutDefaultWidth = this.ScreenLayout.LayoutWidth;
          this.ScreenLayout.LayoutDefaultHeight = this.ScreenLayout.LayoutHeight;

          DebugSingleton.Trace(TraceMode.LAYOUT, "------------------ Scaling complete ----------------");
          DumpLayout();

          DebugSingleton.Trace(TraceMode.LAYOUT, "Setting window size to cx={0}, cy={1}", this.ScreenLayout.LayoutWidth, this.ScreenLayout.LayoutHeight);
        }

        /// <summary>
        /// Shrinks or grows scaled column widths until the layout width would match cx. The
        /// difference is handed out in rounds, from the right-most window column leftward. Each
        /// column asks for a share in proportion to its default size: the difference divided by the
        /// round's total over this size, at least 1. A round ends when the difference is spent, and
        /// the loop ends when no column can take more.
        /// </summary>
        private void ScaleColumns(int cx)
        {
          int nDesired, nSum = 0, col, nOld, nDenom, diff;
          var screen = this.Screen;
          var curr_width = this.ScreenLayout.LayoutWidth;

          diff = curr_width - cx;
          if (diff > 0)
          {
            // Screen smaller than default screen
            col = screen.HostScreen.WindowColumn;
            // Only columns with room above their minimum share a shrink. Three 6-pixel columns
            // with minimum 3 and a difference of 12 each ask for 4 but can give only 3, so 9
            // pixels go and 3 remain once no column can shrink further.
            for (; (col >= 0) && (col < screen.HostScreen.WindowColumn + screen.HostScreen.WindowWidth + 1); col++)
            {
              if (sColScaled[col] > sColMin[col])
              {
                nSum += sColSize[col];
              }
            }

            while (nSum != 0 && diff != 0)
            {
              // nOld keeps the previous round's total for the proportions, while nSum gathers the
              // columns that still have room for the next round.
              nOld = nSum;
              nDenom = diff;
              nSum = 0;
              for (col = screen.HostScreen.WindowColumn + screen.HostScreen.WindowWidth; col >= screen.HostScreen.WindowColumn; col--)
              {
                if (sColScaled[col] > sColMin[col])
                {
                  // The zero-size test comes first, so a zero-size column never divides. A column
                  // larger than the whole total (integer quotient 0) asks for 1 pixel.
                  if ((sColSize[col] != 0) && (nOld / sColSize[col] != 0))
                  {
                    nDesired = Math.Max((int)((nDenom) / (nOld / (double)sColSize[col]) + 0.5), 1);
                  }
                  else
                  {
                    nDesired = 1;
                  }
                  // A cut is capped by the column's room above its minimum and by what is left of
                  // the difference.
                  var nActual = Math.Min(nDesired, Math.Min(sColScaled[col] - sColMin[col], diff));
                  sColScaled[col] = (short)(sColScaled[col] - nActual);
                  diff -= nActual;
                  if (diff <= 0)
                  {
                    break;
                  }
                  if (sColScaled[col] > sColMin[col])
                  {
                    nSum += sColSize[col];
                  }
                }
              }
            }
          }
          else if (diff < 0)
          {
            // Screen larger than default screen
            col = screen.HostScreen.WindowColumn;
            // Growing spreads over every nonzero column with no upper cap: three 6-pixel columns
            // and a difference of 9 get 3 pixels each.
            for (; (col >= 0) && (col < screen.HostScreen.WindowColumn + screen.HostScreen.WindowWidth); col++)
            {
              if (sColSize[col] != 0)
              {
                nSum += sColSize[col];
              }
            }

            diff = -diff;
            while (nSum != 0 && diff != 0)
            {
              nOld = nSum;
              nDenom = diff;
              nSum = 0;
              for (col = screen.HostScreen.WindowColumn + screen.HostScreen.WindowWidth; col >= screen.HostScreen.WindowColumn; col--)
              {
                if (sColSize[col] != 0)
                {
                  if ((sColSize[col] == 0) || (nOld / sColSize[col] == 0))
                  {
                    nDesired = 1;
                  }
                  else
                  {
                    nDesired = Math.Max((int)((nDenom) / (nOld / (double)sColSize[col]) + 0.5), 1);
                  }
                  var nActual = Math.Min(nDesired, diff);
                  sColScaled[col] = (short)(sColScaled[col] + (short)nActual);
                  diff -= nActual;
                  if (diff <= 0)
                  {
                    break;
                  }
                  if (sColSize[col] != 0)
                  {
                    nSum += sColSize[col];
                  }
                }
              }
            }
          }

          // Any column left below its minimum is raised to it, and the pixels this adds are
          // counted. Because LayoutWidth has not changed, the retry target works out to a
          // difference of those pixels minus the scroll-bar width: 20 added pixels with a 17-pixel
          // scroll bar leave 3 more to shrink.
          int cxLost = 0;
          col = screen.HostScreen.WindowColumn;
          for (; (col >= 0) && (col < screen.HostScreen.WindowColumn + screen.HostScreen.WindowWidth); col++)
          {
            if (sColScaled[col] < sColMin[col])
            {
              cxLost += sColMin[col] - sColScaled[col];
              sColScaled[col] = sColMin[col];
            }
          }

          if (cxLost > 0)
          {
            ScaleColumns(this.ScreenLayout.LayoutWidth + VScrollWidth - cxLost);
          }
        }

        /// <summary>
        /// Row counterpart of ScaleColumns over WindowHeight rows, walking from the bottom row
        /// upward; the retry uses the horizontal scroll-bar height.
        /// </summary>
        private void ScaleRows(int cy)
        {
          int nDesired, nSum = 0, row, nOld, nDenom, diff;
          var screen = this.Screen;
          var curr_height = this.ScreenLayout.LayoutHeight;

          diff = curr_height - cy;
          if (diff > 0)
          {
            row = screen.HostScreen.WindowRow;
            for (; (row >= 0) && (row < screen.HostScreen.WindowRow + screen.HostScreen.WindowHeight); row++)
            {
              if (sRowScaled[row] > sRowMin[row])
              {
                nSum += sRowSize[row];
              }
            }

            while (nSum != 0 && diff != 0)
            {
              nOld = nSum;
              nDenom = diff;
              nSum = 0;
              for (row = screen.HostScreen.WindowRow + screen.HostScreen.WindowHeight - 1; row >= screen.HostScreen.WindowRow; row--)
              {
                if (sRowScaled[row] > sRowMin[row])
                {
                  if ((sRowSize[row] != 0) && (nOld / sRowSize[row] != 0))
                  {
                    nDesired = Math.Max((int)((nDenom) / (nOld / (double)sRowSize[row]) + 0.5), 1);
                  }
                  else
                  {
                    nDesired = 1;
                  }
                  var nActual = Math.Min(nDesired, Math.Min(sRowScaled[row] - sRowMin[row], diff));
                  sRowScaled[row] = (short)(sRowScaled[row] - nActual);
                  diff -= nActual;
                  if (diff <= 0)
                  {
                    break;
                  }
                  if (sRowScaled[row] > sRowMin[row])
                  {
                    nSum += sRowSize[row];
                  }
                }
              }
            }
          }
          else if (diff < 0)
          {
            row = screen.HostScreen.WindowRow;
            for (; (row >= 0) && (row < screen.HostScreen.WindowRow + screen.HostScreen.WindowHeight); row++)
            {
              if (sRowSize[row] != 0)
              {
                nSum += sRowSize[row];
              }
            }

            diff = -diff;
            while (nSum != 0 && diff != 0)
            {
              nOld = nSum;
              nDenom = diff;
              nSum = 0;
              for (row = screen.HostScreen.WindowRow + screen.HostScreen.WindowHeight - 1; row >= screen.HostScreen.WindowRow; row--)
              {
                if (sRowSize[row] != 0)
                {
                  if ((sRowSize[row] == 0) || (nOld / sRowSize[row] == 0))
                  {
                    nDesired = 1;
                  }
                  else
                  {
                    nDesired = Math.Max((int)((nDenom) / (nOld / (double)sRowSize[row]) + 0.5), 1);
                  }

                  var nActual = Math.Min(nDesired, diff);
                  sRowScaled[row] = (short)(sRowScaled[row] + (short)nActual);
                  diff -= nActual;
                  if (diff <= 0)
                  {
                    break;
                  }
                  nSum += sRowSize[row];
                }
              }
            }
          }

          int cyLost = 0;
          row = screen.HostScreen.WindowRow;
          for (; (row >= 0) && (row < screen.HostScreen.WindowRow + screen.HostScreen.WindowHeight); row++)
          {
            if (sRowScaled[row] < sRowMin[row])
            {
              cyLost += sRowMin[row] - sRowScaled[row];
              sRowScaled[row] = sRowMin[row];
            }
          }

          if (cyLost > 0)
          {
            ScaleRows(this.ScreenLayout.LayoutHeight + HScrollHeight - cyLost);
          }
        }

        /// <summary>
        /// Recreates each field layout's font at scaled size, after the scaled row and column sizes
        /// are final.
        /// </summary>
        protected void CreateScaledFonts()
        {
            this.Screen.Fields.Select(field => field.Layout).Cast<ClassicFieldLayout>().ForEach(fieldLayout =>
            {
                fieldLayout.CreateFont(true);
            });
        }

        /// <summary>
        /// These anchor lookups return -999 when the field layout has no scaling value, the same
        /// marker ScaleProperties uses.
        /// </summary>
        int GetScaleLeftCol(Field field)
        {
            return ((ClassicFieldLayout)field.FieldLayout).GetScalingLeftColumn(-999);
        }
        int GetScaleTopRow(Field field)
        {
            return ((ClassicFieldLayout)field.FieldLayout).GetScalingTopRow(-999);
        }
        int GetScaleRightCol(Field field)
        {
            return ((ClassicFieldLayout)field.FieldLayout).GetScalingRightColumn(-999);
        }
        int GetScaleBottomRow(Field field)
        {
            return ((ClassicFieldLayout)field.FieldLayout).GetScalingBottomRow(-999);
        }

        /// <summary>
        /// Turns each field's cells or anchors into a pixel rectangle for a cx by cy window, scaled
        /// from the default screen size. Placement comes in layers, each overriding the one before:
        /// grid cells, then type-specific adjustments, then explicit left, top, width and height,
        /// then scaling anchors. Results reach the field only where they differ. A second pass
        /// flags buttons, check boxes, hotspots and separators that overlap a sibling.
        /// </summary>
        protected virtual void ScaleCtrlPositions(int cx, int cy)
        {
            int x, y;
            var screen = this.Screen;
            var default_size = this.ScreenLayout.DefaultScreenSize();

            int cxDefaultScreen = default_size.Width;
            int cyDefaultScreen = default_size.Height;
            int ChDlgOffset = this.ScreenLayout.LeftOffset;
            int rwDlgOffset = this.ScreenLayout.TopOffset;

            // Beyond the default screen, a layout whose own default is wider scales from that
            // default instead. A cx no bigger than it is pinned to it, so the current and default
            // sizes are equal and ScaleLeft leaves positions unchanged.
            if (cx > cxDefaultScreen && this.ScreenLayout.LayoutDefaultWidth > cxDefaultScreen)
            {
                if (cx > this.ScreenLayout.LayoutDefaultWidth)
                {
                    cxDefaultScreen = this.ScreenLayout.LayoutDefaultWidth;
                }
                else
                {
                    cx = cxDefaultScreen = this.ScreenLayout.LayoutDefaultWidth;
                }
            }
            if (cy > cyDefaultScreen && this.ScreenLayout.LayoutDefaultHeight > cyDefaultScreen)
            {
                if (cy > this.ScreenLayout.LayoutDefaultHeight)
                {
                    cyDefaultScreen = this.ScreenLayout.LayoutDefaultHeight;
                }
                else
                {
                    cy = cyDefaultScreen = this.ScreenLayout.LayoutDefaultHeight;
                }
            }

            for (int i = 0; i < screen.FieldCount; i++)
            {
                var psScreen = screen[i];
                var fieldLayout = (psScreen.FieldLayout as ClassicFieldLayout);

                if (psScreen.HostField.IsZapped)
                {
                    continue;
                }

                // The moved-boundary flag is cleared on every live field here, and only the
                // overlap pass below sets it again.
                psScreen.HostField.Flags &= (~HostField.FieldFlags.MOVED_BOUNDARY);

                if (!psScreen.IsSizeable())
                {
                    continue;
                }

                var psScreenID = this.Screen.ScreenID;
                // Fields with an initial position or size property keep their placement when the
                // screen has an ID and the layout engine is not CUSTOM.
                if ((psScreenID != null) && (screen.Layout != LayoutEngine.CUSTOM) && (
                      psScreen.IsSet(FieldPropertyCodes.INITIAL_COLUMN_POSITION) ||
                      psScreen.IsSet(FieldPropertyCodes.INITIAL_POSITION) ||
                      psScreen.IsSet(FieldPropertyCodes.INITIAL_ROW_POSITION) ||
                      psScreen.IsSet(FieldPropertyCodes.INITIAL_SIZE)
                    ))
                {
                    continue;
                }

                if ((psScreen.HostField.Type == FieldType.SUBFILE_HEADING) || (psScreen.HostField.Type == FieldType.SUBFILE_FOLDER) ||
                  (fieldLayout.GetLeft(-999) == -999 && fieldLayout.GetTop(-999) == -999))
                {
                    // Grid placement: left is the pixel start of AlignColumn plus CXMARGIN, and
                    // the width runs to the start of the first column past the field. Both are
                    // scaled the same way, so fields in adjacent columns meet edge to edge.
                    fieldLayout.LayoutLeft = ScaleLeft((ColumnToX(psScreen.HostField.AlignColumn) + CXMARGIN), ChDlgOffset, cx, cxDefaultScreen);
                    fieldLayout.LayoutTop = ScaleTop((RowToY(psScreen.HostField.AlignRow) + CYMARGIN), rwDlgOffset, cy, cyDefaultScreen);
                    fieldLayout.LayoutWidth = ScaleLeft((ColumnToX(psScreen.HostField.AlignColumn + psScreen.HostField.AlignWidth) + CXMARGIN), ChDlgOffset, cx, cxDefaultScreen) - fieldLayout.LayoutLeft;
                    fieldLayout.LayoutHeight = ScaleTop((RowToY(psScreen.HostField.AlignRow + psScreen.HostField.AlignHeight) + CYMARGIN), rwDlgOffset, cy, cyDefaultScreen) - fieldLayout.LayoutTop;

                    // Controls of these types are centred in their cell span, no taller than their
                    // scaled minimum height: a 24-pixel span with a 20-pixel minimum becomes 20
                    // high, moved down 2.
                    if ((psScreen.HostField.Type == FieldType.BUTTON) || (psScreen.HostField.Type == FieldType.ENTRY) || (psScreen.HostField.Type == FieldType.MENU) || (psScreen.HostField.Type == FieldType.DROP_DOWN) || (psScreen.HostField.Type == FieldType.COMBO_BOX))
                    {
                        int height = Math.Min(fieldLayout.LayoutHeight, ScaleHeight(fieldLayout.MinHeight, cy, cyDefaultScreen));
                        fieldLayout.LayoutTop = fieldLayout.LayoutTop + (fieldLayout.LayoutHeight - height) / 2;
                        fieldLayout.LayoutHeight = height;
                    }
                    else if (psScreen.HostField.Type == FieldType.BROWSER || psScreen.HostField.Class == FieldClass.DATE_BOX)
                    {
                        // Browsers and date boxes attached to another field take that field's top
                        // and height as they stand. Because the loop runs in index order, a linked
                        // field later in the list has not been placed yet in this pass.
                        if (psScreen.Link != null)
                        {
                            var linkScreen = (psScreen.Link.FieldLayout as ClassicFieldLayout);

                            fieldLayout.LayoutLeft = fieldLayout.LayoutLeft + 1;
                            fieldLayout.LayoutWidth = Math.Min(fieldLayout.LayoutWidth, ScaleWidth(fieldLayout.MinWidth, cx, cxDefaultScreen)) - 2;
                            fieldLayout.LayoutTop = linkScreen.LayoutTop;
                            fieldLayout.LayoutHeight = linkScreen.LayoutHeight;
                        }
                    }
                    else if (psScreen.HostField.Class == FieldClass.PROGRESS_BAR)
                    {
                        fieldLayout.LayoutWidth = Math.Min(fieldLayout.LayoutWidth, ScaleWidth(fieldLayout.MinWidth, cx, cxDefaultScreen)) - 2;
                        // Progress bars are narrowed like browsers and drawn at 80 percent of the
                        // span height, centred: a 20-pixel span gives 16, with the top moved down
                        // 2.
                        int height = MulDiv(fieldLayout.LayoutHeight, 8, 10);
                        fieldLayout.LayoutTop = fieldLayout.LayoutTop + (fieldLayout.LayoutHeight - height) / 2;
                        fieldLayout.LayoutHeight = height;
                    }
                }
                if (psScreen.HostField.Type == FieldType.SEPARATOR)
                {
                    fieldLayout.LayoutHeight = 2;
                }
                // Entry fields are sized as character count times scaled character width. When
                // entry cells continue to their left on the same row in the host map, the field is
                // lined up on the character grid of the field where that run starts. If that field
                // is at column 10 with left 100 and 7-pixel characters, this one at column 15 gets
                // left 135. When no field sits at that offset, the run's start column is placed
                // from the grid instead.
                if ((psScreen.HostField.Class == FieldClass.STD_ENTRY) || (psScreen.HostField.Class == FieldClass.OPTION_ENTRY))
                {
                    fieldLayout.LayoutWidth = psScreen.HostField.Length * fieldLayout.CharWidthScaled;

                    if (psScreen.Column > 0)
                    {
                        var pos = psScreen.HostField.Row * screen.PsCols + psScreen.HostField.Column;
                        int beg = pos;

                        int c = psScreen.HostField.Column;
                        while (c > 0 && screen.HostScreen.Map[beg - 1].IsIdentified && (screen.HostScreen.Map[beg - 1].Class == FieldClass.STD_ENTRY || screen.HostScreen.Map[beg - 1].Class == FieldClass.OPTION_ENTRY))
                        {
                            --c;
                            --beg;
                        }
                        if (pos != beg)
                        {
                            var others = screen.FindFieldByOffset(beg);
                            if (others != null)
                            {
                                var ppixFields = (others.FieldLayout as ClassicFieldLayout);

                                fieldLayout.LayoutLeft = ppixFields.LayoutLeft + (psScreen.HostField.Column - others.HostField.Column) * ppixFields.CharWidthScaled;
                            }
                            else
                            {
                                int cxNew = ScaleLeft((ColumnToX(c) + CXMARGIN), ChDlgOffset, cx, cxDefaultScreen);
                                fieldLayout.LayoutLeft = cxNew + (psScreen.HostField.Column - c) * fieldLayout.CharWidthScaled;
                            }
                        }
                    }
                }

                // Explicit left, top, width and height override grid placement, and an explicit
                // width or height also becomes the minimum.
                if (psScreen.HostField.Type != FieldType.SUBFILE_HEADING && psScreen.HostField.Type != FieldType.SUBFILE_FOLDER)
                {
                    if ((x = fieldLayout.GetLeft(-999)) != -999)
                    {
                        fieldLayout.LayoutLeft = x;
                    }
                    if ((y = fieldLayout.GetTop(-999)) != -999)
                    {
                        fieldLayout.LayoutTop = y;
                    }
                    if ((x = fieldLayout.GetWidth(-999)) != -999)
                    {
                        fieldLayout.LayoutWidth = x;
                        fieldLayout.MinWidth = x;
                    }
                    if ((y = fieldLayout.GetHeight(-999)) != -999)
                    {
                        fieldLayout.LayoutHeight = y;
                        fieldLayout.MinHeight = y;
                    }

                    // Scaling anchors take effect last. An anchor becomes pixels through ScaleToX
                    // or ScaleToY plus the margin, then is scaled like grid positions. The width
                    // comes from the right anchor, or from the field's grid end when only a left
                    // anchor exists.
                    if ((x = GetScaleLeftCol(psScreen)) != -999)
                    {
                        int offset = fieldLayout.GetScalingLeftOffset(0);
                        int min = fieldLayout.GetScalingLeftMin(0);
                        fieldLayout.LayoutLeft = ScaleLeft((int)(ScaleToX(x, offset, min) + CXMARGIN), ChDlgOffset, cx, cxDefaultScreen);
                    }
                    if ((y = GetScaleTopRow(psScreen)) != -999)
                    {
                        int offset = fieldLayout.GetScalingTopOffset(0);
                        int min = fieldLayout.GetScalingTopMin(0);
                        fieldLayout.LayoutTop = ScaleTop((int)(ScaleToY(y, offset, min) + CYMARGIN), rwDlgOffset, cy, cyDefaultScreen);
                    }
                    if ((x = GetScaleRightCol(psScreen)) != -999)
                    {
                        int offset = fieldLayout.GetScalingRightOffset(0);
                        int min = fieldLayout.GetScalingRightMin(0);
                        fieldLayout.LayoutWidth = ScaleLeft((int)(ScaleToX(x, offset, min) + CXMARGIN), ChDlgOffset, cx, cxDefaultScreen) - fieldLayout.LayoutLeft;
                    }
                    else if (GetScaleLeftCol(psScreen) != -999)
                    {
                        fieldLayout.LayoutWidth = ScaleLeft((ColumnToX(psScreen.HostField.AlignColumn + psScreen.HostField.AlignWidth) + CXMARGIN), ChDlgOffset, cx, cxDefaultScreen) - fieldLayout.LayoutLeft;
                    }
                    if ((y = GetScaleBottomRow(psScreen)) != -999)
                    {
                        int offset = fieldLayout.GetScalingBottomOffset(0);
                        int min = fieldLayout.GetScalingBottomMin(0);
                        fieldLayout.LayoutHeight = ScaleTop((int)(ScaleToY(y, offset, min) + CYMARGIN), rwDlgOffset, cy, cyDefaultScreen) - fieldLayout.LayoutTop;
                    }

                    // Only changed values are written, and a negative width or height is not
                    // written.
                    if (psScreen.Left != fieldLayout.LayoutLeft)
                    {
                        psScreen.Left = fieldLayout.LayoutLeft;
                    }
                    if (psScreen.Top != fieldLayout.LayoutTop)
                    {
                        psScreen.Top = fieldLayout.LayoutTop;
                    }
                    if (psScreen.Width != fieldLayout.LayoutWidth && fieldLayout.LayoutWidth >= 0)
                    {
                        psScreen.Width = fieldLayout.LayoutWidth;
                    }
                    if (psScreen.Height != fieldLayout.LayoutHeight && fieldLayout.LayoutHeight >= 0)
                    {
                        psScreen.Height = fieldLayout.LayoutHeight;
                    }
                }
            }

            for (int i = 0; i < screen.FieldCount; i++)
            {
                RECT rc = new RECT();
                RECT other = new RECT();
                RECT rx = new RECT();
                var psField = screen[i];
                var fieldLayout = (psField.FieldLayout as ClassicFieldLayout);

                if (psField.HostField.IsZapped)
                {
                    continue;
                }

                // Each listed control is compared with every other live field under the same
                // parent. Win32 rectangles exclude their right and bottom edges, so fields that
                // only touch do not count; one overlap is enough to set the flag.
                if ((psField.HostField.Type == FieldType.HOTSPOT) || (psField.HostField.Type == FieldType.CHECK_BOX) || (psField.HostField.Type == FieldType.SEPARATOR) || (psField.HostField.Type == FieldType.BUTTON) || (psField.HostField.Type == FieldType.IMAGE_BUTTON))
                {
                    rc = new RECT(fieldLayout.LayoutLeft, fieldLayout.LayoutTop, fieldLayout.LayoutLeft + fieldLayout.LayoutWidth, fieldLayout.LayoutTop + fieldLayout.LayoutHeight);
                    for (int j = 0; j < screen.FieldCount; j++)
                    {
                        if ((!screen[j].HostField.IsZapped) && (j != i) && (psField.Parent == screen[j].Parent))
                        {
                            var psScreen = (screen[j].FieldLayout as ClassicFieldLayout);

                            other = new RECT(psScreen.LayoutLeft, psScreen.LayoutTop, psScreen.LayoutLeft + psScreen.LayoutWidth, psScreen.LayoutTop + psScreen.LayoutHeight);

                            IntersectRect(out rx, ref rc, ref other);
                            if (!IsRectEmpty(ref rx))
                            {
                                psField.HostField.Flags |= HostField.FieldFlags.MOVED_BOUNDARY;
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shrinks a proposed move ppt for the field at iIndex, measured in grid cells; an index
        /// out of range leaves it untouched. Fields of the given type or class that share this
        /// field's link are ignored; NONE disables that filter.
        /// </summary>
        private void CheckChoiceOffset(int iIndex, FieldType type, FieldClass _class, ref Point ppt)
        {
            if (iIndex < 0 || iIndex >= this.Screen.FieldCount)
            {
                return;
            }

            var screen = this.Screen;
            var psField = screen[iIndex];
            for (int iCurrent = 0; iCurrent < this.Screen.FieldCount; iCurrent++)
            {
                if (screen[iCurrent].HostField.IsZapped)
                {
                    continue;
                }
                if (screen[iCurrent] == psField)
                {
                    continue;
                }
                if (type != FieldType.NONE && screen[iCurrent].HostField.Type == type && screen[iCurrent].HostField.Link == psField.HostField.Link)
                {
                    continue;
                }
                if (_class != FieldClass.NONE && screen[iCurrent].HostField.Class == _class && screen[iCurrent].HostField.Link == psField.HostField.Link)
                {
                    continue;
                }
                // If the moved rectangle overlaps another field, a leftward X is limited to min(0,
                // this field's left column minus the other's end column), and a rightward X to
                // max(0, the other's end column minus this field's left column). With this field
                // at column 20, the other spanning columns 10 to 15, and X = -8, X becomes 0.
                if (ppt.X != 0)
                {
                    if (psField.HostField.AlignRow + ppt.Y < screen[iCurrent].HostField.AlignRow + screen[iCurrent].HostField.AlignHeight && psField.HostField.AlignRow + psField.HostField.AlignHeight + ppt.Y > screen[iCurrent].HostField.AlignRow && psField.HostField.AlignColumn + ppt.X < screen[iCurrent].HostField.AlignColumn + screen[iCurrent].HostField.AlignWidth && psField.HostField.AlignColumn + psField.HostField.AlignWidth + ppt.X > screen[iCurrent].HostField.AlignColumn)
                    {
                        if (ppt.X < 0)
                        {
                            ppt.X = Math.Max(ppt.X, Math.Min(0, psField.HostField.AlignColumn - (screen[iCurrent].HostField.AlignColumn + screen[iCurrent].HostField.AlignWidth)));
                        }
                        else
                        {
                            ppt.X = Math.Min(ppt.X, Math.Max(0, screen[iCurrent].HostField.AlignColumn + screen[iCurrent].HostField.AlignWidth - psField.HostField.AlignColumn));
                        }
                    }
                }
                // Y is limited the same way with rows, using the X already limited against this
                // field.
                if (ppt.Y != 0)
                {
                    if (psField.HostField.AlignColumn + ppt.X < screen[iCurrent].HostField.AlignColumn + screen[iCurrent].HostField.AlignWidth && psField.HostField.AlignColumn + psField.HostField.AlignWidth + ppt.X > screen[iCurrent].HostField.AlignColumn && psField.HostField.AlignRow + ppt.Y < screen[iCurrent].HostField.AlignRow + screen[iCurrent].HostField.AlignHeight && psField.HostField.AlignRow + psField.HostField.AlignHeight + ppt.Y > screen[iCurrent].HostField.AlignRow)
                    {
                        if (ppt.Y < 0)
                        {
                            ppt.Y = Math.Max(ppt.Y, Math.Min(0, psField.HostField.AlignRow - (screen[iCurrent].HostField.AlignRow + screen[iCurrent].HostField.AlignHeight)));
                        }
                        else
                        {
                            ppt.Y = Math.Min(ppt.Y, Math.Max(0, screen[iCurrent].HostField.AlignRow + screen[iCurrent].HostField.AlignHeight - psField.HostField.AlignRow));
                        }
                    }
                }
            }
        }

        private static void Populate<T>(T[] arr, T value)
        {
            for (int i = 0; i < arr.Length; i++)
            {
                arr[i] = value;
            }
        }

        /// <summary>
        /// Zeroes every table so nothing from an earlier pass on this manager carries over;
        /// ApplyLayout calls it first.
        /// </summary>
        private void InitialiseTables()
        {
            Populate<int>(aLeftMin, 0);
            Populate<int>(aCenterMin, 0);
            Populate<int>(aRightMin, 0);
            Populate<int>(aHorzOffset, 0);
            Populate<int>(aTopMin, 0);
            Populate<int>(aMiddleMin, 0);
            Populate<int>(aBottomMin, 0);
            Populate<int>(aVertOffset, 0);
            Populate<short>(sRowSize, 0);
            Populate<short>(sRowMin, 0);
            Populate<short>(sRowScaled, 0);
            Populate<bool>(bRowUsed, false);
            Populate<short>(sColSize, 0);
            Populate<short>(sColMin, 0);
            Populate<short>(sColScaled, 0);
            Populate<bool>(bColUsed, false);
        }

        /// <summary>
        /// Traces the default, scaled and minimum size of each window column and row when layout
        /// debugging is on; it reads the tables but never changes them.
        /// </summary>
        private void DumpLayout()
        {
            if (!DebugSingleton.DebugLayout)
            {
                return;
            }

            DebugSingleton.Trace(TraceMode.LAYOUT, "COLUMN DUMP:");

            DebugSingleton.Trace(TraceMode.LAYOUT, "COL |DEF |SCL |MIN");
            DebugSingleton.Trace(TraceMode.LAYOUT, "----+----+----+----");
            var screen = this.Screen;
            for (int i = screen.HostScreen.WindowColumn; i >= 0 && i < screen.HostScreen.WindowColumn + screen.HostScreen.WindowWidth + 1; i++)
            {
                DebugSingleton.Trace(TraceMode.LAYOUT, "{0,5}|{1,4}|{2,3}|{3,4}", i, sColSize[i],
                    sColScaled[i], sColMin[i]);
            }
            DebugSingleton.Trace(TraceMode.LAYOUT, "----+----+----+----");

            DebugSingleton.Trace(TraceMode.LAYOUT, "ROW DUMP:");

            DebugSingleton.Trace(TraceMode.LAYOUT, "ROW |DEF |SCL |MIN");
            DebugSingleton.Trace(TraceMode.LAYOUT, "----+----+----+----");
            for (int i = screen.HostScreen.WindowRow; i >= 0 && i < screen.HostScreen.WindowRow + screen.HostScreen.WindowHeight; i++)
            {
                DebugSingleton.Trace(TraceMode.LAYOUT, "{0,5}|{1,4}|{2,4}|{3,4}", i, sRowSize[i],
                    sRowScaled[i], sRowMin[i]);
            }
            DebugSingleton.Trace(TraceMode.LAYOUT, "----+----+----+----");
        }

        /// <summary>
        /// Pixel position of the left edge of column c: the sum of the scaled widths of all columns
        /// before it. Both layout paths leave columns left of the window at zero, so this measures
        /// from the window's first column. c is capped at LogicalColumns + 2, so with 6-pixel
        /// columns starting at 0, ColumnToX(5) is 30.
        /// </summary>
        public int ColumnToX(int c)
        {
            int x = 0;
            var screen = this.Screen;

            if (c > screen.HostScreen.LogicalColumns + 2)
            {
                c = screen.HostScreen.LogicalColumns + 2;
            }
            for (int col = 0; col < c; col++)
            {
                x += sColScaled[col];
            }
            return x;
        }

        /// <summary>
        /// Top edge of row r as the sum of the scaled heights above it, with r capped at
        /// LogicalRows + 1.
        /// </summary>
        public int RowToY(int r)
        {
            int y = 0;
            var screen = this.Screen;

            if (r > screen.HostScreen.LogicalRows + 1)
            {
                r = screen.HostScreen.LogicalRows + 1;
            }
            for (int row = 0; row < r; row++)
            {
                y += sRowScaled[row];
            }
            return y;
        }

        /// <summary>
        /// Index of the first column with a nonzero scaled width, or -1 when all are zero; with
        /// LastValidScaleColumn it bounds the area ScaleToX and XToScale treat as the grid.
        /// </summary>
        public int FirstValidScaleColumn()
        {
            int index = Array.FindIndex(sColScaled, value => value != 0);
            if (index < 0)
            {
                return -1;
            }
            return index;
        }

        public int LastValidScaleColumn()
        {
            int index = Array.FindLastIndex(sColScaled, value => value != 0);
            if (index < 0)
            {
                return -1;
            }
            return index;
        }

        public int FirstValidScaleRow()
        {
            int index = Array.FindIndex(sRowScaled, value => value != 0);
            if (index < 0)
            {
                return -1;
            }
            return index;
        }

        public int LastValidScaleRow()
        {
            int index = Array.FindLastIndex(sRowScaled, value => value != 0);
            if (index < 0)
            {
                return -1;
            }
            return index;
        }

        /// <summary>
        /// Pixel position of a scaling anchor: the left edge of col, plus or minus offset 256ths of
        /// a column, but at least min pixels. A positive offset is a fraction of col itself; a
        /// negative one is a fraction of the column before, or nothing at the first valid column. A
        /// negative col throws, a col past the array is capped, and -1 is returned when no column
        /// has a width.
        /// </summary>
        public int ScaleToX(int col, int offset, int min)
        {
            if (col < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(col), col, "Call to 'Screen.ScaleToX' has invalid argument");
            }

            col = Math.Min(col, sColScaled.Length - 1);
            int firstCol = FirstValidScaleColumn();
            if (firstCol < 0)
            {
                return -1;
            }

            int sign;
            if (offset >= 0)
            {
                sign = 1;
            }
            else
            {
                sign = -1;
                offset = -offset;
            }

            if (offset != 0)
            {
                if (sign >= 0)
                {
                    offset = MulDiv(sColScaled[col], offset, 256);
                }
                else if (col > firstCol)
                {
                    offset = MulDiv(sColScaled[col - 1], offset, 256);
                }
                else
                {
                    offset = 0;
                }
            }
            // With 6-pixel columns, ScaleToX(3, -85, 2) scales 85 by 6 over 256 to about 2, keeps
            // max(2, 2) and returns 18 - 2 = 16.
            offset = Math.Max(offset, min);
            return ColumnToX(col) + offset * sign;
        }

        /// <summary>
        /// Row counterpart of ScaleToX, using the row above for a negative offset.
        /// </summary>
        public int ScaleToY(int row, int offset, int min)
        {
            if (row < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(row), row, "Call to 'Screen.ScaleToY' has invalid argument");
            }

            row = Math.Min(row, sRowScaled.Length - 1);
            int firstRow = FirstValidScaleRow();
            if (firstRow < 0)
            {
                return -1;
            }

            int sign;
            if (offset >= 0)
            {
                sign = 1;
            }
            else
            {
                sign = -1;
                offset = -offset;
            }

            if (offset != 0)
            {
                if (sign >= 0)
                {
                    offset = MulDiv(sRowScaled[row], offset, 256);
                }
                else if (row > firstRow)
                {
                    offset = MulDiv(sRowScaled[row - 1], offset, 256);
                }
                else
                {
                    offset = 0;
                }
            }
            offset = Math.Max(offset, min);
            return RowToY(row) + offset * sign;
        }

        /// <summary>
        /// Inverse of ScaleToX: converts pixel x into a column, an offset in 256ths and a pixel
        /// minimum, and returns false when no column has a width. Left of the grid it anchors to
        /// the first valid column, and right of it to the column after the last; there the offset
        /// is the raw pixel distance, equal to the minimum. Inside the grid, sign chooses the edge.
        /// </summary>
        public bool XToScale(int x, int sign, ref int pcol, ref int poffset, ref int pmin)
        {
            pcol = 0;
            poffset = 0;
            pmin = 0;
            int prevCol = 0;
            int nextCol = 0;
            int xStart = 0;
            int xEnd = 0;
            int firstCol = FirstValidScaleColumn();
            int lastCol = LastValidScaleColumn();

            if (firstCol < 0 || lastCol < 0)
            {
                return false;
            }

            if (x <= (xStart = ColumnToX(firstCol)))
            {
                pcol = firstCol;
                pmin = xStart - x;
                poffset = -pmin;
                return true;
            }
            if (x >= (xEnd = ColumnToX(lastCol + 1)))
            {
                pcol = lastCol + 1;
                pmin = x - xEnd;
                poffset = pmin;
                return true;
            }

            // Summing from zero matches ColumnToX, because every column before firstCol has zero
            // width.
            xStart = xEnd = 0;
            // A negative sign anchors to the first column boundary at or after x. With 6-pixel
            // columns from column 0 and x = 16, the boundary at 18 is reached at column 3, giving
            // column 3, minimum 2 and offset -MulDiv(2, 256, 6), about -85.
            if (sign < 0)
            {
                for (int col = firstCol; col <= lastCol + 1; col++)
                {
                    if (xEnd >= x)
                    {
                        nextCol = col;
                        prevCol = col - 1;
                        break;
                    }
                    xStart = xEnd;
                    xEnd += sColScaled[col];
                }
                pcol = nextCol;
                pmin = xEnd - x;
                poffset = pmin != 0 ? -MulDiv(pmin, 256, sColScaled[prevCol]) : 0;
            }
            else
            {
                // Otherwise the anchor is the start of the column holding x. For x = 16 that is
                // column 2, starting at 12, giving minimum 4 and offset about 171; ScaleToX(2,
                // 171, 4) returns 16 again.
                for (int col = firstCol; col <= lastCol + 1; col++)
                {
                    if (xEnd > x)
                    {
                        nextCol = col;
                        prevCol = col - 1;
                        break;
                    }
                    xStart = xEnd;
                    xEnd += sColScaled[col];
                }
                pcol = prevCol;
                pmin = x - xStart;
                poffset = pmin != 0 ? MulDiv(pmin, 256, sColScaled[prevCol]) : 0;
            }
            return true;
        }

        /// <summary>
        /// Row counterpart of XToScale. The bounds are found again by scanning, and the last-row
        /// scan starts at LogicalRows, so rows with higher indexes are not considered.
        /// </summary>
        public bool YToScale(int y, int sign, ref int prow, ref int poffset, ref int pmin)
        {
            prow = 0;
            poffset = 0;
            pmin = 0;
            int prevRow = 0;
            int nextRow = 0;
            int yStart = 0;
            int yEnd = 0;
            int firstRow = FirstValidScaleRow();
            int lastRow = LastValidScaleRow();

            if (firstRow < 0 || lastRow < 0)
            {
                return false;
            }

            var screen = this.Screen;
            for (firstRow = 0; firstRow < sRowScaled.Length && sRowScaled[firstRow] == 0; firstRow++)
            {
            }
            for (lastRow = screen.HostScreen.LogicalRows; lastRow >= 0 && sRowScaled[lastRow] == 0; lastRow--)
            {
            }

            if (y <= (yStart = RowToY(firstRow)))
            {
                prow = firstRow;
                pmin = yStart - y;
                poffset = -pmin;
                return true;
            }
            if (y >= (yEnd = RowToY(lastRow + 1)))
            {
                prow = lastRow + 1;
                pmin = y - yEnd;
                poffset = pmin;
                return true;
            }

            yStart = yEnd = 0;
            if (sign < 0)
            {
                for (int row = firstRow; row <= lastRow + 1; row++)
                {
                    if (yEnd >= y)
                    {
                        nextRow = row;
                        prevRow = row - 1;
                        break;
                    }
                    yStart = yEnd;
                    yEnd += sRowScaled[row];
                }
                prow = nextRow;
                pmin = yEnd - y;
                poffset = pmin != 0 ? -MulDiv(pmin, 256, sRowScaled[prevRow]) : 0;
            }
            else
            {
                for (int row = firstRow; row <= lastRow + 1; row++)
                {
                    if (yEnd > y)
                    {
                        nextRow = row;
                        prevRow = row - 1;
                        break;
                    }
                    yStart = yEnd;
                    yEnd += sRowScaled[row];
                }
                prow = prevRow;
                pmin = y - yStart;
                poffset = pmin != 0 ? MulDiv(pmin, 256, sRowScaled[prevRow]) : 0;
            }
            return true;
        }

        /// <summary>
        /// Pixel width of the window's columns, counting WindowWidth + 1 of them from WindowColumn;
        /// LayoutScreenSize adds the margins to it.
        /// </summary>
        public int CalculateCx()
        {
            var screen = this.Screen;
            return ColumnToX(screen.HostScreen.WindowColumn + screen.HostScreen.WindowWidth + 1) - ColumnToX(screen.HostScreen.WindowColumn);
        }

        /// <summary>
        /// Pixel height of the WindowHeight rows starting at WindowRow.
        /// </summary>
        public int CalculateCy()
        {
            var screen = this.Screen;
            return RowToY(screen.HostScreen.WindowRow + screen.HostScreen.WindowHeight) - RowToY(screen.HostScreen.WindowRow);
        }
    }
}
