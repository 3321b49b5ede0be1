using System;
using System.Collections.Generic;
using ixrinia.Communications;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;

namespace ixrinia.Recognition
{
    /// <summary>
    /// Function key fields, menu items, subfile creation, and the field level passes: prompts with
    /// their fields, prompt buttons, choice lists and the final field types.
    /// </summary>
    public partial class RecognitionEngine
    {
        /// <summary>
        /// Marks a field found as a menu item while CheckWholeMenu searches; the search clears it
        /// again on every field first.
        /// </summary>
        private const uint MenuOptionFlag = FF.SPECIAL1;

        #region Function keys

        /// <summary>
        /// One key found in the text of a field: its place in the text, its key code and its
        /// description.
        /// </summary>
        private struct FunctionKeyText
        {
            public int Start;
            public int End;
            public int Key;
            public string Description;
            public HostField DescriptionField;
        }

        /// <summary>
        /// Reads the field as a list of keys such as "F3=Exit   F12=Cancel", "CMD3=Exit  12=Cancel",
        /// "Enter=Continue" or "Exit F3", and returns how many keys it holds (0 when it does not
        /// start with a key). With bConvert each key becomes a field of its own: class Button,
        /// type FunctionKey, with the key code, the description as text and the host text as
        /// initial text. A gap of blanks before text that is no key ends the keys; that text is
        /// split off and left alone. A key written with the CMD prefix lets the keys after it on
        /// the row go without a prefix (pbPrefixRequired is cleared).
        /// </summary>
        private int CheckFunctionKeyField(int iField, ref bool pbPrefixRequired, bool bConvert)
        {
            HostField field = m_Screen.Fields[iField];

            if (field.IsZapped || !field.HasText || field.Text.Trim().Length == 0)
                return 0;

            bool prefixRequired = pbPrefixRequired;
            string text = field.Text;
            List<FunctionKeyText> keys = ParseFunctionKeys(iField, text, ref prefixRequired, out int rest);

            if (keys.Count == 0)
            {
                // A key number written after its description: "Exit F3".
                string moved = PositionKeyNumberAtStart(text.Trim());

                if (moved != text.Trim())
                {
                    bool movedPrefix = prefixRequired;
                    keys = ParseFunctionKeys(iField, moved, ref movedPrefix, out int movedRest);

                    if (keys.Count != 1 || movedRest < moved.Length)
                        return 0;

                    // The whole field is the one key.
                    FunctionKeyText whole = keys[0];
                    whole.Start = StringHelper.FirstNonBlank(text);
                    whole.End = text.Length;
                    keys[0] = whole;
                    rest = text.Length;
                }
            }

            if (DEBUG_FNCKEY)
                DebugSingleton.Trace(LogCategory.RecognitionEngine, string.Format("+++ Field {0} holds {1} function key(s)", iField, keys.Count));

            if (keys.Count == 0 || !bConvert)
                return keys.Count;

            pbPrefixRequired = prefixRequired;

            // Text after the last key stays as it is, in a field of its own.
            if (rest < text.Length)
            {
                HostField tail = m_Screen.SplitField(field, rest);
                if (tail != null)
                    tail.Flags |= FieldFlags.DONE;
            }

            // Split from the last key back, so the field keeps the text in front of each key.
            for (int k = keys.Count - 1; k >= 0; k--)
            {
                FunctionKeyText fk = keys[k];
                HostField key = fk.Start > 0 ? m_Screen.SplitField(field, fk.Start) : field;

                if (key == null)
                    key = field;

                key.InitialText = text.Substring(fk.Start, Math.Min(fk.End, text.Length) - fk.Start).TrimEnd();
                key.Text = fk.Description;
                key.Class = FieldClass.Button;
                key.Type = FieldType.FunctionKey;
                key.Key = fk.Key;
                key.Flags |= FieldFlags.KNOWN | FieldFlags.DONE;

                // The description stood in the next field: the key takes its place too.
                if (fk.DescriptionField != null)
                {
                    HostField desc = fk.DescriptionField;
                    key.Length = desc.Column + desc.Length - key.Column;
                    key.Width = key.AlignWidth = key.AlignLength = key.Length;
                    desc.zap();
                    desc.Flags |= FieldFlags.DONE;
                }
            }

            // Blanks in front of the first key.
            if (keys[0].Start > 0 && field.Class != FieldClass.Button)
            {
                field.zap();
                field.Flags |= FieldFlags.DONE;
            }

            m_Screen.ResetRows();

            return keys.Count;
        }

