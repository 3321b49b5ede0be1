/*
 * Classifies the fields of the host screen held in m_Screen: function-key rows, help screens,
 * single-character hyperlinks, repeated-character lines, joined input fields and menus. Key text
 * is parsed for an F, PF, CMD or CMDS prefix, or matched against special-key lists. Descriptions
 * are tidied, and the Enter or command key is moved to the front of the key range. Menu detection
 * keeps per-scan state in engine fields: flags, the item count, entry indexes and m_RtlDirection.
 * CheckMenus must reset that state and set the direction before CheckWholeMenu, CheckMenuLine and
 * CheckMenuHeader walk fields by that step.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ixrinia.Communications;
using ixrinia.Objects;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;
using ixrinia.Repository.Interfaces;
using ixrinia.Resources;

namespace ixrinia.Recognition
{
    public partial class RecognitionEngine
    {
        /// <summary>
        /// Returns the sum of CheckFunctionKeyField results over the qualifying fields of one row,
        /// and passes pbPrefixRequired through to each call. A row outside 0..PSRows-1, or a row
        /// with no fields, gives 0 at once, without tracing or touching flags.
        /// </summary>
        private int CheckFunctionKeyLine(int iRow, ref bool pbPrefixRequired)
        {
            int iCnt = 0;
            if (iRow < 0 || iRow >= m_Screen.PSRows)
            {
                return 0;
            }
            if (DEBUG_FNCKEY)
            {
                DebugSingleton.Trace(LogCategory.Screen, String.Format("+++ Checking row {0} for function keys", iRow));
            }
            if (m_Screen.RowCount(iRow) == 0)
            {
                return 0;
            }
            // reset potential key field flag
            int iField = m_Screen.RowFirst(iRow);
            // Clears bit 0x4 in Flags on every field from the row's first field to the last field
            // of the screen, not only on this row, before the row is examined.
            while (iField < m_Screen.FieldCount) {
                m_Screen.Fields[iField].Flags &= ~0x4u;
                iField++;
            }
            // check each field on the row
            iField = m_Screen.RowFirst(iRow);
            // The walk relies on the fields of one row being contiguous from RowFirst onward. The
            // first field found on another row ends it.
            while (iField < m_Screen.FieldCount)
            {
                HostField f = m_Screen.Fields[iField];
                if (f.Row != iRow)
                {
                    break;
                }
                // A candidate must be live, protected, with text and not yet marked DONE. It must
                // also be an original field, or a recognised one whose IsNot(PotentialKeyField) is
                // false.
                if (f.IsZapped == false && f.IsProtected && f.HasText &&
                    (f.IsOriginal ||
                    (!f.IsNot(FieldClass.PotentialKeyField) && f.IsRecognised)) &&
                    (f.Flags & FieldFlags.DONE) != FieldFlags.DONE)
                {
                    iCnt += CheckFunctionKeyField(iField, ref pbPrefixRequired, true);
                }

                iField++;
            }

            return iCnt;
        }

       private bool CheckFunctionKey(string key)
        {
            int iLen = 0;
            bool bCmdPrefix = false;
            return CheckFunctionKey(key, ref iLen, ref bCmdPrefix);
        }

        private bool CheckFunctionKey(string key, ref int length)
        {
            bool bPrefix = false;
            return CheckFunctionKey(key, ref length, ref bPrefix);
        }

        /// <summary>
        /// Only the prefix is examined. The tests run from shortest to longest, so a later match
        /// overrides an earlier one. "F3" gives length 1, "PF3" gives 2, "cmd5" gives 3 and
        /// "CMDS12" gives 4; the last two also set cmdPrefix. F and PF are case-sensitive, so "pf3"
        /// returns false. The ref outputs are written only on success and stay untouched on false.
        /// </summary>
        private bool CheckFunctionKey(string key, ref int length, ref bool cmdPrefix)
        {
            int len = 0;
            bool bPrefix = false;

            if (key.StartsWith("F", StringComparison.Ordinal))
            {
                len = 1;
            }
            if (key.StartsWith("PF", StringComparison.Ordinal))
            {
                len = 2;
            }
            // The Length guards keep Substring from throwing on keys shorter than the prefix being
            // tested.
            if ((key.Length >= 3) &&
                (String.Compare(key.Substring(0, 3), "CMD", StringComparison.OrdinalIgnoreCase) == 0))
            {
                len = 3;
                bPrefix = true;
            }
            if ((key.Length >= 4) &&
                (String.Compare(key.Substring(0, 4), "CMDS", StringComparison.OrdinalIgnoreCase) == 0))
            {
                len = 4;
                bPrefix = true;
            }
            if (len > 0)
            {
                length = len;
                cmdPrefix = bPrefix;
                return true;
            }
            return false;
        }

        private bool CheckSpecialKey(string key)
        {
            int len = 0;
            int iKey = 0;
            return CheckSpecialKey(key, ref len, ref iKey);
        }

        /// <summary>
        /// Tries four sources in a fixed order and keeps the first match. These are the space, dup
        /// and field-mark lists from string resources, giving codes -1, 33 and 34, and then the
        /// engine's m_SpecialKeys by their VirtualKeyDescriptions text, giving the key's own value.
        /// Each match is a case-insensitive prefix test, and piLen receives the matched text's
        /// length so callers can skip past it.
        /// </summary>
        private bool CheckSpecialKey(string key, ref int piLen, ref int piKey)
        {
            int iAns = 0;
            int iLen = 0;

            if (iAns == 0)
            {
                // Each resource holds alternatives separated by '|'. A key only needs to begin
                // with one of them, so "SPACE BAR" would match an entry "SPACE".
                foreach (string s in StringResource.Load(Strings.GlbSpaceKeyValuesStr).Split('|'))
                {
                    int sLen = s.Length;
                    if (key.Length >= sLen &&
                        String.Compare(key.Substring(0, sLen), s, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        iLen = sLen;
                        iAns = -1;
                        break;
                    }
                }
            }

            if (iAns == 0)
            {
                // Only reached when the space list found nothing, because iAns is still 0.
                foreach (string s in StringResource.Load(Strings.GlbDupKeyValuesStr).Split('|'))
                {
                    int sLen = s.Length;
                    if (key.Length >= sLen &&
                        String.Compare(key.Substring(0, sLen), s, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        iLen = sLen;
                        iAns = 33;
                        break;
                    }
                }
            }

            if (iAns == 0)
            {
                foreach (string s in StringResource.Load(Strings.GlbFldMrkKeyValuesStr).Split('|'))
                {
                    int sLen = s.Length;
                    if (key.Length >= sLen &&
                        String.Compare(key.Substring(0, sLen), s, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        iLen = sLen;
                        iAns = 34;
                        break;
                    }
                }
            }

            // pick out any identified keys
            if (iAns == 0)
            {
                // The order of m_SpecialKeys decides which description wins when one description
                // is a prefix of another.
                foreach (VirtualKey vKey in m_SpecialKeys)
                {
                    string sKey = VirtualKeyDescriptions.ToString(vKey);
                    if (key.Length >= sKey.Length &&
                        String.Compare(key.Substring(0, sKey.Length), sKey, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        iLen = sKey.Length;
                        iAns = (int)vKey;
                        break;
                    }
                }
            }

            // if we found anything at all, return it
            if (iLen > 0)
            {
                // Success is judged by the matched length. The outputs are written only here, so a
                // failed call leaves the caller's values as they were.
                piLen = iLen;
                piKey = iAns;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns false and leaves desc unchanged when the text has no usable description.
        /// Otherwise it capitalises the first character, strips trailing blank, colon, semicolon or
        /// comma, and turns all-upper-case text into sentence case. It then writes the result back
        /// to desc.
        /// </summary>
        private bool CheckFunctionKeyDesc(ref string desc)
        {
            StringBuilder newDesc = new StringBuilder(desc);

            // make sure the first character is a capital
            if (newDesc.Length > 0)
            {
                newDesc[0] = Char.ToUpper(newDesc[0]);
            }

            // according to the IBM ADDS, the description should have more than digits 
            int iFirst = 0;
            // Advances past digits, and past any position that still has ". " at or after it. "12"
            // and "" run off the end and return false. For "3. Exit", '3' is a digit and '.' is
            // followed by ". " at index 1, so both are passed. The scan stops at index 2, where no
            // ". " remains, and the text is kept.
            while (iFirst < newDesc.Length)
            {
                if (!Char.IsDigit(newDesc[iFirst]) &&
                    newDesc.ToString().IndexOf(". ", iFirst) == -1)
                {
                    break;
                }

                ++iFirst;
            }
            // Returning here happens before any trimming, so a rejected description is never
            // partly rewritten.
            if (iFirst >= newDesc.Length)
            {
                return false;
            }

            // punctuation - Remove any trailing blank, colon, semicolon or comma
            while (newDesc.Length > 1 && " :;,".IndexOf(newDesc[newDesc.Length - 1]) != -1)
            {
                // The Length > 1 guard keeps at least one character, so ":" alone survives while
                // "Exit :" becomes "Exit".
                newDesc.Remove(newDesc.Length - 1, 1);
            }

            // capitalisation - check whether the whole description is upper-case
            int iFirstCap = 0;
            // Non-letters equal their own upper case, so digits and punctuation count as
            // upper-case here. Only a lower-case letter stops the scan.
            while (iFirstCap < newDesc.Length)
            {
                if (newDesc[iFirstCap] != Char.ToUpper(newDesc[iFirstCap]))
                {
                    break;
                }
                ++iFirstCap;
            }
            string sDesc = StringResource.Load(Strings.GlbCmdKeyDescStr);
            // The exact text of the GlbCmdKeyDescStr resource is kept as it is, even when it is
            // all capitals. The comparison is case-sensitive.
            if (iFirstCap >= newDesc.Length &&
                newDesc.ToString() != sDesc)
            {
                // everything is upper-case - make it sentence-case
                bool bNoNextCap = true;
                iFirstCap = 1;
                // Starts at index 1, because the first character was already capitalised. The
                // character straight after '\' or '/' keeps its capital and every other character
                // is lowered. Traced on "EXIT/CANCEL", the result is "Exit/Cancel".
                while (iFirstCap < newDesc.Length)
                {
                    if (newDesc[iFirstCap] == '\\' || newDesc[iFirstCap] == '/')
                    {
                        bNoNextCap = false;
                    }
                    else if (bNoNextCap)
                    {
                        newDesc[iFirstCap] = Char.ToLower(newDesc[iFirstCap]);
                    }
                    else
                    {
                        bNoNextCap = true;
                    }
                    ++iFirstCap;
                }
            }
            desc = newDesc.ToString();
            return true;
        }

        /// <summary>
        /// iStart must be a valid field index: the search below reads Fields[iStart] even when no
        /// potential key field follows it.
        /// </summary>
        private void CheckFunctionKeyOrder(int iStart)
        {
            int iEnd = iStart;
            // iEnd becomes the last index at or after iStart that is a potential key field, or
            // stays iStart when there is none. Fields between iStart and iEnd are all searched,
            // whatever their class.
            for (int i = iStart; i < m_Screen.FieldCount; i++)
            {
                if (m_Screen.Fields[i].Is(FieldClass.PotentialKeyField))
                {
                    iEnd = i;
                }
            }

            if (DEBUG_FNCKEY)
            {
                DebugSingleton.Trace(LogCategory.Screen, String.Format("+++ Checking key order - key range is {0} to {1}", iStart, iEnd));
            }

            // if the first key is for 'command', we'd like to re-order so it comes first
            string sCmd = StringResource.Load(Strings.GlbCmdKeyStr);

            // Looks for the first field whose IsNot(PotentialKeyField) is false, has text, and
            // either carries the Enter key or whose text equals the GlbCmdKeyStr resource,
            // ignoring case.
            int iCmd = iStart;
            while (iCmd <= iEnd)
            {
                HostField f = m_Screen.Fields[iCmd];
                if (!f.IsNot(FieldClass.PotentialKeyField) && f.HasText &&
                    (f.Key == (int)VirtualKey.Enter ||
                    String.Compare(f.Text, sCmd, StringComparison.OrdinalIgnoreCase) == 0))
                {
                    break;
                }

                ++iCmd;
            }

            // if we find the 'command' key, and it isn't the first one, swap them
            if (iCmd <= iEnd && iCmd != iStart)
            {
                // Only a match after iStart is moved, and only to iStart. The other keys keep
                // their relative order, as far as MoveField preserves it.
                m_Screen.MoveField(iCmd, iStart);
            }

            if (DEBUG_FNCKEY)
            {
                DebugSingleton.Trace(LogCategory.Screen, "+++ Finished checking function key order");
            }
        }

        /// <summary>
        /// Rewrites a description that ends in a key, such as "Cancel=F12", into key-first form,
        /// "F12=Cancel". Text that already starts with a key prefix, or that does not end in a
        /// digit, comes back unchanged. text must not be empty, because its last character is read
        /// without a check.
        /// </summary>
        private string PositionKeyNumberAtStart(string text)
        {
            // recognize key numbers at front
            if (CheckFunctionKey(text))
            {
                return text;
            }

            // key number at end - eg "Text 3"
            int i = text.Length - 1;
            // Without a trailing digit there is no key number to move.
            if (!Char.IsDigit(text[i]))
            {
                return text;
            }
            // Scans back over the digits, then blanks, then letters. Index 0 is never examined,
            // because every loop stops at i > 0. For "Cancel=F12", the digits stop at 'F', no
            // blanks follow, the letter scan stops at '=', and i ends at 7.
            while (i > 0 && Char.IsDigit(text[i]))
            {
                --i;
            }
            // remove blanks too
            while (i > 0 && Char.IsWhiteSpace(text[i]))
            {
                --i;
            }
            // remove the description
            while (i > 0 && Char.IsLetter(text[i]))
            {
                --i;
            }
            ++i;

            // rebuild the description
            string shortKey = text.Substring(i);
            // The part that was split off must itself start with F, PF or CMD. For "Text 3" the
            // letters run back to index 1, leaving "ext 3", so the text is returned unchanged.
            if (CheckFunctionKey(shortKey))
            {
                // reconstruct the description - but only if it is a function key
                text = text.Substring(0, i).TrimEnd();
                // remove trailing characters (such as PF = Move the cursor)
                if (text.EndsWith("-", StringComparison.Ordinal) ||
                    text.EndsWith("=", StringComparison.Ordinal))
                {
                    text = text.Substring(0, text.Length - 1);
                }

                // PF9=Text
                text = shortKey + "=" + text;
            }

            return text;
        }

        /// <summary>
        /// Marks the screen as a help screen and turns its plain text fields into HelpText labels.
        /// A screen already known as help skips the vote below. Otherwise at least half of the
        /// counted fields must look like lines of text, and no counted field may be an input field
        /// or some other known class.
        /// </summary>
        private void CheckHelpText()
        {
            int iLines = 0;  // nr. of lines of textfield (text lines >= 50% -> help screen)
            int iTotal = 0;

            // Runs only when graphical recognition is on for this screen.
            if (!HostScreen.IsGraphicalRecogition(m_Screen))
            {
                return;
            }

            if (FULLDUMP)
            {
                DebugSingleton.Trace(LogCategory.Screen, ">>> Recognising help text");
            }

            if (m_Screen.IsHelpScreen == false)
            {
                // Determine whether we have a help screen or not - at least 50% must be text
                // Note: we might already know it is a help screen
                for (int i = 0; i < m_Screen.FieldCount; i++)
                {
                    HostField f = m_Screen.Fields[i];

                    // Setting both counts to 999 makes the ratio test below pass at 100%.
                    if (f.IsForSure(FieldClass.HelpText))
                    {
                        // Y - known help text - so this is a help screen
                        iTotal = iLines = 999;
                        break;
                    }
                    // These fields neither count toward the total nor rule the screen out:
                    // padding, zapped, invisible, keys, buttons, and unrecognised menu, scroll or
                    // panel fields.
                    if (f.IsPadding() || f.IsZapped || !f.IsVisible ||
                        f.Is(FieldClass.PotentialKeyField) || f.Is(FieldClass.SinglePotentialKeyField) ||
                        f.Is(FieldClass.PushButton) || f.Is(FieldClass.CommandButton) ||
                        ((f.Is(FieldClass.MenuHeader) ||
                        f.Is(FieldClass.MenuItem) ||
                        f.Is(FieldClass.ScrollArea) ||
                        f.Is(FieldClass.ScrollVertArea) ||
                        f.Is(FieldClass.ScrollPos) ||
                        f.Is(FieldClass.ScrollHorizArea) ||
                        f.Is(FieldClass.PanelGroup)) && !f.IsRecognised))
                    {
                        continue;
                    }

                    // N - not a help screen
                    if (!f.IsProtected)
                    {
                        // An unprotected field rules out a help screen, unless it is a single
                        // non-display character. Such a field is skipped instead.
                        if (f.Length != 1 || f.HostAttribute.IsDisplay)
                        {
                            if (DEBUG_HELP)
                            {
                                DebugSingleton.Trace(LogCategory.Screen, String.Format("Not help screen because field {0} is not protected", i));
                            }
                            return;
                        }
                        continue;
                    }

                    // N - confirm the field is NOT something else
                    if (f.IsNot(FieldClass.Unknown) &&
                        f.IsNot(FieldClass.HelpText) &&
                        f.IsNot(FieldClass.HeadingControl) &&
                        f.IsKnown)
                    {
                        if (DEBUG_HELP)
                        {
                            DebugSingleton.Trace(LogCategory.Screen, String.Format("Not help screen because field {0} is something else", i));
                        }
                        return;
                    }

                    // OK - we have another field in our count of total fields
                    ++iTotal;

                    // Y - we have another line of text read to a field
                    if (IsLineOfText(f))
                    {
                        ++iLines;
                    }
                }

                // It is only a help screen if we have 50% or more text fields
                if (iTotal == 0)
                {
                    if (DEBUG_HELP)
                    {
                        DebugSingleton.Trace(LogCategory.Screen, "Not a help screen because iTotal is 0");
                    }
                    return;
                }
                // Integer percentage. 3 lines out of 7 gives 300/7 = 42, which is rejected. 4 out
                // of 8 gives exactly 50 and passes.
                if (iLines * 100 / iTotal < 50)
                { // Y <  50% - it is not a help screen!
                    if (DEBUG_HELP)
                    {
                        DebugSingleton.Trace(LogCategory.Screen, String.Format("Not help screen because only {0}%% lines of text", iLines * 100 / iTotal));
                    }
                    return;
                }
                else if (DEBUG_HELP)
                {
                    DebugSingleton.Trace(LogCategory.Screen, String.Format("Enough fields which look like help text! ({0} out of {1})", iLines, iTotal));
                }
            }
            else if (m_Screen.IsHelpScreen && DEBUG_HELP)
            {
                DebugSingleton.Trace(LogCategory.Screen, "Screen has been identified as a help screen!");
            }

            // convert the matching fields to help text
            m_Screen.AddFlag(SF.HELP);
            // Adds SF.HELP before converting fields, and from here on the screen is treated as
            // help text. Any field whose IsNot on one of these five classes is false is converted,
            // if it is protected or a single non-display character. Such fields are relabelled as
            // HelpText and get flag 0x10.
            for (int i = 0; i < m_Screen.FieldCount; i++)
            {
                HostField f = m_Screen.Fields[i];
                if (f.IsPadding() || f.IsZapped || !f.IsVisible)
                {
                    continue;
                }
                if (!f.IsNot(FieldClass.Unknown) ||
                    !f.IsNot(FieldClass.HelpText) ||
                    !f.IsNot(FieldClass.HeadingControl) ||
                    !f.IsNot(FieldClass.CheckBoxOff) ||
                    !f.IsNot(FieldClass.CheckBoxNeutral))
                {
                    if (f.IsProtected)
                    {
                        f.Class = FieldClass.HelpText;
                        f.Type = FieldType.Label;
                        f.Flags |= 0x10u;
                    }
                    else if (f.Length == 1 && !f.HostAttribute.IsDisplay)
                    {
                        f.Class = FieldClass.HelpText;
                        f.Type = FieldType.Label;
                        f.Flags |= 0x10u;
                    }
                }
            }
        }

        /// <summary>
        /// Needs graphical recognition and RecogniseHyperLinks. Only live, unprotected,
        /// unrecognised one-character fields with shift-edit code NUM_6, outside scroll areas,
        /// qualify.
        /// </summary>
        private void CheckHyperlinks()
        {
            if (!HostScreen.IsGraphicalRecogition(m_Screen) || !m_Screen.RecogniseHyperLinks)
            {
                return;
            }

            for (int i = 0; i < m_Screen.FieldCount; i++)
            {
                HostField f = m_Screen.Fields[i];
                if (f.IsZapped || f.IsProtected || f.IsRecognised ||
                    f.Is(FieldClass.ScrollVertArea) || f.Is(FieldClass.ScrollArea) ||
                    f.Length != 1 ||
                    f.FieldFormatWord.FieldShiftEdit != FieldShiftEditCodes.NUM_6)
                {
                    continue;
                }
                // The field becomes a neutral hyperlink command button that sends Enter. Its text
                // is cleared, and flags 0x1010 are set alongside its existing flags.
                f.Class = FieldClass.HyperLinkNeutral;
                f.Type = FieldType.CommandButton;
                f.Flags |= 0x1010u;
                f.m_iKey = (int)VirtualKey.Enter;
                f.Text = String.Empty;
            }
        }

        /// <summary>
        /// Finds protected fields drawn as a run of one repeated character and turns them into Line
        /// fields. Needs graphical recognition and RecogniseLines.
        /// </summary>
        private void CheckLines()
        { // Search for a line field
            if (!HostScreen.IsGraphicalRecogition(m_Screen) || !m_Screen.RecogniseLines)
            {
                return;
            }

            if (FULLDUMP)
            {
                DebugSingleton.Trace(LogCategory.Screen, ">>> Recognising lines");
            }

            for (int i = 0; i < m_Screen.FieldCount; i++)
            {
                HostField f = m_Screen.Fields[i];
                // CantBe(FieldClass.Line) lets earlier decisions veto this class.
                if (f.IsZapped == false && f.IsProtected && f.HasText && !f.CantBe(FieldClass.Line))
                {
                    // A line must start, after leading blanks, with one of these characters. A
                    // negative or out-of-range FirstNonBlank result skips the field.
                    String sLeadChars = "-=#*_+:.";
                    String text = f.Text;
                    int iAns = StringHelper.FirstNonBlank(text);
                    int i2 = iAns;
                    if (i2 >= 0 && i2 < text.Length)
                    {
                        if (sLeadChars.IndexOf(text[i2]) < 0)
                        {
                            continue;
                        }

                        // Every remaining character must equal the first non-blank one, trailing
                        // blanks included. So "  -----" qualifies but "--- " does not.
                        while (i2 < text.Length && text[iAns] == text[i2])
                        {
                            ++i2;
                        }
                        // An unknown field also needs a run longer than MINWIDTH. For "  -----"
                        // the run is 7 - 2 = 5. The alignment column then moves right by the 2
                        // leading blanks, and the alignment length shrinks by the same 2.
                        if (i2 >= text.Length && (f.IsKnown || i2 - iAns > MINWIDTH))
                        {
                            f.Class = FieldClass.Line;
                            f.Type = FieldType.Line;
                            f.m_iAlignCol += iAns;
                            f.m_iAlignLen -= iAns;
                            f.Flags |= 0x310u;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Joins an unprotected field that reaches the logical right edge with the unprotected
        /// field that continues it on the next row, so one wrapped input area becomes one field.
        /// </summary>
        private void CheckLongFields()
        {
            if (FULLDUMP)
            {
                DebugSingleton.Trace(LogCategory.Screen, ">>> Recognising long fields");
            }

            // Walks pairs (i-1, i) from the end backwards. Once a field has absorbed its follower,
            // it can itself be absorbed by the field before it on the row above. A field wrapped
            // over three rows therefore ends up as one.
            for (int i = (m_Screen.FieldCount - 1); i > 0; i--)
            {
                HostField f1 = m_Screen.Fields[i];
                HostField f = m_Screen.Fields[i - 1];
                if (!f1.IsZapped && !f.IsZapped && !f1.IsProtected && !f.IsProtected &&
                    f1.Row == f.Row + 1 &&
                    f.Column + f.Length >= m_Screen.LogicalColumns)
                {
                    // Linear screen positions show whether the two fields touch. With 80
                    // PSColumns, a field at row 3, column 70, length 10 ends at 320, and a field
                    // at row 4, column 0 starts at 320, so they join.
                    int iEndPos = f.Row * m_Screen.PSColumns + f.Column + f.Length;
                    int iStartpos = f1.Row * m_Screen.PSColumns + f1.Column;

                    // Border and Text fields are never absorbed.
                    if (iEndPos == iStartpos && !f1.Is(FieldClass.Border) && !f1.Is(FieldClass.Text))
                    {
                        // Join field1 with field
                        f.Length += f1.Length;
                        f.m_iOutLen = f.Length;

                        // if f1 is the only field on the line, join the height too
                        bool bOnlyFieldOnLine = true;
                        // The follower is zapped rather than deleted, so the indexes used by the
                        // outer loop stay valid.
                        int iFirstFieldOnLine = m_Screen.RowFirst(f1.Row);
                        int iLastFieldOnLine = m_Screen.RowLast(f1.Row);
                        for (int j = iFirstFieldOnLine; j <= iLastFieldOnLine; j++)
                        {
                            HostField f2 = m_Screen.Fields[j];
                            if (j != i && f2.isNull() == false && f2.IsZapped == false)
                            {
                                bOnlyFieldOnLine = false;
                                break;
                            }
                        }
                        if (bOnlyFieldOnLine)
                        {
                            f.m_iHeight += f1.m_iHeight;
                            f.m_iAlignHeight += f1.m_iAlignHeight;
                        }

                        // The text is extracted again for the new length and kept as InitialText.
                        f.extractText();
                        f.InitialText = f.Text;
                        f1.zap();
                    }
                }
            }
        }

        private bool CheckJoinProperties(HostField field)
        {
            return field.hasPropertiesSetByUser() == false;
        }

        /// <summary>
        /// Merges neighbouring fields on one row that touch end to start, are both recognised, have
        /// the same class and carry no user-set properties. Lengths, widths and text are added
        /// together and the second field is deleted.
        /// </summary>
        private void CheckAdjoiningFields()
        {
            if (FULLDUMP)
            {
                DebugSingleton.Trace(LogCategory.Screen, ">>> Recognising adjoining fields");
            }

            for (int i = 0; i < m_Screen.FieldCount - 1; i++)
            {
                HostField f1 = m_Screen.Fields[i];
                HostField f2 = m_Screen.Fields[i + 1];
                // f1's text length must equal its length. Unknown and Border classes never start a
                // merge.
                if (f1.IsZapped || f2.IsZapped ||
                    f1.Row != f2.Row || f1.Length == 0 || f2.Length == 0 ||
                    f1.Column + f1.Length != f2.Column ||
                    f1.IsRecognised == false || f2.IsRecognised == false ||
                    f1.Class == FieldClass.Unknown || f1.Class == FieldClass.Border ||
                    f1.Class != f2.Class ||
                    f1.Text.Length != f1.Length ||
                    CheckJoinProperties(f1) == false || CheckJoinProperties(f2) == false)
                {
                    continue;
                }
                // With fields A at column 10 (length 5), B at 15 (3) and C at 18 (4), A absorbs B
                // to reach length 8. A then ends at 18, where C starts, so on the next pass A
                // absorbs C to reach length 12.
                f1.Length += f2.Length;
                f1.m_iAlignLen += f2.m_iAlignLen;
                f1.m_iWidth += f2.m_iWidth;
                f1.m_iAlignWidth += f2.m_iAlignWidth;
                f1.m_iOutLen = f1.Length;

                f1.Text += f2.Text;
                f1.InitialText = f1.Text;

                m_Screen.DeleteField(f2);
                // Offsets the loop's increment, so the next pass tests the same f1 against
                // whatever field now follows it.
                --i;
            }
        }

        /// <summary>
        /// Looks for a menu inside the window and, once found, calls CreateMenuItems. It tries each
        /// row with fields as a possible first menu row. The search stops at the first success or
        /// the first abort. Needs graphical recognition and RecogniseMenus, and skips screens
        /// flagged as help.
        /// </summary>
        private void CheckMenus()
        {
            if (!HostScreen.IsGraphicalRecogition(m_Screen) || !m_Screen.RecogniseMenus)
            {
                return;
            }

            if (FULLDUMP)
            {
                DebugSingleton.Trace(LogCategory.Screen, ">>> Recognising menus");
            }

            if (m_Screen.IsHelpScreen)
            {
                return;
            }

            m_IsMenuSuspect = false;
            m_IsMenuKnown = false;
            m_IsMenuIdentified = false;
            m_IsSubfileIdentified = false;
            // m_RtlDirection is the step, +1 or -1, that every menu scanner adds to a field index.
            // Right-to-left screens are therefore walked from each row's last field backwards.
            m_RtlDirection = m_Screen.IsRightToLeft ? -1 : 1;

            // Records whether identified fields already include menu parts or subfile areas.
            // CheckMenuLine uses these two flags to decide what a subfile header means.
            for (int i = 0; i < m_Screen.FieldCount; i++)
            {
                HostField f = m_Screen.Fields[i];
                if (!f.IsIdentified || f.IsZapped || f.IsPadding())
                {
                    continue;
                }

                if (f.Is(FieldClass.MenuHeader) || f.Is(FieldClass.MenuItem) ||
                    f.Is(FieldClass.OptionInputField))
                {
                    m_IsMenuIdentified = true;
                }
                if (f.Is(FieldClass.ScrollArea) || f.Is(FieldClass.ScrollVertArea) ||
                    f.Is(FieldClass.ScrollPos) || f.Is(FieldClass.ScrollHorizArea) ||
                    f.Is(FieldClass.PanelGroup))
                {
                    m_IsSubfileIdentified = true;
                }
            }

            // Process the window checking for menus.
            for (int i = m_Screen.WindowRow; i < m_Screen.WindowRow + m_Screen.WindowHeight; i++)
            {
                bool bAbort = false;
                if (m_Screen.RowCount(i) != 0)
                {
                    // Each start row begins a fresh CheckWholeMenu, which resets its counters and
                    // scans down to the bottom of the window.
                    if (CheckWholeMenu(i, ref bAbort))
                    {
                        CreateMenuItems();
                        return;
                    } 
                    else if (bAbort) 
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Scans rows downward from iRow until a row holds no menu content, or until the line check
        /// aborts. It reports success only if the calls made during the scan left at least one menu
        /// item and a first entry field. A single item flagged as suspect is rejected.
        /// </summary>
        private bool CheckWholeMenu(int iRow, ref bool bAbort)
        {
            m_MenuItemCount = 0;
            m_MenuEntry1 = -1;
            m_MenuEntry2 = -1;

            // Clear the option flag - but not the scrollable subfile options.
            for (int i = 0; i < m_Screen.FieldCount; i++)
            {
                HostField f = m_Screen.Fields[i];
                // ScrollPos fields keep bit 0x01000000; every other field has it cleared before
                // the scan.
                if (f.Class != FieldClass.ScrollPos)
                {
                    f.Flags &= ~0x01000000u;
                }
            }

            if (DEBUG_MENU)
            {
                DebugSingleton.Trace(LogCategory.Screen, String.Format("+++ Beginning menu search at row {0}", iRow));
            }

            while (iRow < m_Screen.WindowRow + m_Screen.WindowHeight)
            {
                if (m_Screen.RowCount(iRow) != 0)
                {
                    // CheckMenuLine compares its result with this start index. Equal means the row
                    // held nothing of the menu, -1 means abort, and any other value moves on to
                    // the next row.
                    int iStartOfRow = m_Screen.IsRightToLeft ? m_Screen.RowLast(iRow) : m_Screen.RowFirst(iRow);
                    int iField = CheckMenuLine(iStartOfRow, iRow);
                    // CheckMenuEntry2 gets one chance on the first row with no menu content, and
                    // then the scan ends.
                    if (iField == -1) { // Find a menu above, but bottom is not clear cut
                        bAbort = true;
                        return false;
                    } else if (iStartOfRow == iField) { // Nothing on this row - check for second chance
                        CheckMenuEntry2(iStartOfRow, iRow);
                        break;
                    }
                }
                ++iRow;
            }

            if (DEBUG_MENU)
            {
                DebugSingleton.Trace(LogCategory.Screen, String.Format("+++ End of search, iMenuCnt={0}, iMenuEntry1={1}, iMenuEntry2={2}", m_MenuItemCount, m_MenuEntry1, m_MenuEntry2));
            }

            // The three conditions are tested in order. Count first, then the first entry field,
            // then the single-suspect-item case.
            if (m_MenuItemCount == 0)
            {
                return false;
            }
            if (m_MenuEntry1 == -1)
            { // Item not found yet
                return false;
            }
            if (m_MenuItemCount == 1 && m_IsMenuSuspect)
            {
                if (DEBUG_MENU)
                {
                    DebugSingleton.Trace(LogCategory.Screen, "+++ Found 1 menu item, but it looks suspect - ignoring");
                }
                return false;
            }

            if (DEBUG_MENU)
            {
                DebugSingleton.Trace(LogCategory.Screen, "+++ Found a menu!");
            }
            return true;
        }

        /// <summary>
        /// Examines one row for menu content, stepping by m_RtlDirection from iField. It returns -1
        /// to abort the whole menu and the starting index when the row holds nothing of the menu.
        /// It returns 0 for a subfile header when both menu and subfile are already identified;
        /// that only reads as "nothing here" when the row began at field 0. Otherwise it returns
        /// the next index to continue from.
        /// </summary>
        private int CheckMenuLine(int iField, int iRow)
        {
            int iItems = 0;
            int iStart = iField;
            // Leading padding is skipped. Padding fields already classed MenuItem are zapped so
            // they are not treated as items again.
            while (IsValidIndex(iField))
            {
                HostField f = m_Screen.Fields[iField];
                if (f.Row != iRow)
                {
                    break;
                }
                if (f.IsZapped == false)
                {
                    if (f.IsPadding(FieldClass.MenuItem, false) == false)
                    {
                        break;
                    }
                    if (f.Class == FieldClass.MenuItem)
                    {
                        f.zap();
                    }
                }
                iField += m_RtlDirection;
            }

            // An identified subfile row aborts the search. An unidentified one is stepped over
            // once.
            if (IsValidIndex(iField))
            {
                HostField f = m_Screen.Fields[iField];
                if (f.Is(FieldClass.SubfileRow))
                {
                    if (f.IsIdentified)
                    { // Identified subfile row, so abort
                        return -1;
                    }
                    iField += m_RtlDirection;
                }
            }

            // check for a subfile header
            if (IsValidIndex(iField))
            {
                HostField f = m_Screen.Fields[iField];
                // A scroll or panel area in this position is treated as a subfile header, which
                // ends the menu search one way or the other.
                if (f.Is(FieldClass.ScrollArea) ||
                    f.Is(FieldClass.ScrollVertArea) ||
                    f.Is(FieldClass.ScrollHorizArea) ||
                    f.Is(FieldClass.PanelGroup))
                {
                    if (m_IsMenuIdentified && m_IsSubfileIdentified)
                    {
                        return 0;
                    }
                    return -1;
                }
            }

            // The header and marker checks each return the index to look at next, which is
            // unchanged if nothing matched. Leaving the row or the field list at this point
            // returns that index, and the row scan moves on.
            iField = CheckMenuHeader(iField, iRow);
            iField = CheckMenuMarker(iField, iRow);

            if (!IsValidIndex(iField) || m_Screen.Fields[iField].Row != iRow)
            {
                return iField;
            }

            // CheckMenuEntry1 may advance past an option entry field before the items are looked
            // for.
            iField = CheckMenuEntry1(iField, iRow);

            if (!IsValidIndex(iField) || m_Screen.Fields[iField].Row != iRow)
            {
                return iField;
            }

            // Skip any padding in front of the menu item
            while (IsValidIndex(iField))
            {
                HostField f = m_Screen.Fields[iField];
                if (f.IsZapped == false && f.IsPadding(FieldClass.MenuItem) == false)
                {
                    break;
                }
                iField += m_RtlDirection;
            }

            if (!IsValidIndex(iField) || m_Screen.Fields[iField].Row != iRow)
            {
                return iField;
            }

            // CheckMenuItem returns -1 to abort, or the index after an item. Returning the same
            // index means no item starts there.
            int iPrevious = CheckMenuItem(iField, iRow);
            if (iPrevious == -1)
            {
                return -1;
            }

            // Each pass counts one item, skips padding such as a separating dot, and tries the
            // next field. The loop ends when CheckMenuItem makes no progress or the row ends.
            while (iPrevious != iField)
            {
                ++iItems;

                // Maybe there is a dot here as well
                while (IsValidIndex(iPrevious))
                {
                    HostField f = m_Screen.Fields[iPrevious];
                    if (f.IsZapped == false && f.IsPadding(FieldClass.MenuItem) == false)
                    {
                        break;
                    }
                    iPrevious += m_RtlDirection;
                }

                if (!IsValidIndex(iPrevious) || m_Screen.Fields[iPrevious].Row != iRow)
                {
                    break;
                }

                iField = iPrevious;
                if ((iPrevious = CheckMenuItem(iField, iRow)) == -1)
                {
                    return -1;
                }
            }

            // With items found, the rest of the row is checked. An option input field, found while
            // no first entry exists and accepted by CheckMenuEntry2, ends the scan by returning
            // iStart. A live, unprotected, unrecognised field on the first entry's row aborts.
            // Running out of fields also aborts.
            if (iItems > 0)
            {
                if (DEBUG_MENU)
                {
                    DebugSingleton.Trace(LogCategory.Screen, String.Format("+++     Row {0,2}: Found {1} menu item(s)", iRow, iItems));
                }

                // Check the rest of the row for an option entry field
                while (IsValidIndex(iField))
                {
                    HostField f = m_Screen.Fields[iField];
                    if (f.Row != iRow)
                    {
                        break;
                    }
                    if (m_MenuEntry1 == -1 && f.Is(FieldClass.OptionInputField) &&
                        CheckMenuEntry2(iField, iRow) > 0)
                    {
                        return iStart;
                    }
                    if (m_MenuEntry1 != -1 && f.Row == m_Screen.Fields[m_MenuEntry1].Row &&
                        f.IsZapped == false && f.IsProtected == false && f.IsRecognised == false)
                    {
                        return -1;
                    }
                    iField += m_RtlDirection;
                }

                // Otherwise the index returned is the first field of the next row.
                if (!IsValidIndex(iField))
                {
                    return -1;
                }
                return iField;
            }

            // See what is left
            int iChk = iField;
            // With no items, the rest of the row decides. Reaching another row returns that
            // field's index so the scan continues. Stopping on an unprotected field, on a field on
            // the first entry's row, or on a protected non-header with no menu field after it
            // returns iStart.
            while (IsValidIndex(iChk))
            {
                HostField f = m_Screen.Fields[iChk];
                if (f.Row != iRow)
                {
                    if (DEBUG_MENU)
                    {
                        DebugSingleton.Trace(LogCategory.Screen, String.Format("+++     Row {0,2}: Nothing", iRow));
                    }
                    return iChk;
                }

                if (f.IsZapped == false && f.IsPadding(FieldClass.MenuItem) == false)
                {
                    if (f.IsProtected == false) { break; }
                    // A protected field that cannot be a header only stops the scan if no menu
                    // item or option field appears anywhere after it in scan direction.
                    if (f.CantBe(FieldClass.MenuHeader))
                    {
                        int i2 = iChk;
                        while (IsValidIndex(i2))
                        {
                            HostField f1 = m_Screen.Fields[i2];
                            if (f1.Is(FieldClass.MenuItem) || f1.Is(FieldClass.OptionInputField) ||
                                f1.Is(FieldClass.OptionFieldOff) || f1.Is(FieldClass.OptionFieldOn))
                            {
                                break;
                            }
                            i2 += m_RtlDirection;
                        }
                        if (!IsValidIndex(i2)) { break; }
                    }
                    if (m_MenuEntry1 != -1 && f.Row == m_Screen.Fields[m_MenuEntry1].Row)
                    {
                        break;
                    }
                }
                iChk += m_RtlDirection;
            }

            // Not our problem
            if (DEBUG_MENU)
            {
                DebugSingleton.Trace(LogCategory.Screen, String.Format("+++     Row {0,2}: Something else at field {1}!", iRow, iChk));
            }
            // Running out of fields also lands here and returns iStart.
            return iStart;
        }

        /// <summary>
        /// Checks if the fields at or after iField are part of a menu header.
        /// </summary>
        /// <param name="iField">The next position to test.</param>
        /// <param name="iRow">The row in question</param>
        /// <returns>The index of the first available position for checking.</returns>
        private int CheckMenuHeader(int iField, int iRow)
        {
            // An index outside the field list is returned unchanged, so callers can chain these
            // checks without testing first.
            if (IsValidIndex(iField) == false)
            {
                return iField;
            }

            // Is it a protected description
            HostField f = m_Screen.Fields[iField];
            // A header must be on this row, protected and with text, and not ruled out as both
            // MenuHeader and HeadingControl.
            if (f.Row != iRow ||
                f.IsProtected == false || f.HasText == false ||
                (f.CantBe(FieldClass.MenuHeader) && f.CantBe(FieldClass.HeadingControl)))
            {
                return iField;
            }

            // Could be either a header, or a menu number - which one first!
            if (f.IsNot(FieldClass.MenuHeader))
            {
                // Unless IsNot(MenuHeader) is false, a field that is a menu item or parses as a
                // menu number through GetMenuNumber is left for the item check. No index is
                // consumed.
                if (f.Is(FieldClass.MenuItem) ||
                    GetMenuNumber(f.TextRtl, f.Is(FieldClass.MenuItem)) != null)
                {
                    return iField;
                }
            }

            // An unknown field is promoted to MenuHeader when the next non-padding field on the
            // same row is a menu item or a menu number.
            if (!f.IsKnown && f.IsZapped == false)
            {
                // Not identified as a menu number, unknown, check that the next field is not a menu number
                int i = iField + m_RtlDirection;
                while (IsValidIndex(i))
                {
                    HostField num = m_Screen.Fields[i];
                    if (num.IsZapped == false && num.IsPadding(FieldClass.MenuItem) == false)
                    {
                        if (num.Row == f.Row &&
                            (num.Is(FieldClass.MenuItem) || GetMenuNumber(num.TextRtl, num.Is(FieldClass.MenuItem)) != null))
                        {
                            f.Class = FieldClass.MenuHeader;
                        }
                        break;
                    }
                    i += m_RtlDirection;
                }
            }

            // Unless it is a menu header or white, any lower-case text rules it out
            if (f.IsNot(FieldClass.MenuHeader) && f.HostAttribute.Color != HostColors.WHITE)
            {
                // A field not promoted and not white is rejected by any lower-case character, and
                // iField is returned unchanged.
                String text = f.Text;
                for (int c = 0; c < text.Length; c++)
                {
                    char ch = text[c];
                    if (ch != Char.ToUpper(ch))
                    {
                        return iField;
                    }
                }
            }

            // OK - now we are at a definite menu header
            iField += m_RtlDirection;
            // Steps past the accepted header and any padding after it, and returns the first field
            // to check for a menu marker.
            while (IsValidIndex(iField))
            {
                f = m_Screen.Fields[iField];
                if (f.IsZapped == false && f.IsPadding(FieldClass.MenuItem) == false)
                {
                    break;
                }
                iField += m_RtlDirection;
            }

            return iField;
        }
    }
}
