/*
 * Finishes recognition of the fields on m_Screen by turning each field's class into a control
 * type, or zapping it, and then tidying the results. CheckRemainingFields walks m_Screen.Fields in
 * order and settles each field's type. It then merges wrongly split neighbours through
 * CheckWrongSplit, aligns data grid cells and headers, trims text and works out alignment offsets,
 * and drops some page keys before the function key and row passes. CheckStaticSpaces zaps empty
 * static labels and splits others at gaps using SplitSpaces. The first three methods all change
 * the shared m_Screen.Fields list, and deleting or splitting a field shifts the indexes of later
 * fields. ChkIntRange parses a "min - max" choice string and checks a value against it.
 */
using System;

using ixrinia.Objects;
using ixrinia.Repository.Interfaces;
using ixrinia.Communications;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;
using ixrinia.Fields;

namespace ixrinia.Recognition
{
    public partial class RecognitionEngine
    {
        /// <summary>
        /// Runs four passes in a fixed order. The main loop sets the Type values that the later
        /// passes depend on: the split merge only joins fields of equal type, and the grid pass
        /// looks for DataGrid types. The trimming pass then works on the final types and classes.
        /// </summary>
        private void CheckRemainingFields()
        {
            if (FULLDUMP)
            {
                DebugSingleton.Trace(LogCategory.Development, ">>> Recognising remaining fields");
            }
            // Each block below settles the field and continues to the next one, or falls through.
            // The order of the blocks is therefore their priority: a field handled early is never
            // seen by a later block.
            for (int i = 0; i < m_Screen.FieldCount; i++)
            {
                HostField field = m_Screen.Fields[i];
                // nextField stays null for the last field, and every use of it below checks for
                // null first.
                HostField nextField = null;
                if (i < m_Screen.FieldCount - 1)
                    nextField = m_Screen.Fields[i + 1];

                // Fields added in the editor are built from their class, untyped (see CheckFieldTypes).
                if (field.Class == FieldClass.Unknown || field.IsAdded)
                    continue;

                // Zap FC's if not showing choices

                if (field.Class == FieldClass.FC && !m_Screen.ShowFieldChoices)
                {
                    // FC fields are zapped without a type change when the screen hides field
                    // choices. They are never labelled.
                    field.zap();
                    continue;
                }

                // Handle LA's

                if (field.Class == FieldClass.LA || field.Class == FieldClass.NC)
                {
                    // LA or NC fields already typed as option buttons skip this whole block and go
                    // on to the checks below.
                    if (field.Type != FieldType.OptionButton)
                    {
                        // When a label has no linked entry field it becomes a Label whether or not
                        // choices are shown.
                        if ((field.Link == null) || !IsEntry(field.Link))
                        {
                            // If a LA or NC, but no entry field, label it regardless

                            field.Type = FieldType.Label;
                        }
                        else
                        {
                            // Zap LA's, and copy LA details to target field if showing choices

                            if (m_Screen.ShowFieldChoices)
                            {
                                // An identified LA with no type yet stays visible as a Label,
                                // unless the field right after it is an FC. If it is followed by
                                // an FC it is zapped like any other LA.
                                if (field.IsIdentified && field.Type == FieldType.Unknown)
                                {
                                    if ((i < m_Screen.FieldCount - 1) && (m_Screen.Fields[i + 1].Class != FieldClass.FC))
                                    {
                                        field.Type = FieldType.Label;
                                        field.UnZap();
                                        continue;
                                    }
                                }

                                // When the next field has exactly the same length as the LA, the
                                // LA's properties move to it, and the LA is cleared so that it
                                // keeps none of them. With a different length nothing is copied,
                                // but the LA is still zapped.
                                field.zap();

                                if (nextField != null)
                                    if (nextField.Length == field.Length)
                                    {
                                        nextField.CopyPropertiesFrom(field, true);

                                        field.ClearAllProperties();
                                    }

                                continue;
                            }

                            // When choices are hidden, a linked LA or NC stays a Label unless bit
                            // 0x1000000u of its flags is set, in which case it is zapped.
                            if ((field.Flags & 0x1000000u) != 0x1000000u)
                            {
                                field.Type = FieldType.Label;
                                continue;
                            }

                            field.zap();
                            continue;
                        }
                    }
                }

                // Abandon HF controls off the 'setup' screen

                if (FieldClass.HF == field.Class)
                {
                    // The test is true when the field's column number is at or past the whole
                    // presentation space size; on an 80 by 24 screen that is column 1920 or more.
                    // Such an HF is dropped only when it has no link.
                    if (field.Column >= m_Screen.PSColumns * m_Screen.PSRows)
                    {
                        if (field.Link == null)
                        {
                            field.Class = FieldClass.NotAControl;
                            field.Type = FieldType.NotAControl;
                            field.zap();
                            continue;
                        }
                    }
                }

                // Handle ZAPs and padding

                if (FieldClass.None == field.Class)
                {
                    // A protected, invisible, unclassified field is zapped here so that the next
                    // test turns it into NotAControl.
                    if (field.IsProtected)
                        if (!field.IsVisible)
                            field.zap();

                    if (field.IsZapped || field.IsPadding())
                    {
                        field.Class = FieldClass.NotAControl;
                        field.Type = FieldType.NotAControl;
                        field.zap();
                        continue;
                    }
                }

                // LABEL following command button can be free text command entry on some (eg branch) screens

                if (FieldClass.FreeText == field.Class)
                {
                    // A FreeText field with no text is dropped when the next field is neither
                    // entry nor output. A FreeText field that has text, or that is the last field,
                    // falls through.
                    if (!field.HasText && nextField != null)
                    {
                        if (!IsEntry(nextField) && !IsOutput(nextField))
                        {
                            field.Class = FieldClass.NotAControl;
                            field.Type = FieldType.NotAControl;
                            field.zap();
                            continue;
                        }
                    }
                }

                // Zap empty labels

                if (FieldClass.LA == field.Class && string.IsNullOrEmpty(field.Text.TrimEnd()))
                {
                    // An LA whose text is empty or only trailing blanks is zapped, and its type
                    // stays as it was.
                    field.zap();
                    continue;
                }

                // Determine which unclassified fields stand alone on their row

                if (field.Class == FieldClass.None)
                {
                    // A visible, protected, unclassified field with text becomes an LT label when
                    // no other non-padding field shares its row.
                    if (field.IsProtected && !field.IsZapped && field.IsVisible && field.HasText && !field.IsAdded)
                    {
                        int iPrevField;
                        int iNextField;
                        bool bFound;

                        // The index -1 is treated as "no neighbour". For example, a field on row 5
                        // whose previous non-padding field is on row 4 and whose next is on row 6
                        // becomes LT. If the next one were also on row 5, the field would fall
                        // through.
                        iPrevField = PrevNonPadding(m_Screen, i - 1, 0);
                        iNextField = NextNonPadding(m_Screen, i + 1, m_Screen.FieldCount - 1);

                        bFound = iPrevField == -1 || m_Screen.Fields[iPrevField].Row < field.Row;
                        if (bFound)
                            bFound = iNextField == -1 || m_Screen.Fields[iNextField].Row > field.Row;

                        if (bFound)
                        {
                            field.Class = FieldClass.LT;
                            field.Type = FieldType.Label;
                            // Sets bit 0x10u. The date test further down sets the same bit on
                            // fields it recognises.
                            field.Flags |= 0x10u;
                            continue;
                        }
                    }
                }

                // For unclassified, set to TB unless recognised as a Label or graphical element

                if (field.Class == FieldClass.None)
                    field.Type = FieldType.Unknown;

                // Unclassified fields always come here because their type was just reset to
                // Unknown. Classified fields come here only if no earlier step gave them a type.
                if (field.Type == FieldType.Unknown)
                {
                    if (field.IsZapped)
                    {
                        field.Type = FieldType.NotAControl;
                        continue;
                    }


                    // On a popup, protected fields without text on the border's top row, or on the
                    // row just above Bottom, are zapped.
                    if (m_Screen.IsPopup)
                        if (field.Row == m_Screen.m_PopupBorder.Top || field.Row == m_Screen.m_PopupBorder.Bottom - 1)
                            if (!field.HasText && field.IsProtected)
                            {
                                field.Type = FieldType.NotAControl;
                                field.zap();
                                continue;
                            }

                    // For a subfile scroll field, the result of CheckSubfileScroll is added to the
                    // screen's flags, and the field itself is removed.
                    if (field.Class == FieldClass.SB)
                    {
                        // Handle sub-file scroll fields

                        m_Screen.AddFlag(CheckSubfileScroll(field));
                        field.Type = FieldType.NotAControl;
                        field.zap();
                        continue;
                    }

                    // Protected fields whose class was scanned as an editable control keep that
                    // control type when read-only controls are recognised. Any other class falls
                    // through to the Unknown handling below.
                    if (field.IsProtected && m_Screen.RecogniseExReadOnlyControls)
                    {
                        switch (field.Class)                        
                        {
                            case FieldClass.TB: // Scanned text box that is now readonly
                                field.Type = FieldType.TextBox;
                                break;
                            case FieldClass.ML:
                                field.Type = FieldType.MLE;
                                break;
                            case FieldClass.CO:
                                field.Type = FieldType.ComboBox;
                                break;
                            case FieldClass.CE:
                                field.Type = FieldType.CommandEntry;
                                break;
                            case FieldClass.NU:
                                field.Type = FieldType.NumericCombo;
                                break;
                            case FieldClass.DA: 
                                field.Type = FieldType.DateCombo;
                                break;
                            case FieldClass.LO: 
                                field.Type = FieldType.ComboBox;
                                break;
                            case FieldClass.FL: 
                                field.Type = FieldType.TextBox;
                                break;
                            default:
                                break;
                        }
                    }
                }

                // NOTE: For unknown/undefined protected fields, use label or static unless 
                // they are padding, otherwise command entry or text box

                if (field.Type == FieldType.Unknown)
                {
                    // Protected fields that are padding or invisible are zapped, but CB fields
                    // never are. Other protected fields become Static if their class is ST, and
                    // Label otherwise.
                    if (field.IsProtected)
                    {
                        if (field.Class != FieldClass.CB && (field.IsPadding() || !field.IsVisible))
                        {
                            field.zap();
                        }
                        else
                        {
                            // On an OpenAccess screen, an unclassified protected field with an OA
                            // name is promoted to ST so that it becomes Static.
                            if (m_Screen.IsOpenAccessScreen && field.Class == FieldClass.None && field.OA.Name != null)
                            {
                                field.Class = FieldClass.ST;
                            }
                            field.Type = (field.Class == FieldClass.ST) ? FieldType.Static : FieldType.Label;
                        }
                    }
                    else if (field.Class == FieldClass.CE)
                    {
                        field.Type = FieldType.CommandEntry;
                    }
                    else
                    {
                        // Unprotected fields that are not CE become text boxes, and they get class
                        // TB only when their class is not already known and they are not zapped.
                        field.Type = FieldType.TextBox;

                        if (!field.IsKnown)
                            if (!field.IsZapped)
                                field.Class = FieldClass.TB;
                    }
                }

                // A text box spanning more than one row either becomes an MLE or is split into a
                // chain of one-row text boxes.
                if (field.Type == FieldType.TextBox && field.AlignHeight > 1)
                {
                    // MLE's
                    if (m_Screen.RecogniseMles && (field.Is(FieldClass.ML) || !field.IsRecognised))
                    {
                        field.Type = FieldType.MLE;
                        field.Class = FieldClass.ML;
                    }
                    else
                    {
                        // iLength holds the characters still to place. For example, with length
                        // 200 in an 80-wide window at column 0, the first row keeps 80 and 120
                        // remain for the field found on the next row. The chain goes on only while
                        // the current field still spans more than one row.
                        int iLength = field.Length;
                        HostField fmle = null;
                        HostField fnext = null;

                        fmle = field;

                        while (fmle != null && fmle.AlignHeight > 1)
                        {
                            // The chain stops when no field is found at column 0 of the next row,
                            // or when that field was not zapped.
                            if ((fnext = m_Screen.FindField(fmle.Row + 1, 0)) == null)
                                break;

                            if ((fnext.Flags & FieldFlags.ZAPPED) != FieldFlags.ZAPPED)
                                break;

                            // Each row piece is reset to its InitialText and shrunk to one row.
                            // Its length, width and alignment width all take the clipped length.
                            fmle.Text = fmle.InitialText;
                            fmle.Length = Math.Min(iLength, m_Screen.WindowWidth - fmle.Column);
                            fmle.m_iWidth = fmle.m_iAlignWidth = fmle.Length;
                            fmle.m_iHeight = 1;
                            fmle.m_iAlignHeight = 1;

                            // The zapped field on the next row is revived as a TB text box and
                            // becomes the next piece of the chain.
                            fnext.Type = FieldType.TextBox;
                            fnext.Class = FieldClass.TB;
                            fnext.UnZap();

                            // The new piece is put into the Next links only when the current piece
                            // already has a Next.
                            if (fmle.Next != null)
                            {
                                fnext.Next = fmle.Next;
                                fmle.Next = fnext;
                            }

                            // Math.Max keeps the remaining length from going below zero when a row
                            // takes more than is left.
                            iLength = Math.Max(0, iLength - fmle.Length);

                            fmle = fnext;
                        }
                    }
                }

                // Check data fields for dates - gui only - cuis date fields should have original attributes

                if (field.Type == FieldType.TextBox && !field.IsRecognised && HostScreen.IsGraphicalRecogition(m_Screen) && m_Screen.RecogniseDateFields)
                {
                    // Only unrecognised text boxes on graphical screens are checked. Text that
                    // parses as a date, or an OA data type of "L", makes the field a date combo
                    // and sets bit 0x10u.
                    if (ValidateDate.IsDate(field.Text) || field.OA.DataType == "L")
                    {
                        field.Class = FieldClass.DA;
                        field.Type = FieldType.DateCombo;
                        field.Flags |= 0x10u;
                    }
                }

                // Add options to protected numbers for signed and unsigned numerics

                if (!m_Screen.IsOpenAccessScreen)
                {
                    // On screens that are not OpenAccess, protected original fields with a zero
                    // format code get zero fill when their text is numeric. Signed text also gets
                    // the signed shift edit, and the two checks can both apply.
                    if (field.IsOriginal && field.IsProtected && (field.FieldFormatWord.CodeId == 0))
                    {
                        if (IsSignedNum(m_Screen, field.Text))
                        {
                            field.FieldFormatWord.FieldShiftEdit = FieldShiftEditCodes.Signed;
                            field.FieldFormatWord.RightAdjustFill = RightAdjustFillCodes.ZeroC;
                        }

                        if (IsNum(m_Screen, field.Text))
                        {
                            field.FieldFormatWord.RightAdjustFill = RightAdjustFillCodes.ZeroC;
                        }
                    }
                }
                else
                {
                    // On OpenAccess screens, every numeric field gets zero fill regardless of its
                    // protection.
                    if (field.IsNumeric)
                    {
                        field.FieldFormatWord.RightAdjustFill = RightAdjustFillCodes.ZeroC;
                    }
                }
            }

            //  Check field splits between fields

            for (int i = 0; i < m_Screen.FieldCount; i++)
            {
                // When CheckWrongSplit merges a field it deletes the field after it, so i-- checks
                // the same field again against its new neighbour. This way three pieces join in
                // two rounds.
                if (CheckWrongSplit(i))
                    i--;
            }

            // Grid alignment runs only for screens that are not OpenAccess, and only for grids
            // that are not zapped.
            if (!m_Screen.IsOpenAccessScreen)
            {
                // Every DataGrid should have ML,numeric flags copied from suitable grid cell

                for (int i = 0; i < m_Screen.FieldCount; i++)
                {
                    HostField fieldGrid = m_Screen.Fields[i];

                    if (fieldGrid.IsZapped || fieldGrid.Type != FieldType.DataGrid)
                        continue;

                    int iStartCellRow = -1;
                    int iLastCellRow = -1;
                    int iStartCell, iLengthCell;
                    bool bFound;

                    // Find cell range of this data grid (based on indexes into screen.Fields[])

                    for (int j = 0; j < m_Screen.FieldCount; j++)
                    {
                        HostField fieldTest = m_Screen.Fields[j];

                        if (fieldTest.IsZapped)
                            continue;

                        if (fieldTest.Link != fieldGrid)
                            continue;

                        if (fieldTest.Type == FieldType.DataGridCell || fieldTest.Type == FieldType.DataGridHeader)
                        {
                            // Records the first and last index of the unzapped cells and headers
                            // linked to this grid. Fields in between that belong elsewhere are
                            // skipped by the Link checks in each pass.
                            if (iStartCellRow == -1)
                                iStartCellRow = j;

                            iLastCellRow = j;
                        }
                    }

                    // Check this grid to see if it has datagrid cell fields

                    if (iStartCellRow == -1)
                        continue; // no cells

                    // Set all datagrid cells/column headings to not right aligned

                    for (int j = iStartCellRow; j <= iLastCellRow; j++)
                        m_Screen.Fields[j].Flags &= ~0x4u;

                    // PASS 1 - Set grid columns to ML or numeric flag where these properties are consistent in every row

                    for (int j = iStartCellRow; j <= iLastCellRow; j++)
                    {
                        HostField fieldCol = m_Screen.Fields[j];

                        if (fieldCol.IsZapped)
                            continue;

                        if (fieldCol.Link != fieldGrid)
                            continue;

                        if (fieldCol.Type != FieldType.DataGridCell)
                            continue;

                        // Cells already aligned as part of an earlier column sweep are skipped, so
                        // each column is handled from its first unmarked cell.
                        if ((fieldCol.Flags & FieldFlags.DONE) == FieldFlags.DONE)
                            continue; // ignore already done

                        // When a cell starts at column 1 and bit 0x100000u is set in the screen
                        // cell at column 0 of its row, the cell is measured from column 0 with one
                        // more character. For example, column 1 with length 10 becomes start 0
                        // with length 11, so rows with and without that leading character compare
                        // equal.
                        if (fieldCol.Column == 1 && (m_Screen.Cell(fieldCol.Row * m_Screen.PSColumns) & 0x100000u) == 0x100000u)
                        {
                            iStartCell = 0;
                            iLengthCell = fieldCol.Length + 1;
                        }
                        else
                        {
                            iStartCell = fieldCol.Column;
                            iLengthCell = fieldCol.Length;
                        }

                        // This search looks for any cell in the same column, from this row
                        // downwards, that looks string based. Finding one makes the whole column
                        // left adjusted.
                        bFound = false;

                        for (int k = j; k <= iLastCellRow; k++)
                        {
                            HostField fieldTest = m_Screen.Fields[k];

                            if (fieldTest.IsZapped)
                                continue;

                            if (fieldTest.Link != fieldGrid)
                                continue;

                            if (fieldTest.Type != FieldType.DataGridCell)
                                continue;

                            int iColumn = fieldTest.Column;
                            int iLength = fieldTest.Length;

                            if (iColumn == 1 && (m_Screen.Cell(fieldTest.Row * m_Screen.PSColumns) & 0x100000u) == 0x100000u)
                            {
                                iColumn = 0;
                                iLength++; // +1 because this is the extra grph char
                            }

                            if (iColumn != iStartCell || iLength != iLengthCell)
                                continue;

                            // Starts true for a cell that is neither numeric nor right aligned by
                            // its format word. It only counts when the cell is protected, has text
                            // and has no positive format code.
                            bool bRightAligned = !fieldTest.IsNumeric && !fieldTest.FieldFormatWord.IsRightAligned;

                            // A scanned cell in this column that is not right aligned (or only holds -/* signs etc) marks the column as string based

                            if (fieldTest.HasText && (fieldTest.FieldFormatWord.CodeId <= 0) && fieldTest.IsProtected)
                            {
                                // Text that IsRightAligned reports as right aligned clears the
                                // flag. Otherwise, text made only of -, +, * or = sets it, and an
                                // empty VisibleText also passes that loop. A date without a
                                // trailing blank clears it again.
                                if (IsRightAligned(fieldTest))
                                {
                                    bRightAligned = false;
                                }
                                else
                                {
                                    string strVisibleText = fieldTest.VisibleText;
                                    string strSubs = "-+*=";
                                    int iCharIndex;

                                    for (iCharIndex = 0; iCharIndex < strVisibleText.Length; iCharIndex++)
                                    {
                                        if (strSubs.IndexOf(strVisibleText[iCharIndex]) == -1)
                                            break;
                                    }

                                    if (iCharIndex >= strVisibleText.Length) // row contains "----" or similar, so will match anything
                                        bRightAligned = true;

                                    // Check date, but only unless it has trailing blank so "*/da___" date placeholder filler doesn't trigger

                                    if (ValidateDate.IsDate(strVisibleText) && !strVisibleText.EndsWith(" ", StringComparison.Ordinal))
                                        bRightAligned = false;

                                }

                                // The first string-like cell found ends the search for the column.
                                if (bRightAligned)
                                {
                                    bFound = true;
                                    break;
                                }
                            }
                        }
                        // align all the cells in this column from this row on

                        for (int k = j; k <= iLastCellRow; k++)
                        {
                            HostField fieldTest = m_Screen.Fields[k];

                            if (fieldTest.IsZapped)
                                continue;

                            if (fieldTest.Link != fieldGrid)
                                continue;

                            if (fieldTest.Type != FieldType.DataGridCell)
                                continue;

                            // The same column normalisation as above applies here, so the cells
                            // matched below are the ones measured the same way as the column's
                            // first cell.
                            int iColumn = fieldTest.Column;
                            int iLength = fieldTest.Length;

                            if (iColumn == 1 && (m_Screen.Cell(fieldTest.Row * m_Screen.PSColumns) & 0x100000u) == 0x100000u)
                            {
                                iColumn = 0;
                                iLength++; // +1 because this is the extra grph char
                            }

                            // cell in this column, or an adjacent one?

                            if (iColumn != iStartCell)
                                continue;

                            // The start column must match exactly, but the length may differ by
                            // one. A column measured as 10 accepts cells of length 9 to 11.
                            if ((iLength < iLengthCell - 1) || (iLength > iLengthCell + 1))
                                continue;

                            // Cells with a positive format code keep their own adjust setting, and
                            // they are not marked as aligned either.
                            if (fieldTest.FieldFormatWord.Ffw.codeid > 0)
                                continue;

                            // if bFound = there exist a cell in this column and other rows that looks string based
                            if (bFound)
                            {
                                // If any string-like cell was found, every matching cell is left
                                // adjusted. Otherwise, cells not already right aligned get zero
                                // fill. In both cases the cell is marked so that the outer loop
                                // skips it.
                                fieldTest.FieldFormatWord.RightAdjustFill = RightAdjustFillCodes.LeftAdjustC;	// left adjust columns where some rows are string based
                            }
                            else if (!fieldTest.FieldFormatWord.IsRightAligned)
                            {
                                fieldTest.FieldFormatWord.RightAdjustFill = RightAdjustFillCodes.ZeroC;			// match - so set numeric flag
                            }

                            // flag this cell as done
                            fieldTest.Flags |= 0x4u;
                        }
                    }

                    // PASS 2 - Set header column to ML or numeric flags in consistently with cell data for this column

                    for (int j = iStartCellRow; j <= iLastCellRow; j++)
                    {
                        HostField fieldHeader1 = m_Screen.Fields[j];

                        if (fieldHeader1.IsZapped)
                            continue;

                        if (fieldHeader1.Link != fieldGrid)
                            continue;

                        if (fieldHeader1.Type != FieldType.DataGridHeader)
                            continue;

                        if ((fieldHeader1.Flags & FieldFlags.DONE) == FieldFlags.DONE)
                            continue;

                        // Each unmarked header takes its column and length from itself and looks
                        // for a cell near it at or after its own index.
                        iStartCell = fieldHeader1.Column;
                        iLengthCell = fieldHeader1.Length;
                        bool bRightAligned = false;
                        bool bMatchFound = false;

                        // Find a cell in this column and note its orientation
     
                        for (int k = j; k <= iLastCellRow; k++)
                        {
                            HostField fieldTest = m_Screen.Fields[k];

                            if (fieldTest.IsZapped)
                                continue;

                            if (fieldTest.Link != fieldGrid)
                                continue;

                            if (fieldTest.Type != FieldType.DataGridCell)
                                continue;

                            int iColumn = fieldTest.Column;
                            int iLength = fieldTest.Length;

                            // A cell matches when both its column and its length are within one of
                            // the header's. Only the first match is used.
                            if (iColumn < iStartCell - 1 || iColumn > iStartCell + 1)
                                continue;

                            if (iLength < iLengthCell - 1 || iLength > iLengthCell + 1)
                                continue;

                            // Holds true when the matched cell is not right aligned. In that case
                            // the headers are left adjusted; otherwise they get zero fill unless
                            // they are already right aligned.
                            bRightAligned = !fieldTest.FieldFormatWord.IsRightAligned;
                            bMatchFound = true;
                            break;
                        }

                        // Headers with no nearby cell keep their format unchanged.
                        if (!bMatchFound)
                            continue;

                        // Align the header columns based on this found cell

                        for (int k = j; k <= iLastCellRow; k++)
                        {
                            HostField fieldTest = m_Screen.Fields[k];

                            if (fieldTest.IsZapped)
                                continue;

                            if (fieldTest.Link != fieldGrid)
                                continue;

                            if (fieldTest.Type != FieldType.DataGridHeader)
                                continue;

                            // Unlike the cell search, the headers updated here must match the
                            // column and length exactly. Headers with a positive format code are
                            // left alone.
                            if (fieldTest.Column != iStartCell)
                                continue;

                            if (fieldTest.Length != iLengthCell)
                                continue;

                            if (fieldTest.FieldFormatWord.CodeId > 0)
                                continue;

                            if (bRightAligned)
                            {
                                fieldTest.FieldFormatWord.RightAdjustFill = RightAdjustFillCodes.LeftAdjustC;	// left adjust columns where some rows are string based
                            }
                            else if (!fieldTest.FieldFormatWord.IsRightAligned)
                            {
                                fieldTest.FieldFormatWord.RightAdjustFill = RightAdjustFillCodes.ZeroC;			// match - so set numeric flag
                            }
        
                            fieldTest.Flags |= 0x4u;
                        }
                    }
                }
            }

            // The final pass over all fields trims text, sets m_xAlign, strips mnemonics and glues
            // separated commas.
            for (int i = 0; i < m_Screen.FieldCount; i++)
            {
                HostField field = m_Screen.Fields[i];

                // Unprotected fields always lose trailing blanks, and leading blanks too when
                // right aligned. InitialText is then set to the trimmed text.
                if (!field.IsProtected)
                {
                    if (field.FieldFormatWord.IsRightAligned)
                    {
                        field.Text = field.Text.TrimStart();
                    }

                    field.Text = field.Text.TrimEnd();
                    field.InitialText = field.Text;
                }
                else if (field.Class != FieldClass.CB)
                {
                    // Protected fields other than CB keep their blanks when shown in reverse image
                    // or underlined, since their blanks are visible there.
                    if (field.FieldFormatWord.IsRightAligned && !field.HostAttribute.IsReverseImage && !field.HostAttribute.IsUnderlined)
                    {
                        field.Text = field.Text.TrimStart();
                    }

                    if (!field.IsNumeric)
                    {
                        if (!field.HostAttribute.IsReverseImage && !field.HostAttribute.IsUnderlined)
                        {
                            //If the field is RTL, trim off the left blanks and pad the right
                            field.Text = field.IsRightToLeft ? field.Text.TrimStart() : field.Text.TrimEnd();
                        }
                    }
                    else
                    {
                        if (!field.HostAttribute.IsReverseImage && !field.HostAttribute.IsUnderlined)
                        {
                            // For numeric fields, m_xAlign starts as the count of trailing blanks
                            // removed. It is zero for signed HF fields and for reverse or
                            // underlined fields, which are not trimmed.
                            if (field.Class != FieldClass.HF || field.FieldFormatWord.FieldShiftEdit != FieldShiftEditCodes.Signed)
                            {
                                int iLength = field.Text.Length;

                                field.Text = field.Text.TrimEnd();
                                field.m_xAlign = iLength - field.Text.Length;
                            }
                            else
                            {
                                field.m_xAlign = 0;
                            }
                        }
                        else
                        {
                            field.m_xAlign = 0;
                        }

                        // Adds to m_xAlign the number of characters from the decimal symbol to the
                        // end of the text. The scan runs backwards and remembers the position just
                        // after the rightmost digit.
                        string sDecSym = m_Screen.DecimalSymbol;

                        string sText = field.Text;
                        int j = sText.Length - sDecSym.Length;

                        int iLpLast = -1;

                        // With "." as the symbol, "1,234.56" stops at index 5 and adds 8 - 5 = 3.
                        // In "12 CR" no symbol is found, so j becomes 2 (just after the last
                        // digit) and 5 - 2 = 3 is added. In "1234", 4 - 4 adds 0.
                        while (j >= 0 && string.Compare(sDecSym, sText.Substring(j, sDecSym.Length), StringComparison.OrdinalIgnoreCase) != 0)
                        {
                            if (char.IsDigit(sText[j]))
                            {
                                if (iLpLast == -1)
                                    iLpLast = j + 1;
                            }
                            j--;
                        }

                        if (j < 0)
                        {
                            j = iLpLast != -1 ? iLpLast : sText.Length;
                        }

                        field.m_xAlign += sText.Length - j;
                    }
                }

                // Mnemonic markers are stripped from the text of every field except buttons,
                // labels, frames, option buttons and check boxes.
                if (field.Type != FieldType.CommandButton
                    && field.Type != FieldType.MenuButton
                    && field.Type != FieldType.Label
                    && field.Type != FieldType.Frame
                    && field.Type != FieldType.OptionButton
                    && field.Type != FieldType.CheckBox
                    )
                {
                    field.Text = StringHelper.TrimMnemonics(field.Text);
                }

                // Commas are sometimes identified as separate fields
                // "1,000,000" -> "1", " ", ",", " ", "000" etc, so glue them together

                if (i < m_Screen.FieldCount - 2)
                {
                    // The guard makes sure that both following fields exist. The comma is only
                    // appended to this label: the zapped middle field and the label after it are
                    // not changed.
                    HostField fieldNext = m_Screen.Fields[i + 1];
                    HostField fieldNextNext = m_Screen.Fields[i + 2];

                    if (field.Is(FieldClass.LA) || field.Is(FieldClass.NC))
                    {
                        if (fieldNextNext.Is(FieldClass.LA) || fieldNextNext.Is(FieldClass.NC))
                        {
                            if ((field.Type == FieldType.Label) && !field.IsZapped &&
                                 (fieldNextNext.Type == FieldType.Label) && !fieldNextNext.IsZapped &&
                                 fieldNext.IsZapped && !fieldNext.IsIdentified)
                            {
                                string sNext = fieldNext.Text.TrimEnd();

                                if (",".Equals(sNext))
                                {
                                    field.Text = field.Text + sNext;
                                }
                            }
                        }
                    }
                }
            }

            // On graphical screens, PageUp and PageDown function key fields are zapped when they
            // were not added and bit 0x1000000u is not set.
            if (HostScreen.IsGraphicalRecogition(m_Screen))
            {
                for (int i = m_Screen.FieldCount - 1; i >= 0; i--)
                {
                    HostField field = m_Screen.Fields[i];

                    if (field.Class == FieldClass.FK && (field.Key == (int)VirtualKey.PageDown || field.Key == (int)VirtualKey.PageUp))
                    {
                        if (((field.Flags & FieldFlags.ADDED) != FieldFlags.ADDED)
                            && ((field.Flags & 0x1000000u) != 0x1000000u))
                        {
                            field.Class = FieldClass.NotAControl;
                            field.Type = FieldType.NotAControl;
                            field.zap();
                        }
                    }
                }
            }

            // CheckFunctionKeyOrder is called once, with the index of the first FK field, and not
            // at all if there is none.
            for (int i = 0; i < m_Screen.FieldCount; i++)
            {
                if (m_Screen.Fields[i].Class == FieldClass.FK)
                {
                    CheckFunctionKeyOrder(i);
                    break;
                }
            }
            // These two calls run last, after every type, class and text on the screen has been
            // settled.
            m_Screen.ResetRows();
            m_Screen.ApplyTempProps();
        }