        /// <summary>
        /// Reads the keys from the start of text. rest is where the text stops being keys.
        /// </summary>
        private List<FunctionKeyText> ParseFunctionKeys(int iField, string text, ref bool prefixRequired, out int rest)
        {
            var keys = new List<FunctionKeyText>();
            int pos = StringHelper.FirstNonBlank(text);
            rest = pos;

            while (pos < text.Length)
            {
                if (!ParseFunctionKey(text, pos, prefixRequired, out int keyEnd, out int key, out bool cmdPrefix))
                    break;

                if (cmdPrefix)
                    prefixRequired = false;

                int d = StringHelper.FirstNonBlank(text, keyEnd);
                if (d < text.Length && "=-:".IndexOf(text[d]) >= 0)
                    d = StringHelper.FirstNonBlank(text, d + 1);

                // The description runs to the next key, which always follows a blank. A gap of
                // two or more blanks before text that is no key ends the keys.
                int e = d;
                bool stop = false;
                while (e < text.Length)
                {
                    if (text[e] != ' ')
                    {
                        e++;
                        continue;
                    }

                    int n = StringHelper.FirstNonBlank(text, e);
                    if (n >= text.Length)
                    {
                        e = text.Length;
                        break;
                    }

                    if (ParseFunctionKey(text, n, prefixRequired, out int _, out int _, out bool _))
                    {
                        e = n;
                        break;
                    }

                    if (n - e >= 2)
                    {
                        stop = true;
                        break;
                    }

                    e = n;
                }

                string desc = text.Substring(d, e - d).Trim();
                HostField descField = null;

                // "F3=" alone: the description is the next field on the row.
                if (desc.Length == 0 && e >= text.Length)
                {
                    int next = NextNonZapped(m_Screen, iField + 1, -1);
                    if (next != -1)
                    {
                        HostField nf = m_Screen.Fields[next];
                        if (nf.Row == m_Screen.Fields[iField].Row && nf.IsProtected && nf.HasText &&
                            !ParseFunctionKey(nf.Text, StringHelper.FirstNonBlank(nf.Text), prefixRequired, out int _, out int _, out bool _))
                        {
                            desc = nf.Text.Trim();
                            descField = nf;
                        }
                    }
                }

                if (!CheckFunctionKeyDesc(ref desc))
                    break;

                keys.Add(new FunctionKeyText
                {
                    Start = pos,
                    End = e,
                    Key = key,
                    Description = desc,
                    DescriptionField = descField,
                });

                pos = StringHelper.FirstNonBlank(text, e);
                rest = pos;

                if (stop)
                    break;
            }

            if (keys.Count > 0 && pos >= text.Length)
                rest = text.Length;

            return keys;
        }

        /// <summary>
        /// Reads one key at pos: F1 to F24 with the prefix F, PF or CMD; a bare number 1 to 24
        /// followed by "=" or "-" when no prefix is required; or a special key ("Enter", "Help"...)
        /// followed by "=", "-" or ":".
        /// </summary>
        private bool ParseFunctionKey(string text, int pos, bool prefixRequired, out int keyEnd, out int key, out bool cmdPrefix)
        {
            keyEnd = pos;
            key = 0;
            cmdPrefix = false;

            if (pos >= text.Length)
                return false;

            string rest = text.Substring(pos);
            int len = 0;
            bool cmd = false;
            int d = pos;
            bool prefix = CheckFunctionKey(rest, ref len, ref cmd);

            if (prefix || !prefixRequired)
            {
                if (prefix)
                {
                    d = pos + len;
                    if (cmd)
                        d = StringHelper.FirstNonBlank(text, d);
                }

                int number = 0;
                int digits = 0;
                while (d < text.Length && digits < 2 && char.IsDigit(text[d]))
                {
                    number = number * 10 + (text[d] - '0');
                    d++;
                    digits++;
                }

                bool ends = d >= text.Length || !char.IsLetterOrDigit(text[d]);
                // Without a prefix only "12=..." or "12-..." counts, not any number.
                if (!prefix && (d >= text.Length || (text[d] != '=' && text[d] != '-')))
                    ends = false;

                if (digits > 0 && number >= 1 && number <= 24 && ends)
                {
                    keyEnd = d;
                    key = (int)VirtualKey.F1 + number - 1;
                    cmdPrefix = cmd;
                    return true;
                }
            }

            int specialLength = 0;
            int specialKey = 0;
            if (CheckSpecialKey(rest, ref specialLength, ref specialKey))
            {
                int sep = StringHelper.FirstNonBlank(text, pos + specialLength);
                if ((pos + specialLength >= text.Length || !char.IsLetterOrDigit(text[pos + specialLength])) &&
                    sep < text.Length && "=-:".IndexOf(text[sep]) >= 0)
                {
                    keyEnd = pos + specialLength;
                    key = specialKey;
                    return true;
                }
            }

            return false;
        }

        #endregion

        #region Menus

