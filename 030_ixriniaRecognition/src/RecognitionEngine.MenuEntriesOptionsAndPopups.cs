/*
 * Recognises menus, command lines, option lists, padding, unwritten fields, an OS/400 panel
 * signature and popup windows on the current host screen by walking m_Screen.Fields and reading
 * raw cell words. The menu checks step through field indexes in reading order by adding
 * m_RtlDirection. They record the first and last menu entry field in m_MenuEntry1 and
 * m_MenuEntry2, and may set m_IsMenuKnown and m_IsMenuSuspect along the way. GetMenuNumber and
 * GetMenuText share one ref index, so the number is parsed first and the text is read from where
 * it stopped. CheckPopupWindows brackets all cell reads with CacheCells and FreeCells. It takes
 * the window from the OA window, from a matching earlier screen or from a scanned border, and then
 * calls MarkPopupArea.
 */
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace ixrinia.Recognition
{
	public partial class RecognitionEngine
	{
		/// <summary>
		/// Returns the index of the field after a one-character protected marker ('?', '*' or
		/// '&gt;') on row iRow, when that next field is input or starts with a menu number. In
		/// every other case it returns iField unchanged, so a caller can tell a match by comparing
		/// the result with its argument. Example: a one-cell "&gt;" at field 7 followed by an input
		/// field at 8 (left to right) returns 8.
		/// </summary>
		private int CheckMenuMarker(int iField, int iRow)
		{
			if (!IsValidIndex(iField))
			{
				return iField;
			}
			HostField hostField = m_Screen.Fields[iField];
			if (hostField.Row != iRow)
			{
				return iField;
			}
			if (!hostField.IsProtected || !hostField.HasText)
			{
				return iField;
			}
			if (hostField.CantBe(FieldClass.MENUMARKER))
			{
				return iField;
			}
			if (hostField.Length != 1)
			{
				return iField;
			}
			if (string.IsNullOrEmpty(hostField.Text))
			{
				return iField;
			}
			// Length is already known to be 1, so this tests the only character.
			if ("?*>".IndexOf(hostField.TextRtl[0]) == -1)
			{
				return iField;
			}
			int num = iField + m_RtlDirection;
			if (IsValidIndex(num))
			{
				HostField nextField = m_Screen.Fields[num];
				// GetMenuNumber can reset m_IsMenuSuspect as a side effect of this probe.
				if (nextField.Is(FieldClass.INPUT) || GetMenuNumber(nextField.TextRtl, nextField.Is(FieldClass.INPUT)) != null)
				{
					return num;
				}
			}
			return iField;
		}

		/// <summary>
		/// Runs only before any menu items are counted. It accepts iField as a menu entry, or, when
		/// iField is protected or of type 6, the next EXTENDED field on the same row. It widens the
		/// m_MenuEntry1..m_MenuEntry2 range to include it and then scans the rest of the row
		/// through CheckMenuItem. The return value is the index where that scan stopped, or iField
		/// untouched when no entry is found.
		/// </summary>
		private int CheckMenuEntry1(int iField, int iRow)
		{
			bool flag = false;
			if (m_MenuItemCount > 0)
			{
				return iField;
			}
			// Once an entry range exists, only fields inside it can be taken again.
			if (m_MenuEntry1 != -1 && !IsIndexInRange(iField, m_MenuEntry1, m_MenuEntry2))
			{
				return iField;
			}
			if (!IsValidIndex(iField))
			{
				return iField;
			}
			HostField hostField = m_Screen.Fields[iField];
			if (hostField.Row != iRow)
			{
				return iField;
			}
			// The Type property falls back to the field's shift-edit value when unset.
			if (hostField.IsProtected || hostField.GetShort(FieldPropertyCodes.Type, (short)hostField.FieldFormatWord.FieldShiftEdit) == 6)
			{
				flag = true;
				HostField entryField = null;
				int num;
				// Looks ahead in reading order until the row changes or an EXTENDED field appears;
				// running off the field list abandons the match.
				for (num = iField + m_RtlDirection; true; num += m_RtlDirection)
				{
					if (!IsValidIndex(num))
					{
						return iField;
					}
					entryField = m_Screen.Fields[num];
					if (entryField.Row != iRow)
					{
						break;
					}
					if (entryField.Is(FieldClass.EXTENDED))
					{
						break;
					}
				}
				if (!IsValidIndex(num))
				{
					return iField;
				}
				// The loop stopped on a row change, not on an EXTENDED field, so the row has no
				// entry.
				if (entryField != null && entryField.IsNot(FieldClass.EXTENDED))
				{
					return iField;
				}
				iField = num;
				hostField = entryField;
			}
			if (DEBUG_MENU)
			{
				DebugSingleton.Trace(LogCategory.RECOGNITION, string.Format("+++     Menu entry detected at field {0}", iField));
			}
			if (hostField.Is(FieldClass.EXTENDED) && !hostField.IsAdded)
			{
				m_IsMenuKnown = true;
			}
			if (m_MenuEntry1 == -1)
			{
				m_MenuEntry1 = iField;
			}
			m_MenuEntry2 = iField;
			// Walks the remaining fields of the row; a menu item found by CheckMenuItem ends the
			// walk at the item's returned index.
			iField += m_RtlDirection;
			while (IsValidIndex(iField))
			{
				hostField = m_Screen.Fields[iField];
				if (hostField.Row != iRow)
				{
					break;
				}
				if (!hostField.IsZapped && !hostField.IsPadding(FieldClass.INPUT))
				{
					int iNext = CheckMenuItem(iField, iRow);
					if (iNext != -1 && iNext != iField)
					{
						iField = iNext;
						break;
					}
					// When the entry came from the look-ahead, the first real field ends the walk.
					// Otherwise protected fields that may still be labels are passed over.
					if (flag || !hostField.IsProtected || (hostField.CantBe(FieldClass.MENUENTRYLABEL) && hostField.CantBe(FieldClass.PROMPTLABEL) && hostField.CantBe(FieldClass.APPLICATIONLABEL)))
					{
						break;
					}
				}
				iField += m_RtlDirection;
			}
			return iField;
		}

		/// <summary>
		/// Runs only when menu items were counted but no entry was recorded. First it skips prompt
		/// and label fields no more than 4 rows below iRow. Then it collects consecutive
		/// unprotected entry-capable fields into the m_MenuEntry1..m_MenuEntry2 range and returns
		/// the index just past them. Example: with iRow 10, a field on row 15 ends the prompt skip.
		/// </summary>
		private int CheckMenuEntry2(int iField, int iRow)
		{
			if (m_MenuItemCount == 0 || m_MenuEntry1 != -1)
			{
				return iField;
			}
			if (DEBUG_MENU)
			{
				DebugSingleton.Trace(LogCategory.RECOGNITION, string.Format("+++ Skipping menu entry prompts from field {0}", iField));
			}
			int num;
			// Stops at the first field that is not zapped, padding or a command and that is
			// unprotected or cannot be any label class.
			for (num = iField; IsValidIndex(num); num += m_RtlDirection)
			{
				HostField hostField = m_Screen.Fields[num];
				if (hostField.Row <= iRow + 4)
				{
					if (!hostField.IsZapped && !hostField.IsPadding(FieldClass.INPUT) && !hostField.Is(FieldClass.COMMAND) && (!hostField.IsProtected || (hostField.CantBe(FieldClass.MENUENTRYLABEL) && hostField.CantBe(FieldClass.PROMPTLABEL) && hostField.CantBe(FieldClass.INSTRUCTIONLABEL) && hostField.CantBe(FieldClass.APPLICATIONLABEL))))
					{
						break;
					}
					continue;
				}
				if (DEBUG_MENU)
				{
					DebugSingleton.Trace(LogCategory.RECOGNITION, "+++ Searched too far for menu entry prompts");
				}
				break;
			}
			if (DEBUG_MENU)
			{
				DebugSingleton.Trace(LogCategory.RECOGNITION, string.Format("+++ Searching for menu entry fields from field {0}", num));
			}
			while (IsValidIndex(num))
			{
				HostField entryField = m_Screen.Fields[num];
				// Past the 4-row window, the scan jumps to the next EXTENDED field; if there is
				// none, collection ends.
				if (entryField.Row > iRow + 4)
				{
					int i;
					for (i = num; IsValidIndex(i) && !m_Screen.Fields[i].Is(FieldClass.EXTENDED); i += m_RtlDirection)
					{
					}
					if (!IsValidIndex(i))
					{
						if (DEBUG_MENU)
						{
							DebugSingleton.Trace(LogCategory.RECOGNITION, "+++ Searched too far for menu entry prompts");
						}
						break;
					}
					num = i;
				}
				entryField = m_Screen.Fields[num];
				if (!entryField.IsZapped && !entryField.IsPadding(FieldClass.INPUT))
				{
					// The field must be unprotected, able to take at least one entry class, and
					// either unrecognised or already EXTENDED or COMMANDLABEL. The first field
					// that fails this ends the run.
					if (!entryField.IsProtected && (!entryField.CantBe(FieldClass.OPTIONENTRY) || !entryField.CantBe(FieldClass.APPLICATION) || !entryField.CantBe(FieldClass.APPLET) || !entryField.CantBe(FieldClass.NUMERICENTRY) || !entryField.CantBe(FieldClass.EXTENDED)) && (!entryField.IsRecognised || entryField.Is(FieldClass.EXTENDED) || entryField.Is(FieldClass.COMMANDLABEL)))
					{
						if (DEBUG_MENU)
						{
							DebugSingleton.Trace(LogCategory.RECOGNITION, string.Format("+++     Menu entry detected at field %{0}", iField));
						}
						if (entryField.Is(FieldClass.EXTENDED) && !entryField.IsAdded)
						{
							m_IsMenuKnown = true;
						}
						if (m_MenuEntry1 == -1)
						{
							m_MenuEntry1 = num;
						}
						m_MenuEntry2 = num;
					}
					else
					{
						break;
					}
				}
				num += m_RtlDirection;
			}
			return num;
		}

		/// <summary>
		/// Convenience form for callers that do not need the position after the number.
		/// </summary>
		private string GetMenuNumber(string text, bool bKnown)
		{
			int piIndex = 0;
			return GetMenuNumber(text, ref piIndex, bKnown);
		}

		/// <summary>
		/// Parses a leading menu number and returns it as a substring, setting piIndex to the first
		/// non-blank after its separator, or returns null. When bKnown is false the number must be
		/// 1 to 3 digits followed by '.', blank, '&gt;' or '-'. When bKnown is true any run of
		/// letters and digits is accepted with any separator. Example: "12. Print" gives "12" with
		/// piIndex 4, "1234 x" gives null, and "3=Exit" gives null.
		/// </summary>
		private string GetMenuNumber(string text, ref int piIndex, bool bKnown)
		{
			if (string.IsNullOrEmpty(text))
			{
				return null;
			}
			int num = StringHelper.FirstNonBlank(text);
			int numberStart = num;
			// An index at or past the end means the text is all blanks.
			if (num >= text.Length)
			{
				return null;
			}
			if (!bKnown)
			{
				if (!char.IsDigit(text[num]))
				{
					return null;
				}
				num++;
				if (num < text.Length && char.IsDigit(text[num]))
				{
					num++;
				}
				if (num < text.Length && char.IsDigit(text[num]))
				{
					num++;
				}
				// A fourth digit means this is not a menu number.
				if (num < text.Length && char.IsDigit(text[num]))
				{
					return null;
				}
			}
			else
			{
				while (num < text.Length)
				{
					if (!char.IsLetterOrDigit(text[num]))
					{
						break;
					}
					num++;
				}
			}
			int numberEnd = num;
			char c;
			if (num < text.Length && text[num] == '.')
			{
				num++;
				c = '.';
				// A digit straight after the dot reads as a decimal such as "1.5", so it is
				// rejected.
				if (num < text.Length && char.IsDigit(text[num]) && !bKnown)
				{
					return null;
				}
			}
			else
			{
				string separators = " >-=";
				if (num < text.Length && separators.IndexOf(text[num]) == -1 && !bKnown)
				{
					return null;
				}
				c = '\0';
				if (num < text.Length)
				{
					c = text[num];
				}
				if (c != 0)
				{
					num++;
				}
				// After blanks, one of '>', '-' or '=' may still act as the separator, as in "7 -
				// Exit".
				if (c == ' ')
				{
					num = StringHelper.FirstNonBlank(text, num);
					if (num >= text.Length)
					{
						c = '\0';
					}
					else
					{
						separators = ">-=";
						if (separators.IndexOf(text[num]) != -1)
						{
							c = text[num];
							num++;
						}
					}
				}
			}
			// Rejects a bare number with nothing after it ("12") and a doubled separator ("4--").
			if (!bKnown && c != ' ' && ((num >= text.Length && c == '\0') || (num < text.Length && c == text[num])))
			{
				return null;
			}
			m_IsMenuSuspect = false;
			// A number separated from its text only by blanks, as in "5 Edit", is accepted but
			// marked suspect.
			if (!bKnown && (c == ' ' || c == '\0'))
			{
				m_IsMenuSuspect = true;
			}
			if (!bKnown && c == '=')
			{
				return null;
			}
			// A digit right after the separator, as in "1-2", is rejected.
			if (num < text.Length && char.IsDigit(text[num]) && !bKnown)
			{
				return null;
			}
			piIndex = StringHelper.FirstNonBlank(text, num);
			return text.Substring(numberStart, numberEnd - numberStart);
		}

        /// <summary>
        /// Reads the menu text starting at piIndex. When bKnown is false, the text ends where a
        /// blank run is followed by 1 to 3 digits and then '.' or '-', that is, by another numbered
        /// entry on the same line. In that case piIndex is left at that separator; otherwise it is
        /// set to the end of the text. Example: "Print  2. Exit" from 0 gives "Print  " with
        /// trailing blanks kept and piIndex 8.
        /// </summary>
        private string GetMenuText(string text, ref int piIndex, bool bKnown) {
            int num = -1;
            int textStart = piIndex;
            int textEnd;
            for (textEnd = textStart; textEnd < text.Length; textEnd++) {
                if (!bKnown && text[textEnd] == ' ') {
                    textEnd = StringHelper.FirstNonBlank(text, textEnd);
                    if (textEnd >= text.Length) {
                        break;
                    }
                    if (char.IsDigit(text[textEnd])) {
                        num = textEnd + 1;
                        if (num < text.Length && char.IsDigit(text[num])) {
                            num++;
                        }

                        if (num < text.Length && char.IsDigit(text[num])) {
                            num++;
                        }

                        if (num < text.Length && (text[num] == '.' || text[num] == '-')) {
                            break;
                        }
                    }
                }
            }

            string menuText;
            // textEnd is below the length only after the loop broke on a following number.
            if (textEnd < text.Length) {
                menuText = text.Substring(textStart, textEnd - textStart);
                textEnd = num;
            }
            else {
                menuText = text.Substring(textStart);
            }

            // Unknown text must contain at least one letter; for text such as "---" it returns
            // null and leaves piIndex unchanged.
            if (!bKnown) {
                for (num = 0; num < menuText.Length && !char.IsLetter(menuText[num]); num++) {
                }

                if (num >= menuText.Length) {
                    return null;
                }
            }

            piIndex = textEnd;
            return menuText;
        }

		/// <summary>
		/// Finds the first APPLICATIONLABEL field, provided no COMMANDLABEL field comes before it,
		/// and makes the next unprotected non-padding field in reading order the command entry
		/// linked to that label. Unknown protected fields lying between them that were not added
		/// are zapped. Nothing changes when the first unprotected field there is already known.
		/// </summary>
		private void CheckCommandLine()
		{
			int i = 0;
			int num = -1;
			for (; i < m_Screen.FieldCount; i++)
			{
				HostField hostField = m_Screen.Fields[i];
				if (hostField.Class == FieldClass.COMMANDLABEL)
				{
					break;
				}
				if (hostField.Class == FieldClass.APPLICATIONLABEL)
				{
					num = i;
					break;
				}
			}
			// Neither class was found on the screen.
			if (i >= m_Screen.FieldCount)
			{
				return;
			}
			// A COMMANDLABEL came first, so the command line is already set.
			if (num == -1)
			{
				return;
			}
			for (i = num + m_RtlDirection; IsValidIndex(i); i += m_RtlDirection)
			{
				HostField candidate = m_Screen.Fields[i];
				if (candidate.IsZapped || candidate.IsPadding(FieldClass.INPUT))
				{
					continue;
				}
				if (candidate.Class == FieldClass.COMMANDLABEL)
				{
					break;
				}
				if (candidate.IsProtected)
				{
					if (!candidate.IsKnown && !candidate.IsAdded)
					{
						candidate.zap();
					}
					continue;
				}
				if ((candidate.Flags & FieldFlags.KNOWN) == FieldFlags.KNOWN && candidate.Class != FieldClass.COMMANDLABEL)
				{
					return;
				}
				break;
			}
			// The walk ran off the field list, so there is no entry to bind.
			if (IsValidIndex(i))
			{
				HostField labelField = m_Screen.Fields[num];
				HostField entryField = m_Screen.Fields[i];
				labelField.Type = FieldType.Label;
				labelField.Flags |= FieldFlags.GROUP | FieldFlags.SECTION | FieldFlags.KNOWN;
				entryField.Link = labelField;
				entryField.Class = FieldClass.COMMANDLABEL;
				// The entry becomes a TextBox when command-entry recognition is off or the entry
				// is taller than the combo limit; otherwise it becomes a one-line CommandEntry.
				if (!m_Screen.RecogniseCommandEntry)
				{
					entryField.Type = FieldType.TextBox;
				}
				else if (entryField.AlignHeight > m_SidRepository.ComboFields.MaxLinesInCommandCombo)
				{
					entryField.Type = FieldType.TextBox;
				}
				else
				{
					entryField.Type = FieldType.CommandEntry;
					entryField.m_iAlignHeight = 1;
				}
				entryField.Flags |= FieldFlags.KNOWN;
				// When the entry sits on a different row from its label, its left edge moves back
				// to the label's column and its width grows by the same amount. Example: label
				// column 2 and entry column 10 give entry column 2 with width +8.
				if (entryField.AlignRow != labelField.AlignRow)
				{
					int widening = Math.Max(0, entryField.AlignColumn - labelField.AlignColumn);
					entryField.m_iAlignCol -= widening;
					entryField.m_iAlignWidth += widening;
				}
			}
		}

		/// <summary>
		/// Only in graphical recognition, finds static label fields whose text starts with a short
		/// key and a separator. The key is one or two upper-case letters or digits, or one of
		/// "/\*?#"; the separator is '=', '-' or ". ". Such a field becomes a NUMERIClABEL. The
		/// screen is asked to split the field where the next key with the same separator starts,
		/// and after its leading blanks. Example: "F3=Exit  F12=Cancel" has key "F3" and separator
		/// '='.
		/// </summary>
		private void CheckOptions()
		{
			if (!HostScreen.IsGraphicalRecogition(m_Screen))
			{
				return;
			}
			if (FULLDUMP)
			{
				DebugSingleton.Trace(LogCategory.RECOGNITION, ">>> Recognising options");
			}
			for (int i = 0; i < m_Screen.FieldCount; i++)
			{
				HostField hostField = m_Screen.Fields[i];
				if (hostField.IsZapped || !hostField.HasText || (!IsStatic(hostField, FieldClass.NUMERIClABEL) && !IsStatic(hostField, FieldClass.ZAPPEDINPUTLABEL) && !IsStatic(hostField, FieldClass.HIDDENINPUTLABEL)))
				{
					continue;
				}
				string textRtl = hostField.TextRtl;
				int num = StringHelper.FirstNonBlank(textRtl);
				if (num >= textRtl.Length)
				{
					continue;
				}
				if (char.IsUpper(textRtl[num]))
				{
					num++;
					if (num < textRtl.Length && (char.IsUpper(textRtl[num]) || char.IsDigit(textRtl[num])))
					{
						num++;
					}
				}
				else if (char.IsDigit(textRtl[num]))
				{
					num++;
					if (num < textRtl.Length && (char.IsDigit(textRtl[num]) || char.IsUpper(textRtl[num])))
					{
						num++;
					}
				}
				else if ("/\\*?#".IndexOf(textRtl[num]) == -1)
				{
					continue;
				}
				else
				{
					num++;
				}
				if (num >= textRtl.Length)
				{
					continue;
				}
				if (textRtl[num] != '=' && textRtl[num] != '-' && (textRtl[num] != '.' || num >= textRtl.Length - 1 || textRtl[num + 1] != ' '))
				{
					continue;
				}
				char c = textRtl[num];
				int optionStart = StringHelper.FirstNonBlank(textRtl, num + 1);
				if (optionStart < textRtl.Length)
				{
					if (!hostField.IsRecognised)
					{
						hostField.Class = FieldClass.NUMERIClABEL;
					}
					// When the nearest real field before this one is also an option label, both
					// are marked KNOWN, since neighbouring option labels confirm each other.
					for (int iPrev = i - m_RtlDirection; IsValidIndex(iPrev); iPrev -= m_RtlDirection)
					{
						HostField prevField = m_Screen.Fields[iPrev];
						if (!prevField.IsPadding() && !prevField.IsZapped)
						{
							if (!prevField.Is(FieldClass.NUMERIClABEL))
							{
								break;
							}
							hostField.Flags |= FieldFlags.KNOWN;
							prevField.Flags |= FieldFlags.KNOWN;
							break;
						}
					}
					// Looks for the next key from the first blank after the first option's text.
					// Positions below 4 are stepped over one at a time.
					optionStart = textRtl.IndexOf(' ', optionStart);
					while (optionStart != -1 && optionStart < textRtl.Length)
					{
						if (optionStart < 4)
						{
							optionStart++;
							continue;
						}
						int keyEnd = (optionStart = StringHelper.FirstNonBlank(textRtl, optionStart));
						if (keyEnd >= textRtl.Length)
						{
							break;
						}
						if (char.IsUpper(textRtl[keyEnd]))
						{
							keyEnd++;
							if (keyEnd < textRtl.Length && (char.IsUpper(textRtl[keyEnd]) || char.IsDigit(textRtl[keyEnd])))
							{
								keyEnd++;
							}
						}
						else if (char.IsDigit(textRtl[keyEnd]))
						{
							keyEnd++;
							if (keyEnd < textRtl.Length && char.IsDigit(textRtl[keyEnd]))
							{
								keyEnd++;
							}
						}
						else
						{
							if ("/\\*?#".IndexOf(textRtl[keyEnd]) == -1)
							{
								optionStart = textRtl.IndexOf(' ', optionStart);
								continue;
							}
							keyEnd++;
						}
						// The key must be followed by the same separator as the first option.
						if (keyEnd == -1 || keyEnd >= textRtl.Length || textRtl[keyEnd] != c)
						{
							optionStart = textRtl.IndexOf(' ', optionStart);
							continue;
						}
						// For '.' a key starting with an upper-case letter after a single blank,
						// such as a sentence end, is passed over. A key after two blanks, or one
						// that does not start with an upper-case letter, ends the search. Example:
						// "1. Add  2. Change" splits at 8.
						if (c != '.' || !char.IsUpper(textRtl[optionStart]) || optionStart <= 1 || (textRtl[optionStart - 1] == ' ' && textRtl[optionStart - 2] == ' '))
						{
							break;
						}
						optionStart = keyEnd + 1;
					}
					if (optionStart != -1 && optionStart < textRtl.Length)
					{
						// On right-to-left screens the text offset is converted to a column
						// counted from the other end of the field.
						int optionColumn = ((!m_Screen.IsRightToLeft) ? optionStart : (hostField.Length - optionStart));
						m_Screen.SplitField(hostField, optionColumn);
					}
					// Leading blanks are split off as well, and the field falls back to UNKNOWN
					// unless it is already identified.
					num = StringHelper.FirstNonBlank(textRtl);
					if (num > 0)
					{
						int textColumn = ((!m_Screen.IsRightToLeft) ? num : (hostField.Length - num));
						m_Screen.SplitField(hostField, textColumn);
						if (!hostField.IsIdentified)
						{
							hostField.Class = FieldClass.UNKNOWN;
							hostField.Flags &= ~FieldFlags.KNOWN;
						}
					}
				}
			}
			// Run once after the whole loop, not after each split.
			m_Screen.ResetRows();
			m_Screen.ApplyTempProps();
		}

		/// <summary>
		/// Sets IsOS400Panel when row 1 carries a fixed pattern. Cells 1, 3, 10 and 12 must have
		/// the 0x100000 bit set, and cells 2 and 11 must be blank. Cells 4 to 9 must be blank
		/// without that bit. Each of cells 4 to 9 whose 0x40000000 bit is clear sets one bit of b,
		/// from bit 0 for cell 4 upward. Example: cells 4 and 6 clear give b = 0x05.
		/// </summary>
		private void CheckOS400Screen()
		{
			byte b = 0;
			if (FULLDUMP)
			{
				DebugSingleton.Trace(LogCategory.RECOGNITION, ">>> Recognising OS/400 screen");
			}
			if ((m_Screen.Cell(1, 1) & 0x100000u) == 0)
			{
				return;
			}
			if ((m_Screen.Cell(1, 3) & 0x100000u) == 0)
			{
				return;
			}
			if ((m_Screen.Cell(1, 10) & 0x100000u) == 0)
			{
				return;
			}
			if ((m_Screen.Cell(1, 12) & 0x100000u) == 0)
			{
				return;
			}
			if (HostHelper.PS_DBCHAR(m_Screen.Cell(1, 2)) != ' ')
			{
				return;
			}
			if (HostHelper.PS_DBCHAR(m_Screen.Cell(1, 11)) != ' ')
			{
				return;
			}
			for (int i = 0; i < 6; i++)
			{
				uint num = m_Screen.Cell(1, 4 + i);
				if ((num & 0x100000u) == 1048576)
				{
					return;
				}
				if (HostHelper.PS_DBCHAR(num) != ' ')
				{
					return;
				}
				if ((num & 0x40000000u) != 1073741824)
				{
					b = (byte)(b | (1 << i));
				}
			}
			// A code with no bits set is not accepted.
			if (b == 0 || b == byte.MaxValue)
			{
				return;
			}
			if (FULLDUMP)
			{
				DebugSingleton.Trace(LogCategory.RECOGNITION, $"    OS/400 screen detected: Encoded ID={b:X2}");
			}
			m_Screen.IsOS400Panel = true;
		}

		/// <summary>
		/// For each row, trims TEXT-class fields off both ends to find the first and last other
		/// fields, then zaps padding at the row edges. A leading padding field is zapped at column
		/// 0 when another field follows it, or when it lies at or just inside a window that does
		/// not start at column 0. A trailing padding field is zapped when it ends exactly on the
		/// window's right edge. Example: window column 0 and width 80 mean a padding field at
		/// columns 70 to 79 is zapped.
		/// </summary>
		private void CheckPadding1()
		{
			if (FULLDUMP)
			{
				DebugSingleton.Trace(LogCategory.RECOGNITION, ">>> Recognising padding fields (1st)");
			}
			for (int i = 0; i < m_Screen.LogicalRows; i++)
			{
				if (m_Screen.RowCount(i) == 0)
				{
					continue;
				}
				int iFirst = m_Screen.RowFirst(i);
				int iLast = m_Screen.RowLast(i);
				// Moves iFirst past leading TEXT fields; once it stops, moves iLast back past
				// trailing ones, and ends when both ends hold non-text fields.
				while (iFirst <= iLast)
				{
					HostField hostField = m_Screen.Fields[iFirst];
					if (hostField.Is(FieldClass.TEXT))
					{
						iFirst++;
						continue;
					}
					HostField lastCandidate = m_Screen.Fields[iLast];
					if (!lastCandidate.Is(FieldClass.TEXT))
					{
						break;
					}
					iLast--;
				}
				if (iFirst > iLast)
				{
					continue;
				}
				HostField firstField = m_Screen.Fields[iFirst];
				if (firstField.IsPadding())
				{
					if (iFirst < iLast && firstField.Column == 0)
					{
						firstField.zap();
					}
					if (m_Screen.WindowColumn > 0 && firstField.Column <= m_Screen.WindowColumn + 1)
					{
						firstField.zap();
					}
				}
				HostField lastField = m_Screen.Fields[iLast];
				// A one-cell field two columns left of the window's right edge is left as it is.
				if (lastField.Length != 1 || lastField.Column != m_Screen.WindowColumn + m_Screen.WindowWidth - 2)
				{
					bool flag = lastField.Column + lastField.Length == m_Screen.WindowColumn + m_Screen.WindowWidth;
					if (lastField.IsPadding() && flag)
					{
						lastField.zap();
					}
				}
			}
		}

		/// <summary>
		/// Zaps padding at the first and last field of every non-empty row, with no trimming of
		/// text fields and no window checks.
		/// </summary>
		private void CheckPadding2()
		{
			if (FULLDUMP)
			{
				DebugSingleton.Trace(LogCategory.RECOGNITION, ">>> Recognising padding fields (2nd)");
			}
			for (int i = 0; i < m_Screen.LogicalRows; i++)
			{
				if (m_Screen.RowCount(i) != 0)
				{
					int index = m_Screen.RowFirst(i);
					int lastIndex = m_Screen.RowLast(i);
					HostField hostField = m_Screen.Fields[index];
					if (hostField.IsPadding())
					{
						hostField.zap();
					}
					hostField = m_Screen.Fields[lastIndex];
					if (hostField.IsPadding())
					{
						hostField.zap();
					}
				}
			}
		}

		/// <summary>
		/// Only with RecogniseExIgnoreUnwritten, turns original, protected, unknown, empty fields
		/// whose every cell has the 0x80000000 bit into known STANDARD NotAControl fields and zaps
		/// them. A zero-length field passes the cell test without any cells being read.
		/// </summary>
		private void CheckUnwrittenFields()
		{
			if (!m_Screen.RecogniseExIgnoreUnwritten)
			{
				return;
			}
			for (int i = 0; i < m_Screen.FieldCount; i++)
			{
				HostField hostField = m_Screen.Fields[i];
				if ((hostField.Flags & FieldFlags.ORIGINAL) != FieldFlags.ORIGINAL || !hostField.IsProtected || hostField.Class != FieldClass.UNKNOWN || hostField.HasText)
				{
					continue;
				}
				// Linear cell index; for example row 2, column 5 on an 80-column screen gives 165.
				int integer = hostField.Row * m_Screen.PSColumns + hostField.Column;
				int j = 0;
				for (; j < hostField.Length; j++)
				{
					if ((m_Screen.Cell(integer + j) & 0x80000000u) == 0)
					{
						break;
					}
				}
				if (j >= hostField.Length)
				{
					hostField.Class = FieldClass.STANDARD;
					hostField.Type = FieldType.NotAControl;
					hostField.Flags |= FieldFlags.KNOWN;
					hostField.zap();
				}
			}
		}

		/// <summary>
		/// Yields cell indexes down the left column from Top to Bottom, corners included. Example:
		/// Left 10, Top 5, Bottom 12 on 80 columns yields 410, 490, up to 970, eight cells.
		/// </summary>
		private IEnumerable<int> LeftLine(Rectangle rectangle)
		{
			int integer = rectangle.Top * m_Screen.PSColumns + rectangle.Left;
			while (integer <= rectangle.Bottom * m_Screen.PSColumns + rectangle.Left) {
				yield return integer;
				integer += m_Screen.PSColumns;
			}
		}

		/// <summary>
		/// Same as LeftLine but down the Right column, corners included.
		/// </summary>
		private IEnumerable<int> RightLine(Rectangle rectangle)
		{
			int integer = rectangle.Top * m_Screen.PSColumns + rectangle.Right;
			while (integer <= rectangle.Bottom * m_Screen.PSColumns + rectangle.Right) {
				yield return integer;
				integer += m_Screen.PSColumns;
			}
		}

		/// <summary>
		/// Yields the top row strictly between Left and Right, corners excluded; Left 10 and Right
		/// 30 on row 5 yield 411 to 429.
		/// </summary>
		private IEnumerable<int> TopLine(Rectangle rectangle)
		{
			for (int integer = rectangle.Top * m_Screen.PSColumns + rectangle.Left + 1; integer < rectangle.Top * m_Screen.PSColumns + rectangle.Right; integer++)
			{
				yield return integer;
			}
		}

		/// <summary>
		/// Same as TopLine on the Bottom row.
		/// </summary>
		private IEnumerable<int> BottomLine(Rectangle rectangle)
		{
			for (int integer = rectangle.Bottom * m_Screen.PSColumns + rectangle.Left + 1; integer < rectangle.Bottom * m_Screen.PSColumns + rectangle.Right; integer++)
			{
				yield return integer;
			}
		}

		/// <summary>
		/// True when any listed cell holds a character that is neither a control character nor a
		/// blank. It reads m_pCell, so it must run between CacheCells and FreeCells.
		/// </summary>
		private bool IsPrintable(IEnumerable<int> cellRange)
		{
			foreach (int item in cellRange)
			{
				if (!char.IsControl(HostHelper.PS_CHAR(m_pCell[item])) && HostHelper.PS_CHAR(m_pCell[item]) != ' ')
				{
					return true;
				}
			}
			return false;
		}

		private bool CheckPopupWindows()
		{
			CacheCells();
			// The finally block frees the cached cells on every return path.
			try
			{
				// Cleared first so the flag reflects only this call's outcome.
				m_Screen.RemoveFlag(ScreenFlags.NEW_WINDOW);
				if (m_Screen.OA.Window != null)
				{
					m_Screen.m_PopupBorder = new Rectangle(m_Screen.WindowColumn, m_Screen.WindowRow, m_Screen.WindowWidth, m_Screen.WindowHeight);
					m_Screen.AddFlag(ScreenFlags.NEW_WINDOW);
					MarkPopupArea();
					return true;
				}
				if (MatchExistingScreen())
				{
					return true;
				}
				Rectangle rectangle;
				IBorder border = FindPopup(out rectangle);
				if (border != null)
				{
					BorderLocation borderLocation = new BorderLocation(border, rectangle);
					m_Screen.m_BorderLocations.Add(border, borderLocation);
					m_Screen.WindowRow = rectangle.Top;
					// Rectangle widths here are right minus left, so adding 1 gives a cell count;
					// Left 10 and Right 30 give WindowWidth 21.
					m_Screen.WindowHeight = rectangle.Height + 1;
					m_Screen.WindowColumn = rectangle.Left;
					m_Screen.WindowWidth = rectangle.Width + 1;
					m_Screen.m_PopupBorder = new Rectangle(m_Screen.WindowColumn, m_Screen.WindowRow, m_Screen.WindowWidth, m_Screen.WindowHeight);
					// An edge is dropped from the window when the border style has a character for
					// that side (indexes 3, 4, 1 and 6 for left, right, top and bottom) or when
					// its cells show nothing printable. Example: column 10 and width 21 become
					// column 11 and width 19 when both sides are dropped.
					if (border.Characters[3] != ' ')
					{
						m_Screen.WindowColumn++;
						m_Screen.WindowWidth--;
					}
					else if (!IsPrintable(LeftLine(rectangle)))
					{
						m_Screen.WindowColumn++;
						m_Screen.WindowWidth--;
					}
					if (border.Characters[4] != ' ')
					{
						m_Screen.WindowWidth--;
					}
					else if (!IsPrintable(RightLine(rectangle)))
					{
						m_Screen.WindowWidth--;
					}
					if (border.Characters[1] != ' ')
					{
						m_Screen.WindowRow++;
						m_Screen.WindowHeight--;
					}
					else if (!IsPrintable(TopLine(rectangle)))
					{
						m_Screen.WindowRow++;
						m_Screen.WindowHeight--;
					}
					if (border.Characters[6] != ' ')
					{
						m_Screen.WindowHeight--;
					}
					else if (!IsPrintable(BottomLine(rectangle)))
					{
						m_Screen.WindowHeight--;
					}
					m_Screen.AddFlag(ScreenFlags.NEW_WINDOW);
					MarkPopupArea();
                    return true;
                }
			}
			finally
			{
				FreeCells();
			}
			return false;
		}

		/// <summary>
		/// Outside design mode and with a screen history, copies the window bounds of an earlier
		/// screen whose popup still fits the current screen.
		/// </summary>
		private bool MatchExistingScreen()
		{
			if (!m_Screen.IsDesignMode && m_HostScreenHistory.Any())
			{
				HostScreen hostScreen = FindPopupScreen();
				if (hostScreen != null)
				{
					m_Screen.WindowColumn = hostScreen.WindowColumn;
					m_Screen.WindowWidth = hostScreen.WindowWidth;
					m_Screen.WindowRow = hostScreen.WindowRow;
					m_Screen.WindowHeight = hostScreen.WindowHeight;
					m_Screen.AddFlag(ScreenFlags.NEW_WINDOW);
					MarkPopupArea();
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns the first history screen whose window, taken with inclusive right and bottom
		/// edges, passes the cursor check and compares at or below 0 with the current screen over
		/// that area. Its window must also overlap whatever changed against the top-of-history
		/// screen, unless nothing changed at all. Returns null when no history screen qualifies.
		/// </summary>
		private HostScreen FindPopupScreen()
		{
			foreach (HostScreen item in m_HostScreenHistory)
			{
				Rectangle rectangle = new Rectangle(item.WindowColumn, item.WindowRow, item.WindowWidth - 1, item.WindowHeight - 1);
				if (VerifyPopup(item, rectangle, bCheckExisting: false) && m_Screen.ComparePS(item, rectangle) <= 0)
				{
					Rectangle changedArea = m_Screen.DeltaPS(m_HostScreenHistory.ScreenAtTop);
					if (changedArea.IsEmpty)
					{
						return item;
					}
					changedArea.Intersect(rectangle);
					if (!changedArea.IsEmpty)
					{
						return item;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Searches repeatedly inside the last rectangle found, so the innermost nested popup is
		/// kept. When a new match and the kept one both report match code 1 and share left and
		/// right edges, the kept border and rectangle stay, though the search still narrows into
		/// the new rectangle.
		/// </summary>
		private IBorder FindPopup(out Rectangle borderRectangle)
		{
			IBorder result = null;
			IBorder border = null;
			int piMatch = -1;
			int num = -1;
			bool isCascading = false;
			borderRectangle = default(Rectangle);
			Rectangle rectangle = new Rectangle(0, 0, m_Screen.LogicalColumns - 1, m_Screen.LogicalRows - 1);
			isCascading = false;
			while ((border = FindPopup(ref rectangle, isCascading, ref num)) != null)
			{
				if (num != 1 || piMatch != 1 || borderRectangle.Left != rectangle.Left || borderRectangle.Right != rectangle.Right)
				{
					result = border;
					piMatch = num;
					borderRectangle = rectangle;
					isCascading = true;
				}
			}
			return result;
		}

		/// <summary>
		/// Tries every top-left corner that leaves room for at least 3 rows and MINWIDTH columns,
		/// and every border style at each corner. FindBorder returns -1 for no border, or else a
		/// match code with candidate grown to the border's extent. Example: Bottom 23 makes 21 the
		/// last row tried.
		/// </summary>
		private IBorder FindPopup(ref Rectangle rectangle, bool isCascading, ref int piMatch)
		{
			for (int i = rectangle.Top; i <= rectangle.Bottom - 3 + 1; i++)
			{
				for (int j = rectangle.Left; j <= rectangle.Right - MINWIDTH + 1; j++)
				{
					IBorder[] borders = m_Borders;
					foreach (IBorder border in borders)
					{
						Rectangle candidate = new Rectangle(j, i, 0, 0);
						int num = FindBorder(border, ref candidate);
						if (num == -1)
						{
							continue;
						}
						Rectangle clipped = candidate;
						clipped.Intersect(rectangle);
						// While cascading, a candidate that clips to the current rectangle, that
						// is one covering it entirely, is skipped so the enclosing popup is not
						// found again.
						if (isCascading && clipped == rectangle)
						{
							if (DEBUG_BORDERS)
							{
								DebugSingleton.Trace(LogCategory.RECOGNITION, "+++ But same as last rectangle");
							}
						}
						else if (VerifyPopup(m_Screen, candidate, bCheckExisting: true))
						{
							rectangle = candidate;
							piMatch = num;
							if (DEBUG_BORDERS)
							{
								DebugSingleton.Trace(LogCategory.RECOGNITION, $"+++ Popup found at {candidate.Left},{candidate.Top} to {candidate.Right},{candidate.Bottom}");
							}
							return border;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Rejects the area when the home cursor cell lacks the 0x400000 bit and the home position
		/// lies outside the inclusive rectangle. The position splits into a row of pos / PSColumns
		/// and a column of pos % PSColumns; for example 805 on 80 columns is row 10, column 5. The
		/// cursor test reads m_Screen; the screen argument is used for the null check and the
		/// existing-screens check.
		/// </summary>
		private bool VerifyPopup(HostScreen screen, Rectangle borderRectangle, bool bCheckExisting)
		{
			if (screen == null)
			{
				return false;
			}
			if ((m_Screen.Cell(m_Screen.HomeCursorPosition) & 0x400000u) != 4194304 && ((m_Screen.HomeCursorPosition % m_Screen.PSColumns < borderRectangle.Left || m_Screen.HomeCursorPosition % m_Screen.PSColumns > borderRectangle.Right || m_Screen.HomeCursorPosition / m_Screen.PSColumns < borderRectangle.Top || m_Screen.HomeCursorPosition / m_Screen.PSColumns > borderRectangle.Bottom)))
			{
				if (DEBUG_BORDERS)
				{
					DebugSingleton.Trace(LogCategory.RECOGNITION, "+++ But cursor is outside this area");
				}
				return false;
			}
			return !bCheckExisting || VerifyPopupAgainstExistingScreens(screen, borderRectangle);
		}
	}
}