        /// <summary>
        /// Works only on unrecognised Label fields that are not zapped, not CB, FC or LE, and not
        /// shown in reverse image or underlined.
        /// </summary>
        private void CheckStaticSpaces()
        {
            for (int i = 0; i < m_Screen.FieldCount; i++)
            {
                HostField field = m_Screen.Fields[i];
                if (field.IsZapped)
                    continue;
                if (field.Class == FieldClass.CB)
                    continue;
                if (field.Class == FieldClass.FC)
                    continue;
                if (field.Class == FieldClass.LE)
                    continue;
                if (field.Type != FieldType.Label)
                    continue;
                if (field.IsRecognised)
                    continue;
                if (field.HostAttribute.IsReverseImage || field.HostAttribute.IsUnderlined)
                    continue;

                // An empty label is zapped only when it was not added, is protected and lacks the
                // hfpViewOnly property. All empty labels stop here either way.
                if (!field.HasText)
                {
                    if (!field.IsAdded)
                        if (field.IsProtected)
                        {
                            if (!field.GetBoolean(FieldPropertyCodes.hfpViewOnly, false))
                                field.zap();
                        }

                    continue;
                }

                // When SplitSpaces reports a split, the code takes the field at i + 1 as the piece
                // split off and gives it this label's class and type. The loop then visits that
                // piece next, so it can be split again.
                if (!SplitSpaces(field, 3, 0))
                    continue;

                HostField newField = m_Screen.Fields[i + 1];
                newField.Class = field.Class;
                newField.Type = field.Type;
            }
        }