        /// <summary>
        /// Checks the field at iField for a menu item ("1. Edit", "12 Print", or a known menu item)
        /// and counts it. Returns the next field to look at, iField when the field is no menu item,
        /// or -1 when the menu is not clear (a number seen twice, too many items). An item holding
        /// a second item ("1. Edit  2. Copy") is split so the next call finds the second one.
        /// </summary>
        private int CheckMenuItem(int iField, int iRow)
        {
            if (!IsValidIndex(iField))
                return iField;

            HostField field = m_Screen.Fields[iField];

            if (field.Row != iRow || field.IsZapped || !IsMenuItem(field))
                return iField;

            bool bKnown = field.Is(FieldClass.MenuItem) && field.IsKnown;
            string text = field.TextRtl;
            int index = 0;
            string number;
            string desc;

            if (field.Is(FieldClass.MenuItem) && !string.IsNullOrEmpty(field.ChoiceValues))
            {
                number = field.ChoiceValues;
                desc = text;
                index = text.Length;
            }
            else
            {
                number = GetMenuNumber(text, ref index, bKnown);
                if (number == null)
                    return iField;

                desc = index < text.Length ? GetMenuText(text, ref index, bKnown) : string.Empty;
                if (desc == null)
                    return iField;
            }

            if (m_MenuItemCount >= MAXMENUS)
                return -1;

            int value;
            bool numeric = int.TryParse(number.Trim(), out value);

            // The same number twice is a numbered list, not one menu.
            if (numeric)
            {
                for (int k = 0; k < m_MenuItemCount; k++)
                {
                    if (m_MenuNumbers[k] == value && m_MenuFields[k] != iField)
                    {
                        if (DEBUG_MENU)
                            DebugSingleton.Trace(LogCategory.Screen, string.Format("+++ Menu number {0} seen twice", value));
                        return -1;
                    }
                }
            }

            int next = iField + m_RtlDirection;

            if (string.IsNullOrWhiteSpace(desc))
            {
                // The number stands alone ("5."): its text is the next field on the row.
                int j = next;
                while (IsValidIndex(j) && m_Screen.Fields[j].Row == iRow &&
                    (m_Screen.Fields[j].IsZapped || m_Screen.Fields[j].IsPadding(FieldClass.MenuItem)))
                    j += m_RtlDirection;

                if (!IsValidIndex(j) || m_Screen.Fields[j].Row != iRow || !IsMenuText(m_Screen.Fields[j]))
                    return iField;

                next = j + m_RtlDirection;
            }
            else if (index < text.Length && !m_Screen.IsRightToLeft)
            {
                // A second item in the same field: GetMenuText stopped after its number.
                int second = index;
                while (second > 0 && char.IsDigit(text[second - 1]))
                    second--;
                if (m_Screen.SplitField(field, second) != null)
                    next = iField + 1;
            }

            m_MenuFields[m_MenuItemCount] = iField;
            m_MenuNumbers[m_MenuItemCount] = numeric ? value : 0;
            m_MenuItemCount++;
            field.Flags |= MenuOptionFlag;

            if (DEBUG_MENU)
                DebugSingleton.Trace(LogCategory.Screen, string.Format("+++     Menu item {0} at field {1}", number, iField));

            return next;
        }

