/*
 * Detects rectangular popup borders on a host screen by scanning a cached copy of its cells.
 * CacheCells fills m_pCell, which FindBorder, FindBorderLine and MarkPopupArea then read by row *
 * PSColumns + column. FindBorder starts from a candidate top-left cell and walks down the left
 * edge. It then searches upward for a bottom row and rightward for a right edge, using
 * FindBorderChar to test each cell against the border model's characters and FindBorderLine to
 * confirm the top and bottom lines. VerifyPopupAgainstExistingScreens rejects an area that a
 * screen in the history already matches, and MarkPopupArea sets unprotected cells outside the
 * current window to unknown class.
 */
using System;
using System.Drawing;
using System.Linq;
using ixrinia.Objects;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;
using ixrinia.Repository.Interfaces;
using ixrinia.Communications;
using ixrinia.Fields.Interfaces;
using ixrinia.Resources;

namespace ixrinia.Recognition
{
    public partial class RecognitionEngine
    {
        /// <summary>
        /// This function will verify that a found popup on a screen using a specific border model does not duplicate a previous
        /// popup found by looking at the historical set of existing screens. This comes into play when something like a logic message
        /// is displayed in the title area of a screen multiple times. We have seen LUW where this does happen. This can also happen
        /// with a prompt where the error message is hilited like '> text <' and remains on the screen after successful recovery. So,
        /// this method should catch all of these cases
        /// </summary>
        /// <param name="pScr"></param>
        /// <param name="borderRectangle"></param>
        /// <returns></returns>
        private bool VerifyPopupAgainstExistingScreens(HostScreen pScr, Rectangle borderRectangle)
        {
            // The history is checked only when it holds at least one screen; with no history the
            // area is always accepted as a new popup.
            if (m_HostScreenHistory != null && m_HostScreenHistory.Any())
            {
                if (FindExistingScreenWithMatchingWindow(pScr, borderRectangle))
                {
                    if (DEBUG_BORDERS)
                    {
                        DebugSingleton.Trace(LogCategory.HostComm, $"+++ But this area is part of an existing popup");
                    }

                    // False marks the area as a duplicate of a popup belonging to a recorded
                    // screen.
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Searches the history in enumeration order for another screen matching the area inside
        /// the border, and returns true on the first ComparePS result of zero or below.
        /// </summary>
        private bool FindExistingScreenWithMatchingWindow(HostScreen pScr, Rectangle borderRectangle)
        {
            // Each side moves in by one cell, so only the interior is compared; Left 10, Top 5,
            // Width 20, Height 8 becomes Left 11, Top 6, Width 18, Height 6. Rectangle is a struct
            // passed by value, so the caller's rectangle is unchanged.
            borderRectangle.Inflate(-1, -1);  // The width and height of the popup already include the borders
            foreach (HostScreen pScreen in m_HostScreenHistory)
            {
                // A null entry ends the search with no match, so no entry after it is examined.
                if (pScreen == null) // We are done with checking existing screens
                    return false;

                // The screen being checked is skipped so it cannot match itself. The top screen is
                // also skipped when its window fits the shrunk area: for interior Left 11, Top 6,
                // Bottom 12, Right 29, a window at row 5 or 6, column 11, height 7, 8 or 9 and
                // width 19 is passed over.
                if (ReferenceEquals(pScreen, pScr))
                    continue;

                // The screen at the top of the stack is not compared when its window lies on this area (allowing off-by-one rows and height)
                if (ReferenceEquals(pScreen, m_HostScreenHistory.ScreenAtTop)
                    && (pScreen.WindowRow == borderRectangle.Top || pScreen.WindowRow == borderRectangle.Top - 1)
                    && pScreen.WindowColumn == borderRectangle.Left
                    && (pScreen.WindowHeight == borderRectangle.Bottom - borderRectangle.Top + 1
                        || pScreen.WindowHeight == borderRectangle.Bottom - borderRectangle.Top + 2
                        || pScreen.WindowHeight == borderRectangle.Bottom - borderRectangle.Top + 3)
                    && pScreen.WindowWidth == borderRectangle.Right - borderRectangle.Left + 1)
                    continue;

                // ComparePS is given the stored screen and the shrunk area; a result of zero or
                // less counts as a match and ends the search.
                if (pScr.ComparePS(pScreen, borderRectangle) <= 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Validation uses the screen's own decimal and thousand symbols, so the host's number
        /// format decides what counts as numeric.
        /// </summary>
        private static bool IsSignedNum(HostScreen pScr, string text)
        {
            return Validate.IsSignedNumber(text, pScr.DecimalSymbol, pScr.ThousandSymbol);
        }
        
        private static bool IsNum(HostScreen pScr, string text)
        {
            return Validate.IsNumber(text, pScr.DecimalSymbol, pScr.ThousandSymbol);
        }

        /// <summary>
        /// Tests whether a border of the given model starts at borderRectangle's Top/Left cell. On
        /// success it rewrites borderRectangle so that Right and Bottom fall on the right and
        /// bottom border cells, sets m_Screen.BorderWidth and returns the corner's match category
        /// (1 to 4); otherwise it returns -1. Characters 0 to 7 are the top-left, top line,
        /// top-right, left edge, right edge, bottom-left, bottom line and bottom-right.
        /// </summary>
        private int FindBorder(IBorder border, ref Rectangle borderRectangle)
        {
            int jj;
            int rr;
            int cc;
            // mark follows a double-width left edge: it stays 1 while undecided, becomes 2 when
            // the edge is two space columns wide, and drops to 0 once a row rules that out.
            int mark = 1;
            
            // Cells are stored row by row, so on an 80-column screen row 2, column 5 is index 165.
            int xPos = borderRectangle.Top * m_Screen.PSColumns + borderRectangle.Left;
            uint ch = m_pCell[xPos];
            int matchValue = 0;
            
            // With matchValue 0, FindBorderChar reports the corner's category (1 SF, 2 SF and
            // protected, 3 protected, 4 space or literal). Later calls pass this value, which
            // holds the other border parts to the same category.
            matchValue = FindBorderChar(border.Characters[0], ch, matchValue);
            if (matchValue == 0) { return -1; }
            
            // A space-drawn corner in column 0 needs the SF bit (0x02000000). Elsewhere the cell
            // to its left needs the protected bit (0x00100000); otherwise no border starts here.
            if (border.Characters[0] == ' ')
            {
                //Leftmost border character is in the left-most column of the screen
                if (borderRectangle.Left == 0)
                {
                    if ((ch & 0x02000000u) != 0x02000000u)
                        return -1;
                }
                //To prevent walk off the end, test just to left of left-most border column
                else
                {
                    if ((m_pCell[xPos - 1] & 0x00100000u) != 0x00100000u)
                        return -1;
                }
            }

            if (DEBUG_BORDERS)
            {
                DebugSingleton.Trace(LogCategory.HostComm, "+++ -------------------------------");
                DebugSingleton.Trace(LogCategory.HostComm, 
                    $"+++ Found TL corner at row {borderRectangle.Top}, col {borderRectangle.Left}");                                 
            }
            
            // Walks down the left column until a cell stops matching the left-edge character,
            // leaving rr at the first failing row or at LogicalRows - 1. The right-hand cell is
            // passed along for the category 1 SF check.
            for (rr = borderRectangle.Top + 1; rr < m_Screen.LogicalRows - 1; rr++)
            {
                xPos = rr * m_Screen.PSColumns + borderRectangle.Left;
                ch = m_pCell[xPos];
                uint nextMenuCell = m_pCell[xPos + 1];
                
                if (FindBorderChar(border.Characters[3], ch, matchValue, nextMenuCell) == 0) break;
                
                if (border.Characters[3] == ' ')
                {
                    // In column 0 a non-space match must carry the SF bit, and a failure here
                    // aborts the whole search, not just the edge walk.
                    if (borderRectangle.Left == 0 && matchValue != 4)
                    { 
                        if ((ch & 0x02000000u) != 0x02000000u) return -1;
                    }
                    else
                    {
                        // An SF cell showing a letter or digit aborts the search. A missing
                        // protected bit to the left only ends the edge walk.
                        if ((ch & 0x02000000u) == 0x02000000u && char.IsLetterOrDigit(HostHelper.PS_CHAR(ch))) return -1;
                        if (matchValue != 4 && borderRectangle.Left != 0)
                            if ((m_pCell[xPos - 1] & 0x00100000u) != 0x00100000u) break;
                    }
                }

                // On the first row below the corner, a space whose right neighbour is also a
                // matching space sets mark to 2. Each later row must keep both columns as matching
                // spaces or mark drops to 0, and any non-space edge cell also clears it.
                if (mark == 1)
                {
                    if (HostHelper.PS_CHAR(ch) != 0x20)
                        mark = 0;
                    else if (rr == borderRectangle.Top + 1)
                    {
                        nextMenuCell = m_pCell[xPos + 1];
                        if (FindBorderChar(border.Characters[3], nextMenuCell, matchValue) > 0
                            && HostHelper.PS_CHAR(nextMenuCell) == 0x20)
                            mark = 2;
                    }
                }
                else if (mark == 2)
                {
                    nextMenuCell = m_pCell[xPos + 1];
                    if (FindBorderChar(border.Characters[3], nextMenuCell, matchValue) == 0 || HostHelper.PS_CHAR(nextMenuCell) != 0x20)
                        mark = 0;
                }
            }

            // Walks back up from where the left edge stopped, trying each row below Top + 1 as the
            // bottom. If the bottom-left character differs from the left-edge character, it must
            // match on the first row tried or the search fails. If they are the same, non-matching
            // rows are skipped upward.
            for (; rr > borderRectangle.Top + 1; rr--)
            {
                xPos = rr * m_Screen.PSColumns + borderRectangle.Left;
                ch = m_pCell[xPos];
                uint menuCell = m_pCell[xPos + 1];
                if (FindBorderChar(border.Characters[5], ch, matchValue, menuCell) == 0)
                {
                    if (border.Characters[5] != border.Characters[3])
                    {
                        return -1;
                    }
                    continue;
                }

                if (border.Characters[5] == ' ')
                {
                    if (borderRectangle.Left == 0)
                    {
                        if ((ch & 0x02000000u) != 0x02000000u) return -1;
                    }
                    else 
                    {
                        // A space corner whose left neighbour lacks the protected bit is not taken
                        // as the bottom, so the next row up is tried.
                        if ((m_pCell[xPos - 1] & 0x00100000u) != 0x00100000u)
                        {
                            continue;
                        }
                    }
                }

                // Bottom now equals rr; Top 5 and rr 13 give Height 8 and Bottom 13.
                borderRectangle.Height = rr - borderRectangle.Top;
                if (DEBUG_BORDERS)
                {
                    DebugSingleton.Trace(LogCategory.HostComm, $"+++ Found left edge on col {borderRectangle.Left}, row {borderRectangle.Top} to {borderRectangle.Bottom}");
                }

                // Each column from MINWIDTH past the left edge is tried as the right edge. It must
                // supply the top-right corner, the bottom-right corner and a full right edge, and
                // a column that fails just moves the scan on.
                for (cc = borderRectangle.Left + MINWIDTH; cc < m_Screen.LogicalColumns; cc++)
                {
                    // For MINWIDTH width, be assured that top left and top right corners differ
                    xPos = borderRectangle.Top * m_Screen.PSColumns + cc;
                    ch = m_pCell[xPos];
                    uint leftCell = m_pCell[xPos - 1];
                    if (FindBorderChar(border.Characters[2], ch, matchValue, leftCell) == 0)
                        continue;

                    if (border.Characters[2] == ' ')
                    {
                        // When the top line and top-right corner are both spaces, cc moves to the
                        // last cell of the run of matching cells, or to the last logical column,
                        // and that cell is taken as the corner.
                        if (border.Characters[2] == border.Characters[1])
                        {
                            /* This is for spaces... there could be more space characters beyond here,
                                as on a logic message page, or on v8 symbolic initiation */
                            for (; cc <= m_Screen.LogicalColumns - 1; cc++)
                            {
                                ch = m_pCell[xPos + 1];
                                leftCell = m_pCell[xPos];
                                if (FindBorderChar(border.Characters[2], ch, matchValue, leftCell) == 0
                                    || cc == m_Screen.LogicalColumns - 1)
                                {
                                    break;
                                }
                                xPos++;
                            }
                            if (cc > m_Screen.LogicalColumns - 1)
                                continue;
                        }
                        // A space corner not in the last column needs a protected cell to its
                        // right; without one the search fails outright.
                        if (cc < m_Screen.LogicalColumns - 1
                            && (m_pCell[xPos + 1] & 0x00100000u) != 0x00100000u)
                            return -1;
                    }

                    if (DEBUG_BORDERS)
                    {
                        DebugSingleton.Trace(LogCategory.HostComm, $"+++ Found TR corner at col {cc}");
                    }

                    // The bottom-right corner is sought in the same column on the candidate bottom
                    // row; a mismatch tries the next column.
                    xPos = borderRectangle.Bottom * m_Screen.PSColumns + cc;
                    ch = m_pCell[xPos];
                    leftCell = m_pCell[xPos - 1];
                    if (FindBorderChar(border.Characters[7], ch, matchValue, leftCell) == 0)
                        continue;

                    if (border.Characters[7] == ' ' && cc < m_Screen.LogicalColumns - 1 && (m_pCell[xPos + 1] & 0x00100000u) != 0x00100000u)
                    {
                        return -1;
                    }

                    if (DEBUG_BORDERS)
                    {
                        DebugSingleton.Trace(LogCategory.HostComm, $"+++ Found BR corner at col {cc}");
                    }

                    // Checks the right edge on each row strictly between top and bottom, and with
                    // a two-column edge the cell to its left must match too. jj reaching Bottom
                    // means the whole edge matched.
                    for (jj = borderRectangle.Top + 1; jj < borderRectangle.Bottom; jj++)
                    {
                        xPos = jj * m_Screen.PSColumns + cc;
                        ch = m_pCell[xPos];
                        leftCell = m_pCell[xPos - 1];

                        if (FindBorderChar(border.Characters[4], ch, matchValue, leftCell) == 0)
                            break;

                        if (mark == 2)
                        {
                            ch = m_pCell[xPos - 1];
                            if (FindBorderChar(border.Characters[4], ch, matchValue) == 0)
                                break;
                        }

                        if (border.Characters[4] == ' ')
                        {
                            // As on the left edge, text in an SF cell or an unprotected cell to
                            // the right rejects the border entirely.
                            if ((ch & 0x02000000u) == 0x02000000u
                                && char.IsLetterOrDigit(HostHelper.PS_CHAR(ch)))
                                return -1;
                            if (xPos < m_Screen.PSColumns * m_Screen.LogicalRows - 1
                                && cc < m_Screen.LogicalColumns - 1
                                && (m_pCell[xPos + 1] & 0x00100000u) != 0x00100000u)
                                return -1;
                        }
                    }

                    if (jj != borderRectangle.Bottom)
                    {   // We didn't find the border, so test next column
                        continue;
                    }

                    // Width is measured between the edge columns, so Right lands on the border
                    // column; Left 10 and cc 30 give Width 20 and Right 30.
                    borderRectangle = new Rectangle(borderRectangle.Left, borderRectangle.Top, 
                        cc - borderRectangle.Left, borderRectangle.Height);

                    if (DEBUG_BORDERS)
                    {
                        DebugSingleton.Trace(LogCategory.HostComm, "+++ Found right edge!");
                    }
                    
                    // Test along top for correct char
                    if (!FindBorderLine(borderRectangle.Top, borderRectangle.Left, borderRectangle.Right,
                        border.Characters[1], matchValue))
                        break; // break to examine next row
                    if (DEBUG_BORDERS)
                    {
                        DebugSingleton.Trace(LogCategory.HostComm, "+++ Found top line!");
                    }
                                        
                    // Test along bottom for correct char
                    if (!FindBorderLine(borderRectangle.Bottom, borderRectangle.Left, borderRectangle.Right,
                        border.Characters[6], matchValue))
                        break; // break to examine next row
                    if (DEBUG_BORDERS)
                    {
                        DebugSingleton.Trace(LogCategory.HostComm, "+++ Found bottom line - got a border!");
                    }
                                        
                    // With a two-column edge, one column comes off each side: Left 10, Width 20
                    // becomes Left 11, Width 18, so Right moves from 30 to 29.
                    if (mark == 2)
                    {
                        if (DEBUG_BORDERS)
                        {
                            DebugSingleton.Trace(LogCategory.HostComm, "+++ It has double-width edges");                                        
                        }
                        borderRectangle = new Rectangle(borderRectangle.Left + 1, borderRectangle.Top, 
                            borderRectangle.Width - 2, borderRectangle.Height);
                    }

                    // Is height OK?
                    if (borderRectangle.Bottom - borderRectangle.Top <= 3)
                    {
                        if (DEBUG_BORDERS)
                        {
                            DebugSingleton.Trace(LogCategory.HostComm, 
                                $"+++ But height({borderRectangle.Bottom - borderRectangle.Top}) <= minimum({3})");
                        }
                        // A failed size check ends the whole search, while a failed top or bottom
                        // line only moves on to the next row up.
                        return -1;
                    }

                    // Is width OK?
                    if (borderRectangle.Right - borderRectangle.Left <= MINWIDTH)
                    {
                        if (DEBUG_BORDERS)
                        {
                                DebugSingleton.Trace(LogCategory.HostComm, 
                                $"+++ But width({borderRectangle.Right - borderRectangle.Left}) <= minimum({MINWIDTH})");
                        }
                        return -1;
                    }

                    // Edges are one column wide when mark is 0 or 1, and two when it is 2.
                    m_Screen.BorderWidth = (mark < 2) ? 1 : 2;
                    return matchValue;
                }
            }

            // Reached when no candidate bottom row produced a complete border.
            return -1; // Didn't find the bottom border
        }

        /// <summary>
        /// Checks the cells strictly between columns c1 and c2 on row r against one border
        /// character, because the corners are tested separately by FindBorder. It returns true when
        /// every cell fits, including when c2 is at most c1 + 1 and there is nothing to check.
        /// </summary>
        private bool FindBorderLine(int r, int c1, int c2, char cBdr, int iMatch)
        {
            c1++;
            while (c1 < c2)
            {
                int xPos = r * m_Screen.PSColumns + c1;
                
                uint ch = m_pCell[xPos];
                // For a space border iMatch is not used. A cell with the protected bit but not the
                // 0x00400000 bit fails the line, and any other cell must carry the SF or protected
                // bit.
                if (cBdr == ' ')
                {
                    // Ok, but several things gotta be just right:
                    if ((ch & 0x00100000u) == 0x00100000u
                        && (ch & 0x00400000u) != 0x00400000u)
                    {
                        if (DEBUG_BORDERS)
                        {
                            DebugSingleton.Trace(LogCategory.HostComm, "+++ Border line contains non-protected fields!");
                        }
                        return false;
                    }

                    if ((ch & 0x02000000u) == 0x02000000u
                        || (ch & 0x00100000u) == 0x00100000u)
                        // 2) A SF or protected char is OK
                    {
                        c1++;
                        continue;
                    }

                    if (DEBUG_BORDERS)
                    {
                        DebugSingleton.Trace(LogCategory.HostComm, "+++ Invalid characters in reverse border line");
                    }
                    return false;

                }

                // Non-space borders need the literal character in every cell.
                if (FindBorderChar(cBdr, ch, iMatch) == 0)
                {
                    return false;
                }
                c1++;
            }
            return true;
        }

        /// <summary>
        /// This method will try to match an incoming character (from a screen) with a required border character.
        /// If there is a match return a value indicating how close the two characters are to one another
        /// </summary>
        /// <param name="cBdr">Character from border definition</param>
        /// <param name="dwCell">Character from screen</param>
        /// <param name="iMatch"></param>
        /// <returns></returns>
        private int FindBorderChar(char cBdr, uint dwCell, int iMatch)
        {
            return FindBorderChar(cBdr, dwCell, iMatch, 0);            
        }
        /// <summary>
        /// Categories are tried in the order 2, 1, 3, 4, so with iMatch 0 a cell carrying both the
        /// SF and protected bits is classed 2. Otherwise iMatch mostly accepts its own category
        /// only. iMatch 1 also takes an SF and protected cell unless dwCell2 has the SF bit. iMatch
        /// 3 takes one whose 0x00200000 bit is clear, and iMatch 4 takes any cell showing a space.
        /// The three-argument overload passes 0 for dwCell2, so that SF rejection never applies
        /// there.
        /// </summary>
        private int FindBorderChar(char cBdr, uint dwCell, int iMatch, uint dwCell2)
        {
            if (cBdr == ' ')
            {
                if ((dwCell & 0x00100000u) == 0x00100000u &&
                    (dwCell & 0x02000000u) == 0x02000000u)
                {
                    if (iMatch == 1)
                    {                         
                        if ((dwCell2 & 0x02000000u) == 0x02000000u) //Next column SF
                        {
                            return 0; 
                        } 
                        return 1;
                    }

                    if (iMatch == 0 || iMatch == 2)
                        return 2; // SF+PROTECT
                }

                if ((dwCell & 0x02000000u) == 0x02000000u &&
                    (dwCell & 0x00100000u) != 0x00100000u)
                {
                    if (iMatch == 0 || iMatch == 1)
                        return 1; // SF
                }

                if ((dwCell & 0x00100000u) == 0x00100000u &&
                    (dwCell & 0x00200000u) != 0x00200000u)
                {
                    if (iMatch == 0 || iMatch == 3)
                        return 3; // PROTECTED
                }

                if (HostHelper.PS_CHAR(dwCell) == 0x20)
                    if (iMatch == 0 || iMatch == 4)
                        return 4; // Space
                return 0;
            }

            // A non-space border character matches only itself and reports category 4 whatever
            // iMatch holds.
            if (HostHelper.PS_CHAR(dwCell) == cBdr)
                return 4;

            return 0;
        }

        /// <summary>
        /// Sets each cell outside the current window that lacks the protected bit to ptUnknown in
        /// the screen map. Cells inside the window, and protected cells outside it, keep their
        /// class. It reads m_pCell, so CacheCells must have run first.
        /// </summary>
        private void MarkPopupArea()
        {
            for (int r = 0; r < m_Screen.PSRows; r++)
            {
                for (int c = 0; c < m_Screen.PSColumns; c++)
                {
                    if (r >= m_Screen.WindowRow
                        && c >= m_Screen.WindowColumn
                        && r < m_Screen.WindowRow + m_Screen.WindowHeight
                        && c < m_Screen.WindowColumn + m_Screen.WindowWidth)
                    {
                        continue;
                    }

                    int xPos = r * m_Screen.PSColumns + c;
                    if ((m_pCell[xPos] & 0x00100000u) != 0x00100000u)
                        m_Screen.Map[xPos].Class = FieldClass.ptUnknown;
                }
            }
        }


        /// <summary>
        /// Copies every presentation-space cell into m_pCell so the border searches can index cells
        /// directly, and must run before them. A 24 by 80 screen gives 1920 entries.
        /// </summary>
        private void CacheCells()
        {
            FreeCells();
            //Cache cells for speed sake
            int nCount = m_Screen.PSRows * m_Screen.PSColumns;
            m_pCell = new uint[nCount];
            for (int i = 0; i < nCount; i++)
            {
                m_pCell[i] = m_Screen.Cell(i);
            }
        }

        /// <summary>
        /// Zeroes the cached cells in place; the array keeps its length and stays assigned to
        /// m_pCell.
        /// </summary>
        private void FreeCells()
        {
            Array.Clear(m_pCell, 0, m_pCell.Length);
        }
    }
}
