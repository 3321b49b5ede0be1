using ixrinia.Communications;
using ixrinia.Fields.Interfaces;
using ixrinia.Objects;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ixrinia.Recognition
{
   /// <summary>
   /// Subfile fields in 5250 applications are essentially subscreens -- small fragments of the screen
   /// with separate fixed headings, row of data fields for each record, and a way to scroll up and down.
   /// <para>
   /// There's really no way to consistently "mark" a subfile, so to identify them, we look for patterns.
   /// A typical 5250 subfile consists of a single row of headings, followed by rows (records) of varying
   /// size that may have addition headings within the "data", but the field pattern for each record (minus
   /// the opening prompt & blank) remains the same.
   /// </para>
   /// </summary>
   public partial class RecognitionEngine
   {
      #region Main control
      /// <summary>
      /// Marks rows outside the current window, and short runs of rows that can't hold a subfile,
      /// as used by something other than a subfile.
      /// </summary>
      private bool CheckSubfileRowUsage()
      {
         for(int iRow = 0; iRow < 27; iRow++)
         {
            if(iRow < m_Screen.WindowRow || iRow >= m_Screen.WindowRow + m_Screen.WindowHeight)
            {  // We're on the MENU BAR or an expanded window band
               // The RowType comparisons rely on enum order: values below Used (Empty, Dunno,
               // Option) are plain rows, and values from Used upwards are taken as already
               // claimed.
               if(m_RowType[iRow] < RowType.Used)
               {  // Not a subfile marker (which doesn't belong in the Menu Bar or WindowBand)
                  m_RowType[iRow] = RowType.Used;
                  m_bRowSure[iRow] = true;
               }
            }
            else if(m_RowType[iRow] != RowType.Used)
            {  // Not known to be used by something else
               int iBodyRow;

               // The run counts as "rows match" only while it holds no row already tagged as
               // subfile header, data or option; one such row keeps the whole run open for the
               // later subfile search.
               bool bRowsMatch = true; // if only 4 rows of Empty/Dunno/Option, could match 4-row prompt pattern
               // Check the number of consecutive rows we're unsure of
               for(iBodyRow = iRow+1; iBodyRow < m_Screen.WindowRow+m_Screen.WindowHeight; iBodyRow++)
               {
                  if(m_RowType[iBodyRow] == RowType.Used)
                     break;
                  if(m_RowType[iBodyRow] == RowType.SubfileHeader
                     || m_RowType[iBodyRow] == RowType.SubfileData
                     || m_RowType[iBodyRow] == RowType.SubfileOption)
                     bRowsMatch = false;
               }
               // A run of four rows or fewer counted from iRow is too short for a subfile. For
               // example, rows 10 to 13 of Empty/Dunno before a Used row at 14 give 14-10 = 4, so
               // they are all marked Used.
               if( bRowsMatch && iBodyRow-iRow < 5 )
               {  // rest of the block appears to be only a few options or empty rows
                  // Only Empty and Dunno rows are claimed here. Option rows in the short run keep
                  // their type, so they can still be found later as subfile options.
                  for(/**/; iRow < iBodyRow; iRow++)
                  {  // Don't bother drilling 'em -- flag them as known non-subfile
                     if(m_RowType[iRow] == RowType.Empty
                        || m_RowType[iRow] == RowType.Dunno)
                     {
                        m_RowType[iRow] = RowType.Used;
                        m_bRowSure[iRow] = true;
                     }
                  }
                  // iRow now equals iBodyRow, which is the Used row or the window end; backing up
                  // one row lets the outer increment land on it again.
                  iRow--; // back up before increment returns to for() loop
               }
               else
               {  // Continue checking subfile rows from non-used row
                  // Jumps past the unsure run, so rows inside a long run are not scanned again as
                  // run starts.
                  iRow = iBodyRow-1;
               }
            }
         }

         if(DEBUG_SUBFILE)
         {  // Dump
            if(FULLDUMP)
            {
               DebugSingleton.Trace(LogCategory.Subfile, "+++ Row usage:==============================");
            }
            for(int iRow = 0; iRow < 27; iRow++)
            {
               string str = String.Format("    Row {0}: Color={1:X8}, Edit={2}, "
                  , iRow, m_dwRowColor[iRow], m_iRowEdit[iRow]);
               // Both scans touch rows 0 to 26 only, so every per-row array (m_RowType,
               // m_bRowSure, m_dwRowColor, m_iRowEdit) must hold at least 27 entries.
               switch(m_RowType[iRow])
               {
               case RowType.Empty:   str += "Empty     "; break;
               case RowType.Dunno:   str += "Dunno     "; break;
               case RowType.Option:  str += "Option    "; break;
               case RowType.Used:    str += "Used      "; break;
               case RowType.SubfileOption:  str += "SF Option "; break;
               case RowType.SubfileMarker:  str += "SF Marker "; break;
               case RowType.SubfileData:    str += "SF Data   "; break;
               case RowType.SubfileHeader:  str += "SF Header "; break;
               }
               if( m_bRowSure[iRow] )
               {
                  str += "(known)";
               }
               else
               {
                  str += "(maybe)";
               }
               if(FULLDUMP)
               {
                  DebugSingleton.Trace(LogCategory.Subfile, str);
               }
            }
         }
         // Always returns true; callers cannot use the result to find out whether any row changed.
         return true;
      }
      /// <summary>
      /// Starting from the given bottom row, searches upwards for the heading and top rows of a subfile,
      /// then checks patterns and stuff to see if this really is a subfile.
      /// </summary>
      private bool CheckSubfileRange(int iBtm)
      { // Look really closely to see if this is a valid subfile range
         // The m_ fields set here and in the helpers (bottom, header, top, min/max top) are shared
         // state. They must be set in this order because CheckSubfileKnownFlags,
         // CheckSubfilePattern and CheckSubfileHeaderRange all read them.
         m_iRowBtm = iBtm;
         if(DEBUG_SUBFILE)
         {
            DebugSingleton.Trace(LogCategory.Subfile, string.Format("+++ Subfile search started at bottom row {0}", m_iRowBtm));
         }


         m_PromptCount = 0;
         // A header row must be in place before the first CheckSubfileKnownFlags call, because
         // that call scans the fields from m_iRowHdr down to m_iRowBtm.
         m_iRowHdr = 1;

         CheckSubfileKnownFlags();

         if(m_RowType[iBtm] < RowType.SubfileData)
         {  // subfile bottom is not otherwise specified (recognition line?)
            // Without a subfile marker at the bottom, only the first subfile on a screen can be
            // accepted, and only when known subfile fields already exist in the range.
            if(m_SubfileCount > 0 || !m_IsSubfileKnown)
            {
               return false;
            }
            // Move bottom row down to blank line or data (submit options)
            for(int iRn = iBtm+1; iRn < 27; iRn++)
            {
               if(m_RowType[iRn] != RowType.Empty)
                  break;
               // The bottom moves one row at a time and ends one row above the last Empty row in
               // the run. If the row right below iBtm is not Empty, the bottom stays at iBtm.
               m_iRowBtm = iRn-1;
            }
            if(DEBUG_SUBFILE)
            {
               DebugSingleton.Trace(LogCategory.Subfile, string.Format("+++ No indicator found, iRowBtm adjusted to {0}", m_iRowBtm));
            }
         }
         m_iRowHdr = m_iRowBtm;
         m_iMinHdr = m_iRowBtm;
         // Move row down to first row where pattern emerges and/or colors vary
         m_iMinTop = 0;
         m_iMaxTop = m_iRowBtm;
         for(int iRn = m_iRowBtm-1; iRn >= 0; iRn--)
         {
            // When a header row has already been tagged, rows that are not sure are passed over,
            // so a "maybe" option cannot end the upward search too early.
            if( m_IsHeaderKnown && !m_bRowSure[iRn] )
            {  // Don't mind skipping "maybe" options
               // skip
            }
            else if( m_RowType[iRn] == RowType.SubfileOption
               || m_RowType[iRn] == RowType.Option )
            {  // Maybe headings
               m_bIsHeaderMaybe = true;
               break;
            }
            else if( m_RowType[iRn] == RowType.Used
               || (m_RowType[iRn] == RowType.SubfileMarker && m_bRowSure[iRn] ))
            {  // Stop when we hit anything else recognized
               break;
            }

            m_iRowHdr = iRn;
            if(m_RowType[iRn] == RowType.SubfileHeader)
            {  // Hit a definite subfile header
               // Data cannot start above the row just below a known header, so this sets a lower
               // limit for the top.
               m_iMinTop = System.Math.Max(m_iMinTop, iRn+1);
               m_iMinHdr = System.Math.Min(m_iMinHdr, iRn);
               break;
            }
            if(m_RowType[iRn] == RowType.SubfileData)
            {  // Hit a definite subfile data row
               // A sure data row sets an upper limit for the top: the subfile top can be no lower
               // than the highest data row seen.
               m_iMaxTop = System.Math.Min(m_iMaxTop, iRn);
               if( m_Screen.IsOpenAccessScreen
                  && iRn > 0
                  && m_bRowSure[iRn]
                  && (m_RowType[iRn-1] != RowType.SubfileData || !m_bRowSure[iRn-1])
                  )
               { // Open Access subfile data is singular, but may not have field pattern
                 // Holding data is stored upwards, but downwards stops at first row
                 // If we know we're getting here upwards, then this really is the heading row
                  m_iMinTop = iRn;
               }
               continue;
            }
            // Any unknown row can still terminate a subfile
            if( !m_Screen.IsOpenAccessScreen
               || iRn >= m_iMinTop ) // Protected/unprotected only matters on extended header lines
            {  // This row and lower always makes a good header
               continue;
            }
            // Special consideration because some OA screens use simple white
            // text to indicate start of a subfile. So, look for a
            // combination of white & color as an indication that the subfile
            // data starts right below that.
            int iBgn, iEnd;
            Int32 cntProt, cntUnProt;
            
            iBgn = m_Screen.RowFirst(iRn);
            iEnd = m_Screen.RowLast(iRn);
            cntProt = cntUnProt = 0;
            for(Int32 iField = iBgn; iField <= iEnd; iField++)
            {
               HostField field = m_Screen.Fields[iField];
               if( !field.IsZapped
                  && !field.IsPadding()
                  && field.Is(FieldClass.Subfile) == false
                  )
               {
                  if( field.Is(FieldClass.GridSubfileHeader) )
                  {  // Any row containing subfile headings isn't a heading boundary
                     cntProt = cntUnProt = 0;
                     break;
                  }
                  else if( !field.IsProtected )
                  {  // Need both protected and editable on the row
                     // Any editable field ends the check at once. It sets both counts to 1, so the
                     // test below moves the header below this row.
                     cntProt = cntUnProt = 1;
                     break;
                  }
                  else if( string.IsNullOrEmpty(field.OA.Name) )
                  {  // Unnamed fields are counted apart from named ones
                     cntUnProt++;
                  }
                  else
                  {
                     cntProt++;
                  }
               }
            }
            if(cntProt > 0 && cntUnProt > 0)
            {  // named and unnamed protected fields on one row (i.e. headings)
               // On Open Access screens, a row that mixes named and unnamed protected fields is
               // taken as the heading line, so the header starts on the row below it.
               m_iRowHdr = iRn + 1; // this row doesn't count (white text line is heading)
               break;
            }
         }

         // Empty rows right under the found header are skipped, so the header lands on the first
         // row that is not blank.
         for(int iRow = m_iRowHdr; iRow < 27; iRow++)
         {  // Continue looking at any rows in between empty and data (not otherwise recognized)
            if(m_RowType[iRow] != RowType.Empty)
               break;
            m_iRowHdr = iRow+1;
         }
         if(DEBUG_SUBFILE)
         {
            DebugSingleton.Trace(LogCategory.Subfile, string.Format("+++ After searching upwards, iRowHdr={0}, iMinTop={1}, iMaxTop={2}"
                           , m_iRowHdr, m_iMinTop, m_iMaxTop));
         }

         // The flags are worked out again, because the header row moved and the known/maybe state
         // depends on the range.
         CheckSubfileKnownFlags();

         CheckSubfilePattern();
         CheckSubfileHeaderRange();
         CheckSubfileKnownFlags();

         // A range of three rows or fewer needs known subfile fields to be accepted. A range of
         // one row or fewer is always turned down.
         if( m_iRowBtm - m_iRowHdr <= 3 && !m_IsSubfileKnown
            || m_iRowBtm - m_iRowHdr <= 1
            )
         {
            if(DEBUG_SUBFILE)
            {
               DebugSingleton.Trace(LogCategory.Subfile, "+++ NOT a subfile, too small");
            }
            return false;
         }
         if(m_iRowHdr == m_iRowTop && !m_IsSubfileKnown)
         {  // No row above the "top" is marked, i.e. no headings
            if(DEBUG_SUBFILE)
            {
               DebugSingleton.Trace(LogCategory.Subfile, "+++ NOT a subfile, no headings and nothing known");
            }
            return false;
         }
         // m_PromptCount goes up for each row that looks like a prompt and down for each row that
         // does not. A positive total means prompt-style rows won out.
         if(!m_IsSubfileKnown && m_PromptCount > 0 )
         {  // More prompts encountered about than fields in body, must be a prompt
            if(DEBUG_SUBFILE)
            {
               DebugSingleton.Trace(LogCategory.Subfile, "+++ NOT a subfile, looks more like prompts");
            }
            return false;
         }
         if(DEBUG_SUBFILE)
         {
            DebugSingleton.Trace(LogCategory.Subfile, string.Format("+++ Final subfile: iRowHdr={0}, iRowTop={1}, iRowBtm={2}"
                           , m_iRowHdr, m_iRowTop, m_iRowBtm));
         }
         return true;
      }
      /// <summary>
      /// Searches upwards from the bottom row to see where a pattern suddenly ends and/or colors/attributes vary (which
      /// indicates a likely "top" for the subfile). Rows are scanned for fields that have the same length as the equivalent
      /// fields in the bottom row -- once the pattern varies at a given row, the next row above is identified as the top
      /// of the subfile. Also calls <see cref="CheckFieldPattern"/> to assemble up a count of all fields with the 
      /// same starting column and length, so once patterns start repeating a finite number of consecutive times, 
      /// there's enough confidence to say it's a subfile and not just prompts.
      /// </summary>
      /// <seealso cref="CheckFieldPattern"/>
      private void CheckSubfilePattern()
      {  // And even closer to see if field patterns are repeating often enough
         // If the pattern check exits early, the vary row defaults to the bottom, so
         // CheckSubfileHeaderRange still sees the whole range as below the vary point.
         m_iRowVary = m_iRowBtm;

         if(m_IsHeaderKnown)
         {  // We found the header row "early", no pattern to check
            if(DEBUG_SUBFILE)
            {
               DebugSingleton.Trace(LogCategory.Subfile, "+++ Header known - not checking patterns");
            }
            return;
         }

         // The pattern arrays are indexed by screen column and shared across rows. They must start
         // at zero for each range, or counts left over from an earlier search would match new
         // fields.
         System.Array.Clear(m_iPatCnt, 0, m_iPatCnt.Length);
         System.Array.Clear(m_iPatLen, 0, m_iPatLen.Length);
         System.Array.Clear(m_iPatVry, 0, m_iPatVry.Length);
         if(DEBUG_SUBFILE)
         {
            DebugSingleton.Trace(LogCategory.Subfile, string.Format("+++ Searching for repeated patterns from row {0}", m_iRowBtm));
         }

         int iRow = m_iRowBtm;
         for(/**/; iRow > m_iRowHdr; iRow--)
         {
            if(m_RowType[iRow] == RowType.SubfileHeader)
            {  // Just stop cause we found it already
               return;
            }
            if( m_Screen.RowCount(iRow) == 0 )
               continue; // Don't stop on unmarked empty rows

            // Establish some starting limits
            int iBgn = m_Screen.RowFirst(iRow);
            int iEnd = m_Screen.RowLast(iRow);
            for(/**/; iBgn <= iEnd; iBgn++)
            {
               if(!m_Screen.Fields[iBgn].IsZapped)
                  break;
            }
            for(/**/; iBgn <= iEnd; iEnd--)
            {
               if(!m_Screen.Fields[iEnd].IsZapped)
                  break;
            }
            // Known fields at the end of the line (e.g. function keys) aren't part of the subfile pattern
            bool bNotFunctionKey = true;
            // Known non-subfile fields at the end of the row are trimmed off. Trimming stops at
            // the first unknown field or the first subfile-class field.
            while(iBgn <= iEnd && bNotFunctionKey)
            {
               HostField fieldLast = m_Screen.Fields[iEnd];
               if(fieldLast.IsKnown == false)
                  break;
               FieldClass fc = fieldLast.Class;
               if( fc == FieldClass.Subfile
                  || fc == FieldClass.GridSubfileHeader
                  || fc == FieldClass.SubfileRecord
                  || fc == FieldClass.Padding )
               {  // Found a subfile field -- stop trimming here
                  bNotFunctionKey = false;
               }
               else
               {
                  iEnd--; // not part of the pattern - move on to next one.
               }
            }

            if(iBgn <= iEnd)
            {
               HostField fieldLast = m_Screen.Fields[iEnd];
               if(fieldLast.Is(FieldClass.Padding))
               { // If we have >1 fields on the line, ignore padding fields at the end
                  iEnd--;
                  if(iBgn <= iEnd)
                  {
                     fieldLast = m_Screen.Fields[iEnd];
                     if(fieldLast.IsPadding())
                     { // clear up to two trailing padding fields
                        iEnd--;
                     }
                  }
               }
            }

            // We can't have a subfile row that's only padding - it can't be a subfile
            HostField field = iBgn <= iEnd ? m_Screen.Fields[iBgn] : null;
            // field is null when every field on the row was trimmed; it is only read when
            // iBgn <= iEnd.
            if(iBgn == iEnd && field.IsPadding())
            {  // not a subfile row
               continue;
            }

            // Stop checking fields as soon as one doesn't match the pattern
            bool bPrompts = false;
            int iField;
            for(iField = iBgn; iField <= iEnd; iField++)
            {
               HostField f = m_Screen.Fields[iField];
               if(!CheckFieldPattern(f))
               {  // Pattern changed
                  break;
               }
               // field is the first field on the row. A row counts as a prompt when that first
               // field is a prompt and some later matching field is an entry.
               if( iField > iBgn && IsPrompt(field) && IsEntry(f) )
               {
                  bPrompts = true; // All we need as miniumum is the first field is a prompt
               }
            }
            if(bPrompts)
            {  // If we must check a prompt and an entry field, record a prompt
               m_PromptCount++;
            }
            else
            {  // If all we matched was text fields, can't be a prompt
               m_PromptCount--;
            }
            if(iField <= iEnd)
            {  // pattern changed
               break;
            }
         }

         if(DEBUG_SUBFILE)
         {
            DebugSingleton.Trace(LogCategory.Subfile, string.Format("+++ HostField pattern varied at row {0}", iRow));
         }

         // iRow is where the pattern broke. If it never broke, the loop leaves iRow equal to
         // m_iRowHdr.
         m_iRowVary = iRow;
         bool bIsFolded = false;
         // With a header at row 5 and a bottom at row 21, the midpoint is 5 + 16/2 = 13. A break
         // below row 13 is taken as folded records, not as the header boundary.
         if(iRow > m_iRowHdr + (m_iRowBtm-m_iRowHdr)/2)
         {  // HostField pattern varied in bottom half of region (typically because of folding)
            bIsFolded = true;
            // The top is held between the row below the header (and m_iMinTop) and m_iMaxTop.
            // Where the limits clash, m_iMaxTop wins because it is applied last.
            m_iRowTop = System.Math.Min(System.Math.Max(m_iRowHdr+1, m_iMinTop), m_iMaxTop);
            if(DEBUG_SUBFILE)
            {
               DebugSingleton.Trace(LogCategory.Subfile, string.Format("+++ In bottom half, guessing iRowTop={0}", m_iRowTop));
            }
         }
         else if( iRow == m_iRowHdr )
         {  // HostField pattern didn't vary at all - likely to be a headings row
            m_iRowTop = System.Math.Min(System.Math.Max(m_iRowHdr+1, m_iMinTop), m_iMaxTop);
            // and maybe we should skip ahead past any headers because it may vary there
            m_iRowVary = m_iRowBtm; // don't consider anything below this row, we've already bottomed out
            if(DEBUG_SUBFILE)
            {
               DebugSingleton.Trace(LogCategory.Subfile, string.Format("+++ Nothing varied, guessing iRowTop={0}", m_iRowTop));
            }
         }
         else if( m_dwRowColor[iRow] == PS_UNKNOWN
            || m_dwRowColor[iRow] == m_dwRowColor[iRow+1]
            || m_iRowEdit[iRow  ] > 0
            || m_iRowEdit[iRow-1] > 0
            )
         {  // We didn't see many repeated HostField patterns, but colors/stuff say this is the top
            m_iRowTop = System.Math.Min(System.Math.Max(iRow, m_iMinTop), m_iMaxTop);
            bIsFolded = true;
            if(DEBUG_SUBFILE)
            {
               DebugSingleton.Trace(LogCategory.Subfile, string.Format("+++ Close but not at headings, setting iRowTop={0}", m_iRowTop));
            }
         }
         else
         {  // We didn't see many repeated HostField patterns and colors/stuff doesn't seem to care
            m_iRowTop = System.Math.Max(iRow+1, m_iRowHdr+1);
            m_iRowTop = System.Math.Max(m_iRowTop, m_iMinTop);
            m_iRowTop = System.Math.Min(m_iRowTop, m_iMaxTop);
            // The header is placed directly above the chosen top, so nothing lies between them.
            m_iRowHdr = m_iRowTop-1;
            if(DEBUG_SUBFILE)
            {
               DebugSingleton.Trace(LogCategory.Subfile, string.Format("+++ Assuming at the headings, iRowTop={0}, iRowHdr={1}", m_iRowTop, m_iRowHdr));
            }
         }
         if(bIsFolded)
         {  // If folding, the pattern may not vary all the way up to the header, so search for color changes
            // Walks up from the top and stops at the first row with no edit fields that is intense
            // while the row below it is not. That contrast is taken as the heading.
            for(iRow = m_iRowTop; iRow >= m_iRowHdr; iRow--)
            {
               if(m_iRowEdit[iRow] == 0)
               {
                  uint uiA1 = m_dwRowColor[iRow];
                  bool bIntenseRow = PS_ISINTENSE(uiA1);
                  uint uiA0 = m_dwRowColor[iRow+1];
                  bool bIntenseBelow = PS_ISINTENSE(uiA0);
                  if(bIntenseRow && ! bIntenseBelow)
                  {
                     break;
                  }
               }
            }
            // Max keeps the header from moving up. If no intense heading is found, the loop ends
            // at m_iRowHdr-1 and the max leaves the header unchanged.
            m_iRowHdr = System.Math.Max(m_iRowHdr, iRow);
            m_iRowTop = System.Math.Min(System.Math.Max(m_iRowHdr+1, m_iMinTop), m_iMaxTop);
            if(DEBUG_SUBFILE)
            {
               DebugSingleton.Trace(LogCategory.Subfile, string.Format("+++ Looks like folded data, searched up, iRowTop={0}", m_iRowTop));
            }
         } // if bFolded
         // At least one body row is always left between the top and the bottom.
         m_iRowTop = System.Math.Min(m_iRowTop, m_iRowBtm-1);
      }
      /// <summary>
      /// Helper function called from <see cref="CheckSubfilePattern"/> for each field on a line until
      /// we hit a field that doesn't match the current pattern.
      /// </summary>
      /// <seealso cref="CheckSubfilePattern"/>
      private bool CheckFieldPattern(HostField field)
      {
         if(field.Class == FieldClass.Subfile)
            return true;
         // Column arrays have 132 entries. Fields starting at column 132 or later match anything,
         // and the scans below are capped at 132.
         if(field.Column >= 132)
            return true; // edge-of-line matches anything
         int iCol;
         int iBgn = field.Column;
         int iEnd = field.Column+field.Length;
         if( field.IsZapped )
            return true; // zapped fields don't count

         // First pass sees if this column begins a pattern
         for(iCol = iBgn; iCol < System.Math.Min(iEnd, 132); iCol++)
         {
            if(m_iPatCnt[iCol] != 0)
               break;
         }
         // This compares against iEnd, not the capped end. A field crossing column 132 that finds
         // no pattern falls through to the checks below.
         if(iCol == iEnd)
         {  // Entire field is in undefined space (common for header, or prompt w/ unprot notification)
            m_iPatLen[iBgn] = field.Length;
            m_iPatCnt[iBgn] = 1;
            for(iCol = iBgn+1; iCol < System.Math.Min(iEnd, 132); iCol++)
            {  // Mark cols before & after as different - don't match header w/ field
               // Marking the columns inside the field with -1 stops a later field that starts
               // partway into it from counting as the same pattern.
               m_iPatCnt[iCol] = -1;
               m_iPatLen[iCol] = 0;
            }
            return true;
         }
         if(iCol == iBgn && m_iPatCnt[iCol] != -1)
         {  // "First" of this pattern 
            if(m_iPatLen[iBgn] != field.Length)
            {  // minority of cases where field length changes through the subfile
               m_iPatLen[iBgn] = field.Length;
               if(!field.IsPadding())
                  m_iPatVry[iBgn]++;
               // Padding is allowed to change the stored length. The first real length change at a
               // column is allowed; a second one ends the pattern.
               return m_iPatVry[iBgn] <= 1; // allow padding + one length change
            }
            // Second and subsequent counts of "same-looking" fields
            m_iPatCnt[iBgn]++;
            return true;
         }
         // Any other field on a column already in use ends the pattern. An input field starting
         // exactly on a column marked -1 does not end it.
         if(iCol == iBgn && field.Class == FieldClass.Input)
         {  // Entry fields are typically the second row - why stop?
            return true;
         }
         return false;
      }
      /// <summary>
      /// For cases where screens have subfiles separated by headings (i.e. prompts or text)
      /// instead immediately by one another, we need to search upwards for the bordering
      /// of the two subfiles (the searching up has already happened).
      /// </summary>
      /// <seealso cref="CheckSubfilePattern"/>
      private void CheckSubfileHeaderRange()
      {
         // The top may sit at most this many rows below the header, unless a tagged header row
         // further down raises the limit.
         Int32 rowsFoldDefault = 3; // guaranteed number of rows we assume to be folding data (if any) -- 0..3
         int iRow;

         if(!m_IsHeaderKnown && !m_bIsHeaderMaybe)
         {  // Look up for blank lines and mixed intensities to see if we have more
            for(iRow = m_iRowHdr; iRow < m_iRowBtm; iRow++)
            {  // Count the blank spaces and options w/in headings on this subfile up to start
               if( m_RowType[iRow] == RowType.SubfileData && m_bRowSure[iRow] )
                  break;
               if( m_RowType[iRow] == RowType.Empty
                  || m_RowType[iRow] == RowType.Option
                  || m_RowType[iRow] == RowType.SubfileOption )
               {  // Empty rows followed by explicit OPTIONS will pass above BUT look for sure data
                  // Empty and option rows belong above the header, so the header moves below each
                  // one until sure data shows up.
                  m_iRowHdr = iRow+1;
                  continue; // ignore colors
               }
               if( m_RowType[iRow] == RowType.SubfileHeader )
                  break; // HOST_SUBFILE_HEADING_X lines
               if( m_dwRowColor[iRow] != PS_MIXEDINTENSITY )
                  break; // non-mixed color row
               m_iRowHdr = iRow+1; // this row could have been a valid heading row as well.
            }
            if(DEBUG_SUBFILE)
            {
               DebugSingleton.Trace(LogCategory.Subfile, string.Format("+++ After skipping mixed attr headings, iRowHdr = {0}", m_iRowHdr));
            }
         }
         // Bit 0x04000000 is masked out of both sides, so rows that differ only in that bit still
         // count as the same heading colour.
         uint uiAttrWithInten = m_dwRowColor[m_iRowHdr] & 0xFBFFFFFFu;
         int m;
         for( m = m_iRowHdr-1; m >= 0; m-- )
         {
            if(m_RowType[m] == RowType.SubfileHeader)
               continue; // HOST_SUBFILE_HEADING_X lines
            uint uiAttrNoInten = m_dwRowColor[m] & 0xFBFFFFFFu;  // Statics don't count in this bit
            // The header moves up across Dunno static-text rows with no edit fields whose colour
            // matches. Tagged header rows are passed over without changing the result.
            if(m_RowType[m] == RowType.Dunno
               && uiAttrNoInten == uiAttrWithInten
               && m_iRowEdit[m] == 0
               && m_bRowText[m] == true)
            {  // Keep going up if all we have is static text at the front or back, matching colors (mostly)
               continue;
            }
            m_iRowHdr = m+1;
            break;
         }
         // Never go above the highest possible header
         m_iRowHdr = System.Math.Min(m_iRowHdr, m_iMinHdr);
         if(DEBUG_SUBFILE)
         {
            DebugSingleton.Trace(LogCategory.Subfile, string.Format("+++ In case didn't go up far enough, iRowHdr={0}", m_iRowHdr));
         }

         // Now search down from the prompt/data to where the pattern stops and the heading(s) of next subfile begin
         // Could be separated by HOST_SUBFILE_HEADING, or & HOST_SUBFILE_HEADING_X fields, or by rows with different colors
         uint uiNormalColor = m_dwRowColor[m_iRowHdr];
         for(iRow = System.Math.Max(m_iRowHdr, m_iMinTop); iRow < m_iRowBtm; iRow++)
         {  // If we encounter "fixed" headings or static unprotected lines as we go down, we can't stop going down
            if(m_RowType[iRow] == RowType.SubfileHeader)
            {  // We're past any rows w/ element separators
               uiNormalColor = m_dwRowColor[iRow];
               // A tagged header row lower down widens the allowed gap, so multi-line fixed
               // headings do not trip the "too many headings" fallback.
               rowsFoldDefault = System.Math.Max(rowsFoldDefault, iRow-m_iRowHdr); // need 3 regardless
               m_iMinTop = iRow+1;
            }
            else if( iRow <= m_iRowVary
               && m_RowType[iRow] != RowType.SubfileData // definitely marked as row w/ static data
               && m_RowType[iRow] != RowType.Empty
               && (m_dwRowColor[iRow] & 0xFBFFFFFFu) == (uiNormalColor & 0xFBFFFFFFu) // heading colors match
               && m_iRowEdit[iRow] <= 0 ) // no unprotected indicators
            {  // This might be a subfile header row w/ only one non-unique element
               continue;
            }
            else
            { // We've hit any color change or an indicator of data, so we're done
               break;
            }
         }
         // OK, now where is the top of the next subfile?
         m_iRowTop = System.Math.Max(iRow, m_iMinTop);
         if(DEBUG_SUBFILE)
         {
            DebugSingleton.Trace(LogCategory.Subfile, string.Format("+++ Searched downwards, iRowTop = {0}", m_iRowTop));
         }
         // When too many rows lie between the header and the top, the top is reset to the header
         // row, or to m_iMinTop if that is lower.
         if( m_iRowTop - m_iRowHdr > rowsFoldDefault )
         { // Too many rows before we got to the "top", so junk it up to the start of the "body".
            m_iRowTop = System.Math.Max(m_iRowHdr, m_iMinTop);
            if(DEBUG_SUBFILE)
            {
               DebugSingleton.Trace(LogCategory.Subfile, string.Format("+++ Too many headings, iRowTop set to {0}", m_iRowTop));
            }
         }
         // This applies if we continued through body lines (white) w/o terminating,
         // but also if body lines are mistakenly included in the header via the
         // "maybe" loop above
         m_iMinTop = System.Math.Max(m_iMinTop, m_iRowHdr);
         if( m_iRowTop > m_iRowHdr )
         { // Extended white on blue fields, etc. can be confused with subfile headers, 
            // so if we got all the way down into plain white fields we must not have the header.
            for(iRow = m_iRowTop-1; iRow >= m_iRowHdr; iRow--)
            {
               if( m_Screen.RowCount(iRow) == 0 )
                  continue;
               int iBgn = m_Screen.RowFirst(iRow);
               int iEnd = m_Screen.RowLast(iRow);
               for(Int32 j = iBgn; j <= iEnd; j++)
               {
                  HostField field = m_Screen.Fields[j];
                  if( field.IsZapped
                     || field.Is(FieldClass.Subfile)
                     || field.Is(FieldClass.GridSubfileHeader)
                     )
                     continue; // ignore subfile fields
                  // Only the first field that is not a subfile field and is editable or starts
                  // with a digit moves the top; the inner break leaves the row scan running.
                  if( !field.IsProtected )
                  {  // unprotected field = entry into prior data box
                     m_iRowTop = System.Math.Max(iRow-1, m_iMinTop);
                     break;
                  }
                  else if( field.HasText
                     && field.Text.Length > 0
                     && Char.IsDigit(field.Text[0]) )
                  { // this appears to be an unnamed "header" row
                     m_iRowTop = System.Math.Max(iRow-1, m_iMinTop);
                     break;
                  }
               }
            }
         }
      }
      /// <summary>
      /// Finds the record format name of the first subfile record field (with a subfile row and a
      /// record format) at or after the given screen field index.
      /// </summary>
      /// <param name="startFromIndex">Screen field index to begin search from (to avoid respecting RecordFormat in other subfiles)</param>
      /// <returns>The record format name, or null if there is none</returns>
      private string FindRecordFormatName(int startFromIndex)
      {
         // Fields before startFromIndex are skipped, so a record format from an earlier subfile is
         // never returned.
         Func<HostField, bool> fieldMatchFilter = field => field.Is(FieldClass.SubfileRecord) && field.OA.SubfileRow >= 0 && !string.IsNullOrWhiteSpace(field.OA.RecordFormat);
         return m_Screen.Fields.Skip(startFromIndex).Where(fieldMatchFilter).Select(field => field.OA.RecordFormat).FirstOrDefault();
      }
      /// <summary>
      /// Copies the saved subfile properties of the last completed recognition field with the same
      /// record format onto the grid field, so the same subfile is recognized the same way again.
      /// </summary>
      private void RestoreSubfilePropertiesFromTempProps(HostField gridField)
      {
         HostField tempProps = null;
         Func<HostField, bool> filter = field => field.Class == FieldClass.CompletedRecognition && field.OA.RecordFormat == gridField.OA.RecordFormat;
         // The list is searched backwards, so the last matching completed recognition on the
         // screen is the one copied.
         tempProps = Enumerable.Reverse(m_Screen.Fields).Where(filter).FirstOrDefault();
         if(tempProps != null)
         {
            gridField.OA.SubfileXml = tempProps.OA.SubfileXml;
            // FoldCount = folding / wrap capabilities saved in a previous pass
            gridField.OA.FoldCount = tempProps.OA.FoldCount;
         }
      }
      /// <summary>
      /// Turns the field at the given index into a subfile column heading linked to the grid field,
      /// splitting multi-column headings and trimming separator hyphens.
      /// </summary>
      private void CreateSubfileHeader(HostField gridField, int iField)
      {
         bool bLead = false;
         int iHyphens = 0;
         HostField field = m_Screen.Fields[iField];
         if(!field.IsVisible || field.IsPadding())
         {
            field.zap();
            return;
         }
         if(!field.IsIdentified)
         {
            // Setting 1007 (default true) turns on heading text splitting and hyphen trimming.
            if(gridField.GetBoolean(1007, true))
            {
               while(true)
               {
                  if(SplitLeadingSpaces(field))
                  {  // line up headings that the host has improperly spaced
                     field.zap();
                     // When leading spaces are split off, the loop goes on with the next screen
                     // field, which is expected to hold the text after the split.
                     field = m_Screen.Fields[++iField];
                  }
                  if(!bLead)
                     bLead = SplitSpaces(field, 3, 0); // prefix metadata at beginning of multi-word fields

                  StringBuilder text = new StringBuilder(field.Text);
                  if(text.Length == 0)
                     return; // bail if no more text on this row
                  int iBgn = 0;
                  if(text[0] == '-' || (text.Length > 1 && text[0] == '*' && text[1] == '-'))
                  {  // nuke leading hyphens & asterisks for nicer display
                     for(/**/; iBgn < text.Length && (text[iBgn] == '-' || text[iBgn] == '*' || text[iBgn] == ' '); iBgn++)
                     {
                        // Hyphens are blanked, not removed, so column offsets stay lined up with
                        // the screen. The "- -" search below still starts at iBgn.
                        text[iBgn] = ' '; // left-shifting hyphens out so it won't recognize it next time thru
                        iHyphens++;
                     }
                  }
                  int iEnd = text.Length-1;
                  for(/**/; iEnd >= iBgn && text[iEnd] == ' '; iEnd--)
                  {  // skip padded trailing blanks
                  }
                  if(iEnd > iBgn && (text[iEnd] == '-' || (text[iEnd] == '*' && text[iEnd-1] == '-')))
                  {  // nuke trailing and asterisks for nicer display of trailing hyphens
                     for(/**/; iEnd > iBgn && (text[iEnd] == '-' || text[iEnd] == '*' || text[iEnd] == ' '); iEnd--)
                     {
                        // Each step cuts the text from iEnd onward. StringBuilder.Remove shortens
                        // the text, so iEnd always points at the new last character.
                        text.Remove(iEnd, text.Length-iEnd); // nuke trailing hyphens for display
                        iHyphens++;
                     }
                  }
                  field.Text = text.ToString();

                  // Search for another set of hyphens to split this "unit/element" into two "units/elements"
                  iEnd = text.ToString().IndexOf("- -", iBgn, StringComparison.Ordinal); // should be smarter than "near as possible"
                  if(iEnd == -1)
                     iEnd = text.ToString().IndexOf("-  -", iBgn, StringComparison.Ordinal);
                  if(iEnd == -1)
                     break;
                  // Splits just after the first hyphen of the "- -" or "-  -" gap. With iBgn 0 and
                  // the gap at 7, the first part is 8 characters long. The loop then works on the
                  // remainder.
                  m_Screen.SplitField(field, iEnd + 1);
               }
            }
            // Bit 0x01000000 is set again only when more than one hyphen run was trimmed; it tells
            // the hyphen-framed headings apart.
            field.Flags &= 0xFEFFFFFFu;
            if(iHyphens > 1)
            {
               field.Flags |= 0x01000000u;
            }

            if( iHyphens == 0 && bLead == true )
            { // single, long column headings
               SplitSpaces(field, 1, 0); // split at 1st multi-space anyway
            }
         } // if(!field.IsIdentified)

         // If we're splitting at subfile top, top row is different
         if(m_iRowHdr < m_iRowTop && field.Row == m_iRowHdr)
         {  // entry fields and options on the heading row aren't headings - don't mark
            if( field.Is(FieldClass.Input)
               || field.Is(FieldClass.SubfileOption) )
               return;
         }

         field.Class = FieldClass.GridSubfileHeader;
         field.Type = FieldType.DataGridHeader;
         field.Flags |= 0x410u;
         field.Link = gridField;
      }
      /// <summary>
      /// Scans upwards from the bottom of the window for option texts (e.g. "2=Change") and turns them
      /// into subfile option choices linked to the grid field.
      /// </summary>
      private void CreateSubfileOptions(HostField gridField)
      {
         int iOptionFieldLast = -1;
         int rwFirst = m_Screen.WindowRow;
         // Scans from the bottom row of the window upwards. rwFirst can be raised while scanning,
         // so the scan stops at another subfile's row.
         for(int rw = m_Screen.WindowRow+m_Screen.WindowHeight-1; rw >= rwFirst; rw--)
         {  // We want the option above the top bleeds into options row -- may be folded
            if(DEBUG_SUBFILE)
            {
               DebugSingleton.Trace(LogCategory.Subfile, string.Format("Scanning row {0} for options", rw));
            }
            if(m_RowType[rw] == RowType.Used
               || m_RowType[rw] == RowType.SubfileMarker
               || m_RowType[rw] == RowType.SubfileData)
            {
               if(DEBUG_SUBFILE)
               {
                  DebugSingleton.Trace(LogCategory.Subfile, "This row is used");
               }
               // If we hit one of these rows after we've already found an option, abort
               // cause we're scanning garbage.
               if(iOptionFieldLast != -1)
               {
                  if(DEBUG_SUBFILE)
                  {
                     DebugSingleton.Trace(LogCategory.Subfile, "Aborting!");
                  }
                  return; // stop processing
               }
               // else row is used by someone else - we hit a RowType.SubfileMarker (normal) or RowType.SubfileData (missing headings)
               continue;
            }
            if(m_Screen.RowCount(rw) == 0)
               continue; // blank rows don't have options on them

            int iBgn = m_Screen.RowFirst(rw);
            int iEnd = m_Screen.RowLast(rw);
            if(DEBUG_SUBFILE)
            {
               DebugSingleton.Trace(LogCategory.Subfile, string.Format("    Checking fields {0} to {1}", iBgn, iEnd));
            }
            for(int iField = iEnd; iField >= iBgn; iField--)
            {  // Turn options into something we can toggle in JavaScript
               HostField field = m_Screen.Fields[iField];
               if(field.Class == FieldClass.Subfile && field != gridField)
               {  // It's probably another subfile starting on the same line(s) - stop after this row
                  // The inner break ends this row only. The outer loop then stops at this row
                  // because rwFirst is now raised.
                  rwFirst = field.Row;
                  break;
               }
               if(field.Class == FieldClass.SubfileOption && field.Link != null)
               {  // Preserve these links between subfiles
                  continue;
               }
               if(field.IsZapped || !field.HasText)
                  continue;
               if(!field.IsVisible)
                  continue;
               if(field.Class == FieldClass.GridSubfileHeader)
                  continue; // headings aren't options

               if(field.Class != FieldClass.Option
                  && field.Class != FieldClass.SubfileOption
                  && field.Class != FieldClass.Input
                  )
                  continue;
               if(DEBUG_SUBFILE)
               {
                  DebugSingleton.Trace(LogCategory.Subfile, string.Format("HostField {0} is an option!", iField));
               }
               iOptionFieldLast = System.Math.Max(iOptionFieldLast, iField);
               m_RowType[field.Row] = RowType.Used;
               m_bRowSure[field.Row] = true;
               field.Class = FieldClass.SubfileOption;
               field.Type = FieldType.SubfileOption;
               field.Flags |= 0x10u;
               field.Link = gridField;

               // Preprocess our options while we're here
               field.Text = field.Text.TrimStart();
               string text = field.Text.TrimEnd();
               string tag = text;
               string desc = String.Empty;
               String separators = "=-. ";
               // The tag is the text before the first '=', '-', '.' or space. For "2=Change." the
               // tag is "2" and the description is "Change". Text with no separator becomes the
               // tag with an empty description.
               int inx = text.IndexOfAny(separators.ToCharArray());
               if(inx >= 0)
               {
                  tag = field.Text.Substring(0, inx);
                  desc = field.Text.Substring(inx);
                  desc = desc.TrimStart(separators.ToCharArray());
               }

               String trimchars = ".,;";
               desc = desc.TrimEnd(trimchars.ToCharArray());

               field.AddChoice(tag, desc);
               if(field.Row == m_iRowHdr)
                  field.Flags |= 0x01000000u; // hint for unsplitting header fields
            }
         }
      }
      #endregion

      #region Control helpers
      /// <summary>
      /// Returns scroll indicator bits: 0x1000 if the field flags more data above the subfile,
      /// 0x2000 if the field flags more data below it, or 0 for none.
      /// </summary>
      private uint CheckSubfileScroll(HostField field)
      {
         bool bNone = false; // True if nothing above the subfile
         bool bSome = false; // True if nothing below the subfile
         uint rc = 0; // Default to NONE for both scroll indicators
         if(field != null)
         {
            // The flag logic is inverted: bit 0x01000000 on the field sets 0x1000 in the result,
            // and bit 0x02000000 sets 0x2000. A null field gives 0x3000.
            if((field.Flags & Bits.FIELD_PAGEUP) != Bits.FIELD_PAGEUP)
            {
               bNone = true;
            }
            if((field.Flags & Bits.FIELD_PAGEDOWN) != Bits.FIELD_PAGEDOWN)
            {
               bSome = true;
            }
         }

         if(!bNone)
         {
            rc |= SF.SCROLLUP;
         }
         if(!bSome)
         {
            rc |= SF.SCROLLDOWN;
         }


         return rc;
      }
      /// <summary>
      /// Resets, then works out from the current header and bottom rows: known-subfile if fields in
      /// that range carry subfile classes, known-header if a row is tagged SubfileHeader,
      /// maybe-header if an option row is present. This must run again whenever those rows change.
      /// </summary>
      private void CheckSubfileKnownFlags()
      {
         m_IsSubfileKnown = false;
         m_IsHeaderKnown = false;
         m_bIsHeaderMaybe = false;
         for(Int32 i = m_Screen.RowFirst(m_iRowHdr); i <= m_Screen.RowLast(m_iRowBtm); ++i)
         {  // headings
            HostField field = m_Screen.Fields[i];
            if( field.Class == FieldClass.Subfile )
               continue; // ignore subfile fields
            if( field.Class == FieldClass.GridSubfileHeader
               || field.Class == FieldClass.SubfileRecord
               || field.Class == FieldClass.Option
               || field.Class == FieldClass.SubfileOption )
            {
               m_IsSubfileKnown = true;
            }
         }
         for(Int32 i = m_iRowHdr; i <= m_iRowBtm; ++i)
         {
            if( m_RowType[i] == RowType.SubfileHeader )
            {
               m_IsHeaderKnown = true;
            }
            if( m_RowType[i] == RowType.SubfileOption
               || m_RowType[i] == RowType.Option )
            {
               m_bIsHeaderMaybe = true;
            }
         }
      }
      /// <summary>
      /// Returns the subfile end row of the last Open Access subfile record field that defines one,
      /// or -1 if there is none or this isn't an Open Access screen.
      /// </summary>
      private int GetOpenAccessSubfileEndRow()
      {
         int endRow = -1;
         if( m_Screen.IsOpenAccessScreen == false )
            return endRow;

         // Walks fields from the last to the first, so the last record field with an end row other
         // than -1 is the one used.
         for(Int32 iField = m_Screen.FieldCount-1; iField >= 0 ; iField--)
         {
            HostField field = m_Screen.Fields[iField];
            if(field.IsNot(FieldClass.SubfileRecord))
               continue;
            endRow = field.OA.SubfileEndRow;
            if( endRow != -1 )
               break;
         }
         return endRow;
      }
      #endregion
   }
}