        /// <summary>
        /// Turns the menu CheckWholeMenu found into controls: every item found becomes a menu item
        /// button (class MenuItem, type MenuButton) whose text is the item's description and whose
        /// choice is its number; a number standing alone takes its description from the next
        /// field. The entry fields of the menu become menu entries that offer the numbers, and
        /// the screen is flagged as a menu.
        /// </summary>
        private void CreateMenuItems()
        {
            if (!IsValidIndex(m_MenuEntry1))
                return;

            HostField entry = m_Screen.Fields[m_MenuEntry1];

            for (int i = Math.Min(m_MenuEntry1, m_MenuEntry2); i <= Math.Max(m_MenuEntry1, m_MenuEntry2); i++)
            {
                HostField f = m_Screen.Fields[i];
                if (IsMenuEntry(f) && !f.IsProtected)
                {
                    f.Class = FieldClass.MenuEntry;
                    f.Type = FieldType.TextBox;
                    f.Flags |= FieldFlags.KNOWN;
                }
            }

            for (int i = 0; i < m_Screen.FieldCount; i++)
            {
                HostField f = m_Screen.Fields[i];

                if ((f.Flags & MenuOptionFlag) != MenuOptionFlag)
                    continue;

                f.Flags &= ~MenuOptionFlag;

                if (f.IsZapped)
                    continue;

                bool bKnown = f.Is(FieldClass.MenuItem) && f.IsKnown;
                string text = f.TextRtl;
                string number;
                string desc;
                int index = 0;

                if (f.Is(FieldClass.MenuItem) && !string.IsNullOrEmpty(f.ChoiceValues))
                {
                    number = f.ChoiceValues;
                    desc = text;
                }
                else
                {
                    number = GetMenuNumber(text, ref index, bKnown);
                    if (number == null)
                        continue;
                    desc = index < text.Length ? text.Substring(index) : string.Empty;
                }

                desc = TrimDots(desc.Trim());

                if (desc.Length == 0)
                {
                    int j = i + m_RtlDirection;
                    while (IsValidIndex(j) && m_Screen.Fields[j].Row == f.Row &&
                        (m_Screen.Fields[j].IsZapped || m_Screen.Fields[j].IsPadding(FieldClass.MenuItem)))
                        j += m_RtlDirection;

                    if (IsValidIndex(j) && m_Screen.Fields[j].Row == f.Row && IsMenuText(m_Screen.Fields[j]))
                    {
                        HostField textField = m_Screen.Fields[j];
                        desc = TrimDots(textField.TextRtl.Trim());
                        int left = Math.Min(f.Column, textField.Column);
                        int right = Math.Max(f.Column + f.Length, textField.Column + textField.Length);
                        f.Column = f.AlignColumn = left;
                        f.Length = f.Width = f.AlignWidth = f.AlignLength = right - left;
                        textField.zap();
                    }
                }

                f.Class = FieldClass.MenuItem;
                f.Type = FieldType.MenuButton;
                f.TextRtl = desc;
                f.ChoiceValues = string.Empty;
                f.ChoiceDescriptions = string.Empty;
                f.AddChoice(number.Trim(), desc);
                f.Link = entry;
                f.Key = (int)VirtualKey.Enter;
                f.Flags |= FieldFlags.KNOWN;

                entry.AddChoice(number.Trim(), desc);
            }

            m_Screen.AddFlag(ScreenFlags.IsMenu);
            m_Screen.ResetRows();
        }

        #endregion

        #region Subfiles

        /// <summary>
        /// Makes the subfile CheckSubfileRange found (heading rows m_iRowHdr to m_iRowTop - 1, data
        /// rows m_iRowTop to m_iRowBtm): a grid field (class Subfile, type DataGrid) spanning it,
        /// column headings from the heading rows, cells from the data rows (an input field at the
        /// left edge is the option column: class SubfileOption), the marker linked to the grid,
        /// and the option texts above it. Returns false when the range holds no data or already
        /// belongs to a grid.
        /// </summary>
        private bool CreateSubfile()
        {
            int iHdr = m_iRowHdr;
            int iTop = Math.Max(m_iRowTop, m_iRowHdr);
            int iBtm = m_iRowBtm;

            if (iHdr < 0 || iBtm >= m_Screen.LogicalRows || iBtm < iTop)
                return false;

            int first = -1;
            int left = int.MaxValue;
            int right = -1;
            int optionColumn = int.MaxValue;
            bool hasData = false;

            for (int r = iHdr; r <= iBtm; r++)
            {
                if (m_Screen.RowCount(r) == 0)
                    continue;

                bool firstOnRow = true;

                for (int i = m_Screen.RowFirst(r); i <= m_Screen.RowLast(r); i++)
                {
                    HostField f = m_Screen.Fields[i];

                    if (f.IsZapped || f.IsAdded || f.Class == FieldClass.FC_END)
                        continue;

                    if (f.Link != null && f.Link.Class == FieldClass.Subfile)
                        return false;

                    if (first == -1)
                        first = i;

                    if (f.IsPadding() || f.Is(FieldClass.SubfileMarker))
                        continue;

                    left = Math.Min(left, f.Column);
                    right = Math.Max(right, f.Column + f.Length);

                    if (r >= iTop)
                    {
                        hasData = true;

                        if (firstOnRow && !f.IsProtected)
                            optionColumn = Math.Min(optionColumn, f.Column);
                    }

                    firstOnRow = false;
                }
            }

            if (!hasData || first == -1)
            {
                if (DEBUG_SUBFILE)
                    DebugSingleton.Trace(LogCategory.Subfile, "+++ Subfile range holds no data");
                return false;
            }

            HostField grid = new HostField(m_Screen)
            {
                Class = FieldClass.Subfile,
                Type = FieldType.DataGrid,
                Row = iHdr,
                Column = left,
                Length = right - left,
                OriginalLength = right - left,
                Width = right - left,
                Height = iBtm - iHdr + 1,
                OutRow = iHdr,
                OutColumn = left,
                OutLength = right - left,
                OutCount = iTop - iHdr,
                AlignRow = iHdr,
                AlignColumn = left,
                AlignLength = right - left,
                AlignWidth = right - left,
                AlignHeight = iBtm - iHdr + 1,
            };

            grid.Flags = FieldFlags.ADDEDINTERNALLY | FieldFlags.KNOWN | FieldFlags.IDENTIFIED | FieldFlags.GROUP;
            grid.ID = m_Screen.GetUniqueFieldID();

            if (m_Screen.IsOpenAccessScreen)
            {
                grid.OA.RecordFormat = FindRecordFormatName(first);
                RestoreSubfilePropertiesFromTempProps(grid);
            }

            m_Screen.AddField(grid, first);

            if (DEBUG_SUBFILE)
                DebugSingleton.Trace(LogCategory.Subfile, string.Format("+++ Creating subfile: heading row {0}, rows {1} to {2}", iHdr, iTop, iBtm));

            // Column headings.
            for (int i = first + 1; i < m_Screen.FieldCount && m_Screen.Fields[i].Row < iTop; i++)
            {
                HostField f = m_Screen.Fields[i];

                if (f.Row < iHdr || f.IsZapped || f.IsAdded || f.Class == FieldClass.FC_END || f.Link == grid)
                    continue;

                CreateSubfileHeader(grid, i);
            }

            // Cells, and the marker below the data.
            for (int r = iTop; r <= Math.Min(iBtm + 1, m_Screen.LogicalRows - 1); r++)
            {
                if (r <= iBtm)
                    RemovePadding(m_Screen, r);

                if (m_Screen.RowCount(r) == 0)
                    continue;

                for (int i = m_Screen.RowFirst(r); i <= m_Screen.RowLast(r); i++)
                {
                    HostField f = m_Screen.Fields[i];

                    if (f.IsZapped || f.IsAdded || f.Class == FieldClass.FC_END)
                        continue;

                    if (f.Is(FieldClass.SubfileMarker))
                    {
                        f.Link = grid;
                        if (f.Type == FieldType.Unknown)
                            f.Type = FieldType.Label;
                        m_Screen.AddFlag(CheckSubfileScroll(f));
                        continue;
                    }

                    if (r > iBtm)
                        continue;

                    f.Link = grid;
                    f.Type = FieldType.DataGridCell;
                    f.Flags |= FieldFlags.KNOWN;

                    if (f.IsIdentified && f.Class != FieldClass.Unknown)
                        continue;

                    f.Class = !f.IsProtected && f.Column == optionColumn ? FieldClass.SubfileOption : FieldClass.SubfileData;
                }
            }

            for (int r = iHdr; r <= iBtm; r++)
            {
                m_RowType[r] = RowType.Used;
                m_bRowSure[r] = true;
            }

            m_Screen.ResetRows();
            CreateSubfileOptions(grid);

            m_Screen.AddFlag(ScreenFlags.HasGrid);
            m_Screen.ResetRows();

            return true;
        }