        /// <summary>
        /// Returns true after merging field iField with a later field on the same row and deleting
        /// that later field. The caller must then revisit the same index.
        /// </summary>
        private bool CheckWrongSplit(int iField)
        {
            bool bFound = false;
            HostField one = m_Screen.Fields[iField];
            HostField two = null;

            HostField field;
            int j;
            // The scan stops with false at the first field on another row, or at the first field
            // starting past the end of one's original length. Otherwise it stops at the first
            // field flagged SPLIT.
            for (j = iField + 1; j < m_Screen.FieldCount; j++)
            {
                two = m_Screen.Fields[j];

                if (two.Row != one.Row)
                    return false;

                if (two.Column > one.Column + one.OriginalLength)
                    return false;

                if ((two.Flags & FieldFlags.SPLIT) == FieldFlags.SPLIT)
                    break;
            }

            if (j >= m_Screen.FieldCount)
                return false;

            if (one.Row != two?.Row)
                return false;

            if (one.Length == 0 || two.Length == 0)
                return false;

            // Fields that overlap are never merged.
            if (one.Column + one.Length > two.Column)
                return false; // Out of order - Okay for cuis as fields auto sorted later on

            // Scans back from the end of the list over the run of Unknown-class fields only, and
            // stops at the first classified one. An Unknown field that covers exactly the merged
            // span lets the merge skip the type checks below.
            for (int k = m_Screen.FieldCount - 1; k >= 0; k--)
            {
                field = m_Screen.Fields[k];

                if (field.Class != FieldClass.Unknown)
                    break;

                if (field.Row == one.Row && field.Column == one.Column && field.Length == (two.Column - one.Column + two.Length))
                {
                    bFound = true;
                    break;
                }
            }

            // Without such a covering field, both fields must be unzapped, unrecognised and of the
            // same type, and that type must be Label, DataGridHeader or DataGridCell.
            if (!bFound)
            {
                if (one.IsZapped || two.IsZapped)
                    return false;

                if (one.IsRecognised || two.IsRecognised)
                    return false;

                if (one.Type != two.Type)
                    return false;

                if (one.Type != FieldType.Label && one.Type != FieldType.DataGridHeader && one.Type != FieldType.DataGridCell)
                    return false;
            }

            if (one.Class == FieldClass.SF || two.Class == FieldClass.SF)
                return false;

            // Although field could end on multiple rows - only recognising on a single row currently.
            // So restricting to cocatenating (mainly label) fields for now
            if (one.GetSize() > 1 || two.GetSize() > 1)
                return false;

            // The merged length runs from one's start to two's end. For one at column 10 and two
            // at column 16 with length 4, it is 10; all width and length values take it.
            one.Length = two.Column - one.Column + two.Length;
            one.m_iAlignLen = one.Length;
            one.m_iWidth = one.Length;
            one.m_iAlignWidth = one.Length;
            one.m_iOutLen = one.Length;

            // Blanks fill the text up to two's start column. If one is "Total" at column 10, one
            // blank is added before two's text, because two starts at column 16.
            for (int iCol = one.Column + one.Text.Length; iCol < two.Column; iCol++)
            {
                one.Text = one.Text + " ";
            }

            one.Text = one.Text + two.Text;
            one.InitialText = one.Text;

            // If one was zapped but two was not, the merged field takes two's class, type and
            // flags so that it stays visible.
            if (one.IsZapped)
                if (!two.IsZapped)
                {
                    one.Class = two.Class;
                    one.Type = two.Type;
                    one.Flags = two.Flags;
                }

            m_Screen.DeleteField(two);

            return true;
        }

