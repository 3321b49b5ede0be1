/*
 * Turns a screen's generic host fields into specific classes: the screen title, subfile markers
 * and a per-row classification used to find subfiles. CheckScreenTitle takes up to three fields
 * already sure to be titles. Failing that, it looks at the fields up to the last title-like field
 * in the first two window rows, splitting and joining them and keeping those nearest the window's
 * centre. It then marks and links the titles and calls CheckScreenInfo on the fields above them.
 * CheckSubfileMarkers passes each eligible protected field to SearchSubfileMarkers, which records
 * matches in the screen's marker locations. CheckSubfiles runs CheckSubfileIndicators,
 * CheckSubfileRowFields (which fills the shared arrays m_RowType, m_bRowSure, m_iRowEdit,
 * m_bRowText and m_dwRowColor) and CheckSubfileRowUsage, then tries CheckSubfileRange and
 * CreateSubfile from the bottom row up.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Resources;
using ixrinia.Fields.Interfaces;
using ixrinia.Objects;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;

namespace ixrinia.Recognition
{
	/// <summary>
	/// RecognitionEngine
	/// </summary>
	/// <remarks>
    /// The field recognition engine converts the generic fields output by the host
    /// terminal into fields of a specific type, such as the screen title, subfile
    /// markers and the rows that make up subfiles.
    /// </remarks>
	public partial class RecognitionEngine
	{
		/// <summary>
		/// Fields already sure to be titles win outright; otherwise candidates are judged by how
		/// close their centre lies to the window's horizontal centre, and further fields join the
		/// first pick only when their offset is within two columns and they match it.
		/// </summary>
		void CheckScreenTitle()
		{
			// r ends as the index of the last field that may still be a title, s as the last field
			// index on the chosen titles' rows, and x as the best centre offset so far; 999 lies
			// above any real offset, so no field is within two of it.
			int r = -1;
            int s = -1;
            int x = 999;
			int n = 0;
            // Holds at most three field indices; every add checks n against 3 and stops there.
            int[] nTitles = new int[3];

			if (FULLDUMP)
				DebugSingleton.Trace(LogCategory.CELL_MODEL, ">>> Recognising screen title");

			for (int i = 0; i < 3; i++ )
				nTitles[i] = -1;

			for (int i = 0; i < m_Screen.FieldCount; i++)
            {
				if (m_Screen.Fields[i].IsForSure(FieldClass.Title))
                {
					nTitles[n++] = i;
					if (n >= 3)
						break;
                }
            }

			// Only the first two window rows are scanned; a row with no fields leaves r unchanged,
			// so with no fields on either row r stays -1 and the candidate pass does nothing.
			for (int nRow = m_Screen.WindowRow; nRow <= m_Screen.WindowRow + 1 ; nRow++)
			{
                if (DEBUG_TITLE)
                    DebugSingleton.Trace(LogCategory.CELL_MODEL, string.Format("+++ ChkScreenTitle: Scanning row {0} for a title field", nRow));

                if (m_Screen.RowCount(nRow) == 0)
					continue;
				int nFirst = m_Screen.RowFirst(nRow);
				int nLast = m_Screen.RowLast(nRow);
				r = nLast;
				for (int i = nFirst; i <= nLast; i++)
				{
					HostField field = m_Screen.Fields[i];
					// Padding, zapped, hidden output and error message fields neither stop the
					// scan nor count as titles.
					if (field.IsPadding() || field.IsZapped || field.IsHiddenOutput || field.Is(FieldClass.ErrorMessage))
						continue;
					if (!IsTitle(field))
					{
                        if (DEBUG_TITLE)
                            DebugSingleton.Trace(LogCategory.CELL_MODEL, string.Format("+++ ChkScreenTitle: Field {0} is not a title - cancelling search", i));
                        // The first non-title field sets r to just before its row's first field
                        // and pushes nRow past the loop end, so r never covers a row holding a
                        // non-title field.
                        r = nFirst-1;
						nRow = 999;
						break;
					}
				}
			}
            if (DEBUG_TITLE)
                DebugSingleton.Trace(LogCategory.CELL_MODEL, string.Format("+++ ChkScreenTitle: Potential title fields end at field {0}", r));

            // The centring pass runs only when no field was already sure to be a title.
            if (n == 0)
			{
				for (int i = 0; i <= r; i++)
				{
					HostField field = m_Screen.Fields[i];
					if (field.IsPadding() || field.IsZapped || !field.HasText)
						continue;
					if (field.Is(FieldClass.ErrorMessage) && field.IsIdentified)
						continue;
					// A field with no letter, such as a rule of dashes or a number, can't be a
					// title.
					if (!field.Text.Any(ch => char.IsLetter(ch)))
						continue;
					if (DEBUG_TITLE)
						DebugSingleton.Trace(LogCategory.CELL_MODEL, string.Format("+++ Checking field {0}", i));
					string text;
					int nFirst;
                    int l;
                    bool condition;
                    // When SplitSpaces returns true, r grows by one so the last field of the range
                    // is still reached; when SplitLeadingSpaces also succeeds, the current field
                    // is zapped, its filtered flag is copied to the next field and i steps onto
                    // that field.
                    if (SplitSpaces(field, 3, 0))
					{
						if (DEBUG_TITLE)
							DebugSingleton.Trace(LogCategory.CELL_MODEL, string.Format("+++ ChkScreenTitle: Split field {0} into two", i));
						r++;
						if (SplitLeadingSpaces(field))
						{
							HostField extra = m_Screen.Fields[i + 1];
							if (field.IsFiltered)
							{
								extra.Flags |= Bits.FIELD_FILTERED;
							}
							field.zap();
							r++;
							i++;
						}
					}
					else
					{
						// Otherwise the field is joined to its right neighbour on the same row
						// when the gap between its last visible character and the neighbour's
						// first is at most two columns and both share a host attribute. Example:
						// "ORDER" at column 10 and "ENTRY" at column 16 give 15 and 16, a gap of
						// 1, so the field becomes "ORDER ENTRY" with length 16 + 5 - 10 = 11 and
						// the neighbour is zapped.
						HostField right = m_Screen.Fields[i + 1];
						if (i < r && field.Row == right.Row && field.HasText && right.HasText)
						{
							int nLeftCol = field.Column + field.Text.Length;
							// Walks back over trailing spaces to the column just after the last
							// visible character.
							while (nLeftCol > 0 &&
								field.Text[nLeftCol - field.Column - 1] == ' ')
								nLeftCol--;
							int nRightCol = right.Column;

							text = right.Text;
							nRightCol += text.FirstNonBlank();
							if (nRightCol - nLeftCol <= 2 &&
								!right.IsZapped && right.IsNotPadding() &&
								field.HostAttribute == right.HostAttribute)
							{
                                if (DEBUG_TITLE)
                                    DebugSingleton.Trace(LogCategory.CELL_MODEL, string.Format("+++ Joining fields {0} and {1}", i, i + 1));

                                // All four width values are set to the span from this field's
                                // start to the neighbour's end.
                                field.Text = field.Text + " " + right.Text;
								field.Length
									= field.m_iAlignLen
									= field.m_iWidth
									= field.m_iAlignWidth
									= right.Column + right.Length - field.Column;
								right.zap();
							}
						}
					}
					// Re-read because a split or join may have changed the field at index i.
					field = m_Screen.Fields[i];
					text = field.Text;
					if (string.IsNullOrEmpty(text))
						continue;
                    // l is the absolute column of the first visible character; nFirst ends as the
                    // visible width with leading and trailing spaces removed, and nCenter is the
                    // middle column of that text.
                    l = field.Column + text.FirstNonBlank();
					nFirst = text.Length;
					while (nFirst > 0 && text[nFirst - 1] == ' ')
						nFirst--;
					nFirst -= l - field.Column;
					int nCenter = l + nFirst / 2;
					// Text shorter than three visible characters is never a candidate.
					if (nFirst >= 3)
					{
						if (!m_Screen.IsPopup)
						{
							// On a full screen, text wider than three quarters of the window (more
							// than 60 columns in an 80-column window) is skipped as a line of
							// text.
							if (nFirst > m_Screen.WindowWidth * 3 / 4)
							{
								if (DEBUG_TITLE)
								{
									DebugSingleton.Trace(LogCategory.CELL_MODEL, string.Format("+++ iLength = {0} (which is {1}%% of window)", nFirst, nFirst * 100 / m_Screen.WindowWidth));
									DebugSingleton.Trace(LogCategory.CELL_MODEL, string.Format("+++ Field {0} is probably a line of text - rather than a title", i));
								}
								continue;
							}
						}
						else
						{
							// In a popup the whole field, spaces included, is centred instead of
							// its visible text.
							l = field.Column;
							nFirst = field.Length;
							nCenter = l + nFirst / 2;
						}
                        // nCenter now holds the distance from the window's centre. Example: a
                        // window at column 0 of width 80 has centre 40; "CUSTOMER LIST" at column
                        // 30 is 13 wide and centred at 36, so its offset is 4.
                        nCenter = Math.Abs(m_Screen.WindowColumn + m_Screen.WindowWidth / 2 - nCenter);
						if (DEBUG_TITLE)
                            DebugSingleton.Trace(LogCategory.CELL_MODEL, string.Format("+++ Field {0} center offset is {1}", i, nCenter));
						condition = false;

						// A field within two of the best offset joins the current titles if it is
						// already classed as a title or shares the first pick's host attribute;
						// its offset becomes the new reference and s widens to cover its row.
						if (Math.Abs(nCenter - x) <= 2)
						{
							if (field.Is(FieldClass.Title))
                            {
								condition = true;
                            }
							else
								if (n >= 1)
                                {
								HostField previous = m_Screen.Fields[nTitles[0]];
								if (field.HostAttribute == previous.HostAttribute)
									condition = true;
							}
                        }
                        if (condition)
						{
							nTitles[n++] = i;
							x = nCenter;
							s = Math.Max(s, m_Screen.RowLast(field.Row));
							if (DEBUG_TITLE)
								DebugSingleton.Trace(LogCategory.CELL_MODEL, string.Format("+++ ChkScreenTitle: Field {0} is another centered title", i));
							if (n >= 3)
								break;
							continue;
						}
						// Otherwise the field replaces all earlier picks when it is nearer the
						// centre. In a popup it must beat the best by more than two columns;
						// elsewhere any offset at or below the best, or up to two above it, wins.
						// With x still 999, the first candidate passes on any normal window width.
						if (m_Screen.IsPopup ? nCenter < (x - 2) : nCenter <= x || (nCenter - x) <= 2)
						{
							nTitles[0] = i;
							n = 1;
							x = nCenter;
							s = m_Screen.RowLast(field.Row);
							if (DEBUG_TITLE)
								DebugSingleton.Trace(LogCategory.CELL_MODEL, string.Format("+++ ChkScreenTitle: Field {0} is the closest to center", i));
						}
					}
				}
			}
			// Each chosen field becomes a label-type title with NOALIGN and KNOWN set. Its case is
			// checked, and the titles are chained in order through Link, the last one ending in
			// null.
			for (int i = 0; i < n; i++)
            {
                if (DEBUG_TITLE)
                    DebugSingleton.Trace(LogCategory.CELL_MODEL, string.Format("+++ ChkScreenTitle: Marking field {0} as the title", nTitles[i]));

                HostField field = m_Screen.Fields[nTitles[i]];

                field.Class = FieldClass.Title;
                field.Type = FieldType.Label;
                field.Flags |= FieldFlags.NOALIGN | FieldFlags.KNOWN;
                CheckTitleCase(field);
                // The bound is s for popups, the last field on the title rows, and r otherwise,
                // the end of the title-like fields at the top.
                CheckScreenInfo(m_Screen.IsPopup ? s : r);
				if (i < n - 1)
                {
                    HostField next = m_Screen.Fields[nTitles[i + 1]];
                    field.Link = next;
                }
                else
                {
                    field.Link = null;
                }
            }
			// With no title found, the GROUP and SECTION marking is skipped.
			if (n == 0)
            {
                if (DEBUG_TITLE)
                    DebugSingleton.Trace(LogCategory.CELL_MODEL, "+++ ChkScreenTitle: No title found");
                return;
            }
			// Only the first live field that is neither a title nor an error message gets GROUP
			// and SECTION.
			bool flag = true;
			for (int i = 0; i < m_Screen.FieldCount; i++)
			{
				HostField field = m_Screen.Fields[i];
				if (field.IsPadding() || field.IsZapped)
					continue;
				if (flag && field.IsNot(FieldClass.Title) && field.IsNot(FieldClass.ErrorMessage))
				{
					field.Flags |= FieldFlags.GROUP | FieldFlags.SECTION;
					flag = false;
				}
			}
        }

        /// <summary>
        /// Runs over fields 0 to iMax, so a negative iMax scans nothing. Padding and hidden output
        /// fields are zapped, and a field that could be an error message is made an identified
        /// error message. An unrecognised one that is underlined or in reverse image becomes a
        /// Prompt instead, keeping the identified flag.
        /// </summary>
        void CheckScreenInfo(int iMax)
        {
            if (FULLDUMP)
				DebugSingleton.Trace(LogCategory.CELL_MODEL, ">>> Recognising screen info");
			for (int i = 0; i <= iMax; i++)
			{
				HostField field = m_Screen.Fields[i];
				if (field.IsZapped)
					continue;
				if (field.IsPadding() || field.IsHiddenOutput)
				{
					field.zap();
					continue;
				}
				if (field.CouldBe(FieldClass.ErrorMessage))
				{
					field.Class = FieldClass.ErrorMessage;
					field.Flags |= Bits.FIELD_IDENTIFIED; // takes precedance
					if (!field.IsRecognised)
					{
						if (field.HostAttribute.IsUnderlined || field.HostAttribute.IsReverseImage)
							field.Class = FieldClass.Prompt;
					}
				}
			}
		}

		/// <summary>
		/// Returns with the text unchanged if any character from the first non-blank one onward is
		/// lower case; otherwise it walks the text word by word, with words ending at a space.
		/// </summary>
		void CheckTitleCase(HostField field)
		{
			if (!field.HasText)
				return;
			string text = field.Text;
			int n = text.FirstNonBlank();
			while (n < text.Length)
			{
				if (char.IsLower(text[n]))
					return;
				n++;
			}
			n = text.FirstNonBlank();
			while (n < text.Length)
			{
				// upper stays true only for a word with no upper-case letter; each character of
				// such a word after its first is passed through char.ToUpper on a copy of the
				// text.
				bool upper = true;
				int i;
				for (i = n; i < text.Length; i++)
				{
					if (text[i] != ' ')
					{
						if (char.IsUpper(text[i]))
							upper = false;
					}
					else
						break;
				}
				if (upper)
				{
					System.Text.StringBuilder sbTitle = new System.Text.StringBuilder(text);
					n++;
					while (n < i)
					{
						sbTitle[n] = char.ToUpper(text[n]);
						n++;
					}
					text = sbTitle.ToString();
				}
				// The search for the next word starts from i, the index that ended this one.
				n = text.FirstNonBlank(i);
			}
			// Once no lower case was found, the text is written back whether or not it changed.
			field.Text = text;
		}

		/// <summary>
		/// With bAll true, every protected, non-zapped field with text is searched against the
		/// configured markers; with bAll false, original and known fields are left out as well.
		/// </summary>
		void CheckSubfileMarkers(bool bAll)
		{
			if (FULLDUMP)
				DebugSingleton.Trace(LogCategory.CELL_MODEL, ">>> Recognising subfile markers");
			for (int i = 0; i < m_Screen.FieldCount; i++)
			{
				HostField field = m_Screen.Fields[i];
				if (field.IsZapped || !field.HasText || !field.IsProtected)
					continue;
				if (!bAll)
				{
					if (field.IsOriginal)
						continue;
					// CheckSubfileMarkers() is in the middle of checking everything it knows
					// we only want to check unknown fields at the moment
					// CheckSubfileMarkers() will get called again once we're sure everthing is
					// known, to pick up the subfile markers that are the same as other known
					// fields that are NOT sub file markers
					if (field.IsKnown)
						continue;
				}
                SearchSubfileMarkers(field);
			}
		}

		/// <summary>
		/// Each configured marker is tried against the field's text. First the text window in info
		/// (StartIndex and TextLength) is trimmed so it keeps no more leading or trailing spaces
		/// than the search string has. Then the marker's column and row limits are checked, and on
		/// a Find match the location is recorded and the field reclassed. One field may be matched
		/// by several markers.
		/// </summary>
		void SearchSubfileMarkers(HostField field)
        {
            FindInfo info = new FindInfo();
            bool searchAgain;

            info.Text = field.Text;

            foreach (ISubMarker submarker in m_SubMarkers)
            {
				// A Standard marker is matched at most once per screen; once a location is stored
				// for it, later fields skip it.
				if (submarker.SearchType == SearchTypeOptions.Standard)
				{
					if (m_Screen.m_SubMarkerLocations.WasFound(submarker))
						continue;
				}
				int n = submarker.SearchString.Length-1;
				info.StartIndex = 0;
				// A search string ending in two dots is matched against the whole text; any other
				// uses the length IgnoreDots returns for the text.
				if (n > 0 && submarker.SearchString[n] == '.' && submarker.SearchString[n - 1] == '.')
					info.TextLength = info.Text.Length - info.StartIndex;
				else
					info.TextLength = IgnoreDots(info.Text) - info.StartIndex;

				// l counts trailing spaces in the search string and k those in the text; only the
				// excess k - l is cut from the length. Example: against text ending in three
				// spaces, the pattern "More" cuts 3 and the pattern "More " cuts 2.
				int l = 0;
				for (int m = n; m >= 0 && submarker.SearchString[m] == ' '; m--)
					l++;
				int k = 0;
				for (int m = info.Text.Length - 1; m >= 0 && info.Text[m] == ' '; m--)
					k++;
				int d = Math.Max(0, k - l);
				info.TextLength -= d;

				// Leading spaces are handled the same way and also move StartIndex past the
				// excess; a length of 0 after trimming skips the marker.
				l = 0;
				for (n = 0; n < submarker.SearchString.Length && submarker.SearchString[n] == ' '; n++)
					l++;
				k = 0;
				for (n = 0; n < info.TextLength && info.Text[n] == ' '; n++)
					k++;
				d = Math.Max(0, k - l);
				info.StartIndex += d;
                info.TextLength -= d;

				if (info.TextLength == 0)
					continue;

                // A StartColumn of 0 means no column limit. A limit whose type flag is set counts
                // back from the window's right edge; others count 1-based from its left edge.
                // Example: for a window at column 0 and width 80, StartColumn 1 gives column 0,
                // while 10 with its type set becomes -10 and gives 70. Reversed limits are
                // swapped, and the column where the trimmed text begins must lie between them.
                if (submarker.StartColumn != 0)
                {
					int nStartCol = submarker.StartColumn;
                    if (submarker.StartColumnType != 0)
                        nStartCol = -nStartCol;
					int nEndCol = submarker.EndColumn;
                    if (submarker.EndColumnType != 0)
                        nEndCol = -nEndCol;

					nStartCol = nStartCol < 0 ? m_Screen.WindowColumn + m_Screen.WindowWidth + nStartCol : m_Screen.WindowColumn + nStartCol - 1;
                    nEndCol = nEndCol < 0 ? m_Screen.WindowColumn + m_Screen.WindowWidth + nEndCol : m_Screen.WindowColumn + nEndCol - 1;
					if (nEndCol < nStartCol)
					{
						int swap = nStartCol;
						nStartCol = nEndCol;
						nEndCol = swap;
					}
					if (field.Column + info.StartIndex < nStartCol || field.Column + info.StartIndex > nEndCol)
                        continue; // Search position isn't in the range of allowed columns
                }
                // Row limits follow the same rule against WindowRow and WindowHeight and are
                // tested with the field's row.
                if (submarker.StartRow != 0)
                {
					int nStartRow = submarker.StartRow;
                    if (submarker.StartRowType != 0)
                        nStartRow = -nStartRow;
					int nEndRow = submarker.EndRow;
                    if (submarker.EndRowType != 0)
                        nEndRow = -nEndRow;

					nStartRow = nStartRow < 0 ? m_Screen.WindowRow + m_Screen.WindowHeight + nStartRow : m_Screen.WindowRow + nStartRow - 1;
                    nEndRow = nEndRow < 0 ? m_Screen.WindowRow + m_Screen.WindowHeight + nEndRow : m_Screen.WindowRow + nEndRow - 1;
                    if (nEndRow < nStartRow)
                    {
                        int swap = nStartRow;
                        nStartRow = nEndRow;
						nEndRow = swap;
                    }
					if (field.Row < nStartRow || field.Row > nEndRow)
						continue; // Search position isn't in the range of allowed rows
                }
                info.FindString = submarker.SearchString;
                info.FindLength = info.FindString.Length;
                // Each "\?" pair counts as one character in FindLength, so "Page\?" is 6
                // characters long but gives a FindLength of 5.
                for( n =0; n < info.FindString.Length-1; n ++)
                {
                    if(info.FindString[n] == '\\' && info.FindString[n+1] == '?')
                        info.FindLength--;
                }
                info.IsLeadingWildcard = submarker.LeadingWildCard;
                info.IsTrailingWildcard = submarker.TrailingWildCard;
                info.IsCaseSensitive = submarker.CaseSensitive;
                info.ReplaceString = null;
                info.ReplaceType = 0;

                searchAgain = true;
                while (searchAgain)
                {
                    searchAgain = false;

                    if (Find(ref info))
                    {
						// The location is stored at the column where the match begins, the field
						// column plus MatchedOffset.
						SubMarkerLocation location = new SubMarkerLocation(submarker, field.Row, field.Column + info.MatchedOffset);
						m_Screen.m_SubMarkerLocations.Add(submarker, location);
						DebugSingleton.Trace(LogCategory.RECOG_INFORMATION, LogLevel.Debug,
                            string.Format(">>> Recognising rules subfile markers: found matched"
									+ " text '{0}' at Row {1} Column {2}", info.FindString, field.Row, field.Column));

                        ConvertClass(field.Index, 0,
                            FieldClass.SubfileMarker, true );

                        // The page-up and page-down flags come only from the marker's own
                        // settings.
                        if( submarker.EnablePageUp )
                            field.Flags |= Bits.FIELD_PAGEUP;
                        if( submarker.EnablePageDown )
                            field.Flags |= Bits.FIELD_PAGEDOWN;
                    }
                }
            }
        }
        /// <summary>
        /// True for any row colour value other than 2, PS_UNKNOWN and PS_MIXEDINTENSITY, so
        /// PS_MIXEDCOLORS counts as true.
        /// </summary>
        bool PS_ISINTENSE(uint x)
        {
            return (x != 2/*PS_ENHANCE*/ && x != PS_UNKNOWN && x != PS_MIXEDINTENSITY);
        }

        // CheckSubfiles() identifies subfiles.
        void CheckSubfiles()
        {
            // Nothing is done unless the screen uses graphical recognition and subfile recognition
            // is on.
            if (!HostScreen.IsGraphicalRecogition(m_Screen) || !m_Screen.RecogniseSubfiles)
                return;

            int subfileEndRow;

            if (FULLDUMP)
                DebugSingleton.Trace(LogCategory.CELL_MODEL, ">>> Recognising subfiles");

            // Reset on every call so that a screen failing an early check ends with no subfiles.
            m_SubfileCount = 0;
            m_IsSubfileKnown = false;

			// Indicators run first, so cells at the window's right edge are classed as markers
			// before CheckSubfileRowFields builds the row arrays that the passes below read; a
			// false from either later check ends the search.
			if (!CheckSubfileIndicators())
				return;
            if (!CheckSubfileRowFields())
                return;
            if (!CheckSubfileRowUsage())
                return;

			// For Open Access screens the end row is relative to the window top, and -1 means
			// there is none.
			subfileEndRow = -1;
			if (m_Screen.IsOpenAccessScreen)
				subfileEndRow = GetOpenAccessSubfileEndRow();

            // First pass, bottom to top: a subfile is tried at each marker row and at the Open
            // Access end row.
            for (int iRow = m_Screen.WindowRow + m_Screen.WindowHeight - 1;
                iRow >= m_Screen.WindowRow; iRow--)
            {
                if (m_RowType[iRow] == RowType.SubfileMarker ||
					(subfileEndRow != -1 && iRow == subfileEndRow + m_Screen.WindowRow))
                {
                    if( CheckSubfileRange( iRow ) )
                        if( CreateSubfile() )
                            m_SubfileCount++;
                }
            }
            // Only when the marker pass creates no subfile does a second bottom-up pass try every
            // row that is not Used, Option or SubfileOption; with an Open Access end row, only
            // rows at or above it are tried.
            if (m_SubfileCount > 0)
                return;
            for (int iRow = m_Screen.WindowRow + m_Screen.WindowHeight - 1;
                iRow >= m_Screen.WindowRow; iRow--)
            {
					if ((m_RowType[iRow] != RowType.Used &&
                        m_RowType[iRow] != RowType.Option &&
						m_RowType[iRow] != RowType.SubfileOption) &&
						(subfileEndRow == -1 || iRow <= subfileEndRow + m_Screen.WindowRow))
                {
                    if( CheckSubfileRange( iRow ) )
                        if( CreateSubfile() )
                            m_SubfileCount++;
                }
            }
		}

        // Subfile indicators are fields designed to let the user know that
        // they can scroll up and down.
        //
        // This routine identifies those particular kinds of fields as
        // subfile indicators.
        //
        // This routine is applied to ALL fields on the screen.
		bool CheckSubfileIndicators()
		{
			for (int i = 0; i < m_Screen.FieldCount; i++)
			{
				HostField field = m_Screen.Fields[i];
				// The walk stops at the end-of-fields field or at the first field already classed
				// as a subfile marker, so fields after such a marker get no indicator here.
				if (field.Is(FieldClass.EndOfFields))
					break;
				if (field.CantBe(FieldClass.SubfileMarker))
					continue;
				if (field.Is(FieldClass.SubfileMarker))
					break;
				// A candidate is a protected, empty field one column wide, lying in the window's
				// second-to-last column and within its rows; for a window at column 0 and width 80
				// that is column 78.
				if (field.Length == 1 &&
					field.Column == m_Screen.WindowColumn + m_Screen.WindowWidth - 2 &&
					field.Row >= m_Screen.WindowRow &&
					field.Row < m_Screen.WindowRow + m_Screen.WindowHeight &&
					field.IsProtected &&
					!field.HasText)
				{
					// Off the error-message row (-1 meaning there is none), the cell becomes a
					// page-up and page-down marker unless this is a help screen; on that row it is
					// classed as a message and zapped.
					if (m_Screen.ErrorMessageRow == -1 || m_Screen.ErrorMessageRow != field.Row) {
						if (!m_Screen.IsHelpScreen) {
							field.Class = FieldClass.SubfileMarker;
						    field.Flags |= Bits.FIELD_PAGEUP | Bits.FIELD_PAGEDOWN;
                        }
                    } else {
						field.Class = FieldClass.Message;
						field.zap();
						if (field.HasText && field.IsProtected) {
							m_Screen.AddFlag(Bits.SCREEN_ERROR_MESSAGE);
						}
					}
                }
			}
			// Always returns true, so CheckSubfiles never stops here.
			return true;
		}

		/// <summary>
		/// Returns false for help screens, and for menus unless both the menu and a subfile are
		/// already identified. Otherwise it rebuilds per-row state for rows 0 to 26: a row type
		/// with a sureness flag, the count of unprotected fields, whether any text is present and a
		/// combined colour value.
		/// </summary>
		bool CheckSubfileRowFields()
		{
			if (m_Screen.IsHelpScreen)
				return false;

			if (m_Screen.IsMenu)
			{
				if (!m_IsMenuIdentified || !m_IsSubfileIdentified)
					return false;
			}

			Array.Clear(m_RowType, 0, m_RowType.Length);
			Array.Clear(m_bRowSure, 0, m_bRowSure.Length);
			Array.Clear(m_iRowEdit, 0, m_iRowEdit.Length);
			Array.Clear(m_bRowText, 0, m_bRowText.Length);
			for (int i = 0; i < 27; i++)
				m_dwRowColor[i] = PS_UNKNOWN;

			for (int i = 0; i < m_Screen.FieldCount; i++)
			{
				HostField field = m_Screen.Fields[i];
				int nRow = field.Row;
				// Fields on rows outside 0 to 26 are ignored, matching the 27 row entries set up
				// above.
				if (nRow < 0 || nRow >= 27)
					continue;
				int nCol = field.Column;
				// Fields lying wholly left or right of the window, and Extra fields, are skipped.
				if (nCol + field.Length <= m_Screen.WindowColumn ||
					nCol >= m_Screen.WindowColumn + m_Screen.WindowWidth ||
					field.Is(FieldClass.Extra))
					continue;

				// The first border field ends the field loop. Its row and every row below it up to
				// 26 start as unsure Used rows. Rows before LogicalRows are then upgraded from
				// their identified or filtered fields, and rows at or past LogicalRows are marked
				// sure.
				if (field.Is(FieldClass.Border))
				{
					for (int j = field.Row; j < 27; j++)
					{
						m_RowType[j] = RowType.Used;
						m_bRowSure[j] = false;
						if (m_Screen.RowCount(j) != 0)
						{
							for (int k = m_Screen.RowFirst(j); k <= m_Screen.RowLast(j); k++)
							{
								HostField field1 = m_Screen.Fields[k];
								if (j < m_Screen.LogicalRows)
								{
									if (field1.IsIdentified)
									{
										if (field1.Class == FieldClass.SubfileData)
											m_RowType[j] = RowType.SubfileData;
										if (field1.Class == FieldClass.Option || field1.Class == FieldClass.SubfileExtra || field1.Class == FieldClass.SubfileOption)
											m_RowType[j] = RowType.SubfileOption;
										if (field1.Class == FieldClass.SubfileData || field1.Class == FieldClass.SubfileExtra || field1.Class == FieldClass.SubfileOption)
											m_bRowSure[j] = true;
										if (field1.Class == FieldClass.SubfileMarker && m_RowType[j] == RowType.Used)
											m_RowType[j] = RowType.SubfileMarker;
									}
									else
										if (field1.IsFiltered)
									{
										if (field1.Class == FieldClass.SubfileOption)
											m_RowType[j] = RowType.SubfileOption;
										if (field1.Class == FieldClass.SubfileMarker && m_RowType[j] == RowType.Used && !m_bRowSure[j])
											m_RowType[j] = RowType.SubfileMarker;
									}
								}
								else
									m_bRowSure[j] = true;
							}
						}
					}
					break;
				}
				// Apart from markers and options, a field that is neither known nor zapped is
				// treated as Static; zapped fields and static padding add nothing.
				FieldClass cls = field.Class;
				if (cls != FieldClass.SubfileMarker && cls != FieldClass.Option)
				{
					if (!field.IsKnown && !field.IsZapped)
						cls = FieldClass.Static;
					if (field.IsZapped || field.IsPadding(FieldClass.Static))
						continue;
				}
                bool bSure;
				RowType nType;
				// Each class maps to a row type and a sureness. Command lines count as sure Used
				// rows only while no subfile is identified, and the message and picture classes
				// only once the field itself is identified; any class not listed gives a sure Used
				// row.
				switch (cls)
				{
					case FieldClass.Static:
					case FieldClass.Checkbox:
					case FieldClass.Unknown:
						nType = RowType.Dunno;
						bSure = false;
						break;
					case FieldClass.SubfileHeader:
						nType = RowType.SubfileHeader;
						bSure = true;
						break;
					case FieldClass.SubfileData:
						nType = RowType.SubfileData;
						bSure = true;
						break;
					case FieldClass.SubfileMarker:
						nType = RowType.SubfileMarker;
						bSure = false;
						break;
					case FieldClass.Option:
						nType = RowType.Option;
						bSure = false;
						break;
					case FieldClass.SubfileOption:
						nType = RowType.SubfileOption;
						bSure = true;
						break;
					case FieldClass.SubfileExtra:
						nType = RowType.SubfileOption;
						bSure = true;
						break;
					case FieldClass.CmdLine:
						if (m_IsSubfileIdentified)
						{
							nType = RowType.Dunno;
							bSure = false;
						}
						else
						{
							nType = RowType.Used;
							bSure = true;
						}
						break;
					case FieldClass.StatusMessage:
					case FieldClass.CMISMessage:
					case FieldClass.SignonMessage:
					case FieldClass.PartialImage:
					case FieldClass.Picture:
					case FieldClass.PFKeys:
					case FieldClass.MexMessage:
					case FieldClass.Logo:
					case FieldClass.ALNMessage:
					case FieldClass.Board:
						if (!field.IsIdentified)
						{
							nType = RowType.Dunno;
							bSure = false;
						}
						else
						{
							nType = RowType.Used;
							bSure = true;
						}
						break;
					case FieldClass.Sample:
						if (!field.IsIdentified && m_IsSubfileIdentified)
						{
							nType = RowType.Dunno;
							bSure = false;
						}
						else
						{
							nType = RowType.Used;
							bSure = field.IsKnown;
						}
						break;
					default:
						nType = RowType.Used;
						bSure = true;
						break;
				}

				// A marker is sure when known or when it carries text. A marker wider than one
				// column makes its own row Used and marks the row above as a sure marker row; on
				// row 0 no row above is marked.
				if (nType == RowType.SubfileMarker)
				{
					if (field.IsKnown)
						bSure = true;
					if (field.HasText)
						bSure = true;
					if (field.Length != 1)
					{
						nType = RowType.Used;
						if (nRow > 0)
						{
							m_RowType[nRow - 1] = RowType.SubfileMarker;
							m_bRowSure[nRow - 1] = true;
						}
					}
				}

				// A row keeps the highest type seen in enum order. A higher type replaces it only
				// when that type is sure and the row is not yet, when the row is unset, or when
				// the new type is SubfileMarker; so on a sure row, a higher unsure type is ignored
				// unless it is a marker.
				if (nType > m_RowType[nRow])
				{
					if ((bSure && !m_bRowSure[nRow]) || m_RowType[nRow] == RowType.Unset || nType == RowType.SubfileMarker)
					{
						m_RowType[nRow] = nType;
						m_bRowSure[nRow] = bSure;
					}
				}
				// On Open Access screens, a field with a subfile row number makes its row a sure
				// SubfileData row unless the row is already a marker row.
				if (m_Screen.IsOpenAccessScreen && field.OA.SubfileRow >= 0)
				{
					if (m_RowType[nRow] != RowType.SubfileMarker)
						m_RowType[nRow] = RowType.SubfileData;
					m_bRowSure[nRow] = true;
				}

				if (field.IsVisible && !field.IsPadding() && field.HasText &&
					field.IsNot(FieldClass.SubfileMarker) && field.IsNot(FieldClass.Extra))
				{
					// Bit 0x02000000 is added for reverse image and 0x04000000 for protected
					// underlined text, so these differ from plain text of the same colour.
					uint dwColor = (uint)field.HostAttribute.Color;
					if (field.HostAttribute.IsReverseImage)
						dwColor |= 0x02000000;
					if (field.HostAttribute.IsProtected && field.HostAttribute.IsUnderlined)
						dwColor |= 0x04000000;
					// The first visible text sets the row's colour; any different value later
					// makes it PS_MIXEDINTENSITY when either value is 2 or the row already holds
					// PS_MIXEDINTENSITY, and PS_MIXEDCOLORS otherwise.
					if (m_dwRowColor[nRow] == PS_UNKNOWN)
						m_dwRowColor[nRow] = dwColor;
					if (m_dwRowColor[nRow] != dwColor)
					{
						if (dwColor == 2 || m_dwRowColor[nRow] == 2 ||
							m_dwRowColor[nRow] == PS_MIXEDINTENSITY)
							m_dwRowColor[nRow] = PS_MIXEDINTENSITY;
						else
							m_dwRowColor[nRow] = PS_MIXEDCOLORS;
					}
				}
				// m_iRowEdit counts the row's unprotected fields and m_bRowText notes whether any
				// of its fields has text.
				if (!field.HostAttribute.IsProtected)
					m_iRowEdit[nRow]++;
				if (field.HasText)
					m_bRowText[nRow] = true;
			}
			// Reaching the end always returns true.
			return true;
		}
	}
}