        #endregion

        #region Field level checks

        /// <summary>
        /// Pairs each prompt with the field it asks for: the next field on its row (after any
        /// continuation of the prompt and a field marker), or the field on the row below that
        /// starts under the prompt. An input field becomes an entry field, protected text an
        /// output field; the field links to its prompt, and both are marked SAMEROW when they
        /// share the row. Prompts continued from the row above are joined first, and the dot
        /// leader and colon are trimmed off the prompt text.
        /// </summary>
        private void CheckFieldSequence()
        {
            if (!HostScreen.IsGraphicalRecogition(m_Screen))
                return;

            if (FULLDUMP)
                DebugSingleton.Trace(LogCategory.RecognitionEngine, ">>> Recognising field sequence");

            m_RtlDirection = m_Screen.IsRightToLeft ? -1 : 1;
            CheckMultiplePrompts();

            for (int i = 0; i < m_Screen.FieldCount; i++)
            {
                HostField prompt = m_Screen.Fields[i];

                if (prompt.IsZapped || !prompt.Is(FieldClass.Prompt))
                    continue;

                string text = TrimColon(TrimDots(prompt.Text), true);
                if (!string.IsNullOrEmpty(text.Trim()))
                    prompt.Text = text;

                int j = i + m_RtlDirection;

                if (m_RtlDirection > 0)
                {
                    SkipStatics(m_Screen, ref j, FieldClass.Prompt);
                    j = NextNonPadding(m_Screen, j, -1);

                    if (j != -1 && m_Screen.Fields[j].Row == prompt.Row && IsFldMarker(m_Screen.Fields[j]) &&
                        m_Screen.Fields[j].Length == 1)
                        j = NextNonPadding(m_Screen, j + 1, -1);
                }
                else
                {
                    j = PrevNonPadding(m_Screen, j, 0);
                }

                if (j == -1)
                    continue;

                HostField target = m_Screen.Fields[j];
                bool sameRow = target.Row == prompt.Row;

                if (!sameRow)
                {
                    // The prompt must end its row, and the field stand under it.
                    if (target.Row != prompt.Row + Math.Max(1, prompt.AlignHeight) ||
                        Math.Abs(target.Column - prompt.Column) > 2)
                        continue;
                }
                else if (!IsIndexBefore(i, j))
                {
                    continue;
                }

                if (IsEntry(target))
                {
                    if (target.Class == FieldClass.Unknown)
                        target.Class = FieldClass.EntryField;
                }
                else if (IsOutput(target) && target.HasText)
                {
                    target.Class = FieldClass.OutputField;
                    target.Type = FieldType.OutputField;
                }
                else
                {
                    continue;
                }

                target.Link = prompt;
                prompt.Flags |= FieldFlags.KNOWN;

                if (sameRow)
                {
                    prompt.Flags |= FieldFlags.SAMEROW;
                    target.Flags |= FieldFlags.SAMEROW;
                }

                if (DEBUG_PROMPTS)
                    DebugSingleton.Trace(LogCategory.RecognitionEngine, string.Format("+++ Prompt {0} belongs to field {1}", i, j));
            }
        }