        /// <summary>
        /// Runs the range check and throws away the parsed bounds and position.
        /// </summary>
        private bool ChkIntRange(string value, string choices, bool bValidate)
        {
            int pMin = 0, pMax = 0, pPos = 0;

            return ChkIntRange(value, choices, ref pMin, ref pMax, ref pPos, bValidate);
        }

        /// <summary>
        /// Accepts a choice string of optional blanks, an optional '-', digits, blanks, '-',
        /// blanks, an optional '-', digits and trailing blanks; any '|' rejects it. For example,
        /// "-5 - 10" gives min -5 and max 10. The ref outputs are written only when the method
        /// returns true.
        /// </summary>
        private bool ChkIntRange(string value, string choices, ref int pMin, ref int pMax, ref int pPos, bool bValidate)
        {
            long iMin = 0L;
            long iMax = 0L;
            long iPos = 0L;

            long iSign = 1L;

            if (string.IsNullOrEmpty(choices))
                return false;

            // The code treats an index at or past the end of the string as "only blanks remain".
            int i = StringHelper.FirstNonBlank(choices);

            if (choices.IndexOf('|') != -1)
                return false;

            if (i >= choices.Length)
                return false;

            if (choices[i] == '-')
            {
                iSign = -1;
                i++;
            }

            if (i >= choices.Length)
                return false;

            if (!char.IsDigit(choices[i]))
                return false;

            while (i < choices.Length && char.IsDigit(choices[i]))
            {
                iMin = 10 * iMin + (choices[i] - '0');
                i++;
            }

            iMin = iMin * iSign;

            i = StringHelper.FirstNonBlank(choices, i);

            if (i >= choices.Length)
                return false;

            if (choices[i] != '-')
                return false;

            i = StringHelper.FirstNonBlank(choices, i + 1);

            if (i >= choices.Length)
                return false;

            iSign = 1L;

            if (choices[i] == '-')
            {
                iSign = -1;
                i++;
            }

            if (i >= choices.Length)
                return false;

            if (!char.IsDigit(choices[i]))
                return false;

            while (i < choices.Length && char.IsDigit(choices[i]))
            {
                iMax = 10 * iMax + (choices[i] - '0');
                i++;
            }

            iMax = iMax * iSign;

            i = StringHelper.FirstNonBlank(choices, i);

            if (i != choices.Length)
                return false;

            // A blank value takes the position iMin. A lone '-' gives the negated minimum, so with
            // a minimum of 3 the position is -3. Otherwise the value must be an optional '-'
            // followed by digits and trailing blanks.
            i = StringHelper.FirstNonBlank(value);

            if (i >= value.Length)
            {
                iPos = iMin;
            }
            else
            {
                iSign = 1;

                if (value[i] == '-')
                {
                    iSign = -1;
                    i++;
                }

                if (i >= value.Length)
                {
                    iPos = iMin * iSign;
                }
                else
                {
                    if (!char.IsDigit(value[i]))
                        return false;

                    while (i < value.Length && char.IsDigit(value[i]))
                    {
                        iPos = 10 * iPos + (value[i] - '0');
                        i++;
                    }

                    iPos = iPos * iSign;

                    i = StringHelper.FirstNonBlank(value, i);

                    if (i != value.Length)
                        return false;
                }
            }

            // Reversed bounds are swapped, so "10 - 1" is treated as 1 to 10.
            if (iMin > iMax)
            {
                long tmp = iMax;
                iMax = iMin;
                iMin = tmp;
            }

            // Both bounds must lie within ±32767, the span must not exceed 32767, and the bounds
            // must differ. So "-20000 - 20000" fails because its span is 40000.
            if (iMin < -32767 || iMin > 32767) return false;
            if (iMax < -32767 || iMax > 32767) return false;

            if (iMax - iMin > 32767)
                return false;

            if (iMax == iMin)
                return false;

            // The position is checked against the bounds only when bValidate is set; otherwise any
            // parsed position is returned.
            if (bValidate)
            {
                if (iPos < iMin || iPos > iMax)
                    return false;
            }

            pMin = (int)iMin;
            pMax = (int)iMax;
            pPos = (int)iPos;

            return true;
        }
    }
}