        /// <summary>
        /// A protected "+" right after an entry field (the host's sign that the field can be
        /// prompted) becomes a prompt button for that field: class PromptButton, type
        /// CommandButton, linked to the field, sending the key of the prompt button rules (F4 when
        /// none is set) with their caption, image and buddy settings. The field becomes a
        /// promptable entry field.
        /// </summary>
        private void CheckPromptButtons()
        {
            if (!HostScreen.IsGraphicalRecogition(m_Screen) || !m_Screen.RecognisePromptButtons)
                return;

            if (FULLDUMP)
                DebugSingleton.Trace(LogCategory.RecognitionEngine, ">>> Recognising prompt buttons");

            IPromptButtonRules rules = m_SidRepository.PromptButtons;

            for (int i = 0; i < m_Screen.FieldCount - 1; i++)
            {
                HostField entry = m_Screen.Fields[i];

                if (!IsEntry(entry) || entry.Class == FieldClass.MenuEntry)
                    continue;

                int j = NextNonZapped(m_Screen, i + 1, -1);
                if (j == -1)
                    continue;

                HostField marker = m_Screen.Fields[j];

                if (marker.Row != entry.Row || !marker.IsProtected || !marker.IsVisible || marker.IsKnown ||
                    marker.Text.Trim() != "+" ||
                    marker.Column + StringHelper.FirstNonBlank(marker.Text) > entry.Column + entry.Length + 2)
                    continue;

                int key = rules != null ? rules.BuddyKey : 0;
                string caption = rules?.ButtonCaption;

                marker.Class = FieldClass.PromptButton;
                marker.Type = FieldType.CommandButton;
                marker.Key = key != 0 ? key : (int)VirtualKey.F4;
                marker.Text = string.IsNullOrEmpty(caption) ? marker.Text.Trim() : caption;
                marker.Link = entry;
                marker.Flags |= FieldFlags.KNOWN | FieldFlags.SAMEROW | FieldFlags.dontUpdateScreen;

                if (!string.IsNullOrEmpty(rules?.ButtonImage))
                    marker.SetText(FieldPropertyCodes.Picture, rules.ButtonImage);
                if (!string.IsNullOrEmpty(rules?.BuddyProperty))
                    marker.SetText(FieldPropertyCodes.BuddyProperty, rules.BuddyProperty);
                if (!string.IsNullOrEmpty(rules?.BuddyValue))
                    marker.SetText(FieldPropertyCodes.BuddyValue, rules.BuddyValue);

                if (entry.Class == FieldClass.Unknown || entry.Class == FieldClass.EntryField)
                    entry.Class = FieldClass.PromptedEntryField;

                i = j;
            }
        }

        /// <summary>
        /// Protected text standing right after an entry field on its row that lists the values the
        /// field takes ("Y=Yes, N=No", "*YES, *NO", "Y/N", "1-99") is cut into the values
        /// (class Portal, linked to the entry, marked as a possible choices portal) and their
        /// descriptions (class LabelIO); the separators are zapped. CheckChoiceLinks then gives
        /// the entry the choices.
        /// </summary>
        private void CheckMultipleChoices()
        {
            if (!HostScreen.IsGraphicalRecogition(m_Screen))
                return;

            if (FULLDUMP)
                DebugSingleton.Trace(LogCategory.RecognitionEngine, ">>> Recognising multiple choices");

            for (int i = 1; i < m_Screen.FieldCount; i++)
            {
                HostField field = m_Screen.Fields[i];

                if (field.IsZapped || field.IsRecognised)
                    continue;

                int e = PrevNonPadding(m_Screen, i - 1, 0);
                if (e == -1)
                    continue;

                // The entry is looked at first: IsChoices turns a menu item it accepts back into
                // choice text.
                HostField entry = m_Screen.Fields[e];
                if (entry.Row != field.Row || !IsEntry(entry) || !IsChoices(field))
                    continue;

                string text = field.Text;
                if (!MapChoices(text))
                    continue;

                if (DEBUG_CHOICES)
                    DumpChoices(text, 0, string.Format("Choices of field {0}", i));

                // Cut the field along the map, from the last run back.
                int end = m_ChoiceMapLength;
                int pieces = 0;
                while (end > 0)
                {
                    FieldClass cls = m_ChoiceMap[end - 1];
                    int start = end - 1;
                    while (start > 0 && m_ChoiceMap[start - 1] == cls)
                        start--;

                    HostField piece = start > 0 ? m_Screen.SplitField(field, start) : field;
                    if (piece == null)
                        break;

                    if (cls == FieldClass.Delimiter)
                    {
                        piece.Class = FieldClass.Delimiter;
                        piece.zap();
                    }
                    else
                    {
                        piece.Class = cls;
                        piece.Link = entry;
                        if (cls == FieldClass.Portal)
                            piece.Flags |= FieldFlags.possChoicesPortal | FieldFlags.possAttrsPortal;
                    }

                    pieces++;
                    end = start;
                }

                i += pieces - 1;
            }

            m_Screen.ResetRows();
        }

        /// <summary>
        /// Maps each character of text to a choice value (Portal), a description (LabelIO) or a
        /// separator (Delimiter). True when the text is a list of at least two choices or a range.
        /// </summary>
        private bool MapChoices(string text)
        {
            m_ChoiceMapLength = Math.Min(text.Length, m_ChoiceMap.Length - 1);
            for (int i = 0; i < m_ChoiceMapLength; i++)
                m_ChoiceMap[i] = FieldClass.Delimiter;

            int choices = 0;
            int cp = StringHelper.FirstNonBlank(text);

            while (cp < m_ChoiceMapLength)
            {
                int end = cp;
                int end1 = cp;
                int end2 = cp;

                if (CheckChoiceRange(text, cp, ref end))
                {
                    MarkChoices(cp, end, FieldClass.Portal);
                    choices += 2;
                    cp = end + 1;
                }
                else if (CheckChoiceEqual(text, cp, ref end1, ref end2))
                {
                    MarkChoices(cp, end1, FieldClass.Portal);
                    int d = StringHelper.FirstNonBlank(text, end1 + 1);
                    if (d < text.Length && "=-.".IndexOf(text[d]) >= 0)
                        d = StringHelper.FirstNonBlank(text, d + 1);
                    MarkChoices(d, end2, FieldClass.LabelIO);
                    choices++;
                    cp = Math.Max(end2, end1) + 1;
                }
                else if (CheckChoiceComma(text, cp, ref end) || CheckChoiceSlash(text, cp, ref end) ||
                    CheckChoiceSpace(text, cp, ref end))
                {
                    MarkChoices(cp, end, FieldClass.Portal);
                    choices++;
                    cp = end + 1;
                }
                else if (choices > 0 && text.IndexOf("  ", cp, StringComparison.Ordinal) == -1)
                {
                    // The last value of a list.
                    int last = text.Length - 1;
                    while (last > cp && (text[last] == ' ' || text[last] == '.'))
                        last--;
                    MarkChoices(cp, last, FieldClass.Portal);
                    choices++;
                    break;
                }
                else
                {
                    return false;
                }

                // Separators between choices: blanks, commas, slashes and "or".
                while (cp < text.Length)
                {
                    if (text[cp] == ' ' || text[cp] == ',' || text[cp] == '/')
                        cp++;
                    else if (string.Compare(text, cp, "or ", 0, 3, StringComparison.OrdinalIgnoreCase) == 0)
                        cp += 3;
                    else
                        break;
                }
            }

            return choices >= 2;
        }

        private void MarkChoices(int start, int end, FieldClass _class)
        {
            for (int i = Math.Max(0, start); i <= end && i < m_ChoiceMapLength; i++)
                m_ChoiceMap[i] = _class;
        }

        /// <summary>
        /// Gives every classed field still without a control type its type: labels for titles,
        /// prompts and other texts, menu buttons, outputs, the error message; choice values are
        /// labels while field choices are shown and zapped otherwise. An input field becomes a
        /// text box, a command entry, a check box (its two choices are the checked and unchecked
        /// values of the check rules), a spin button (a number range) or a combo box (other
        /// choices), as the screen's recognition settings allow. Unclassified protected text
        /// becomes a label and empty protected filler is zapped.
        /// </summary>
        private void CheckFieldTypes()
        {
            if (FULLDUMP)
                DebugSingleton.Trace(LogCategory.RecognitionEngine, ">>> Recognising field types");

            ICheckValue checkValue = m_Screen.RecogniseCheckBoxes ? GetDefaultCheckValue() : null;

            for (int i = 0; i < m_Screen.FieldCount; i++)
            {
                HostField field = m_Screen.Fields[i];

                // A field added in the editor stays untyped: the form builds it from its class.
                if (field.IsZapped || field.IsAdded || field.Class == FieldClass.FC_END || field.Type != FieldType.Unknown)
                    continue;

                switch (field.Class)
                {
                    case FieldClass.Title:
                    case FieldClass.ScreenInfo:
                    case FieldClass.Prompt:
                    case FieldClass.FixedText:
                    case FieldClass.Instruction:
                    case FieldClass.HelpText:
                    case FieldClass.MenuHeader:
                    case FieldClass.MenuDescription:
                    case FieldClass.FieldMarker:
                    case FieldClass.ErrorMessage:
                    case FieldClass.Label:
                    case FieldClass.SubfileMarker:
                    case FieldClass.CommandPrompt:
                        field.Type = FieldType.Label;
                        break;

                    case FieldClass.ErrInfo:
                        field.Type = FieldType.ErrorMessage;
                        break;

                    case FieldClass.MenuItem:
                        field.Type = FieldType.MenuButton;
                        break;

                    case FieldClass.OutputField:
                        field.Type = FieldType.OutputField;
                        break;

                    case FieldClass.Line:
                        field.Type = FieldType.Line;
                        break;

                    case FieldClass.Portal:
                    case FieldClass.LabelIO:
                    case FieldClass.ChoiceField:
                    case FieldClass.ChoiceDown:
                        if (m_Screen.ShowFieldChoices && field.HasText)
                            field.Type = FieldType.Label;
                        else
                            field.zap();
                        break;

                    case FieldClass.Unknown:
                        if (!field.IsProtected)
                            CheckEntryType(field, checkValue);
                        else if (field.IsPadding() || !field.IsVisible || !field.HasText)
                        {
                            field.Type = FieldType.NotAControl;
                            field.zap();
                        }
                        else
                            field.Type = FieldType.Label;
                        break;

                    default:
                        if (IsEntry(field) || field.Is(FieldClass.MenuEntry) || field.Is(FieldClass.CommandEntry))
                            CheckEntryType(field, checkValue);
                        break;
                }
            }
        }

        /// <summary>
        /// The control type of an input field (see CheckFieldTypes).
        /// </summary>
        private void CheckEntryType(HostField field, ICheckValue checkValue)
        {
            if (field.Is(FieldClass.MenuEntry))
            {
                field.Type = FieldType.TextBox;
                return;
            }

            // A long input field that no prompt asks for is a command line.
            if (field.Is(FieldClass.CommandEntry) || (field.Class == FieldClass.Unknown && field.Link == null && IsCmdEntry(field)))
            {
                field.Class = FieldClass.CommandEntry;
                field.Type = m_Screen.RecogniseCommandEntry &&
                    field.AlignHeight <= m_SidRepository.ComboFields.MaxLinesInCommandCombo
                    ? FieldType.CommandEntry : FieldType.TextBox;
                return;
            }

            if (field.Class == FieldClass.Unknown)
                field.Class = FieldClass.EntryField;

            string[] choices = string.IsNullOrEmpty(field.ChoiceValues)
                ? new string[0] : field.ChoiceValues.Split('|');

            if (checkValue != null && choices.Length == 2 && IsCheckPair(choices, checkValue))
            {
                field.Class = FieldClass.CheckField;
                field.Type = FieldType.CheckBox;
                return;
            }

            int min = 0;
            int max = 0;
            int pos = 0;

            if (choices.Length == 1 && m_Screen.RecogniseSpinButtons &&
                ChkIntRange(field.Text, choices[0], ref min, ref max, ref pos, false))
            {
                field.Class = FieldClass.IncrementField;
                field.Type = FieldType.UpDown;
                CheckForPromptersAtSpinButton(field);
                return;
            }

            if (choices.Length > 1 && m_Screen.RecogniseComboBoxes)
            {
                field.Class = FieldClass.ComboBoxField;
                field.Type = FieldType.ComboBox;
                return;
            }

            field.Type = FieldType.TextBox;
        }

        /// <summary>
        /// True when the two choices are the checked and the unchecked value of the check rule.
        /// </summary>
        private static bool IsCheckPair(string[] choices, ICheckValue checkValue)
        {
            StringComparison comparison = checkValue.CaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            string on = checkValue.CheckedChoice ?? string.Empty;
            string off = checkValue.UncheckedChoice ?? string.Empty;

            return (string.Equals(choices[0], on, comparison) && string.Equals(choices[1], off, comparison)) ||
                (string.Equals(choices[0], off, comparison) && string.Equals(choices[1], on, comparison));
        }

        #endregion
    }
}
