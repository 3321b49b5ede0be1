using System;
using System.Linq;
using ixrinia.Communications;
using ixrinia.Recognition;
using ixrinia.Repository.Interfaces;

namespace ixrinia.OpenAccess
{
  /// <summary>
  /// The screen fields JobData makes from its format data: one host field per record format field,
  /// the subfile more/bottom markers and the message line.
  /// </summary>
  public sealed partial class JobData
  {
    /// <summary>
    /// Creates the host field of one record format field with its value, attributes and keywords,
    /// or returns null when the field's condition is off. Subfile records are placed one fold below
    /// the other from the first record shown. firstFieldRow is the row of the format's first field
    /// (-1 for rows loaded later); positions are taken from the format as they are.
    /// </summary>
    public HostField ApplyFieldData(HostScreen screen, RecordFormatData fmtData, RecordFormatField fmtField, int firstFieldRow)
    {
      RecordFormat fmt = fmtData.RecordFormat;
      if (!EvaluateCondition(fmtField.Condition, fmtData.Indicators, fmt.ScreenMode, OpenAccessJob.Logger))
      {
        return null;
      }

      RecordFormatFieldData fldData = string.IsNullOrEmpty(fmtField.Name) ? null : fmtData.GetFieldData(fmtField.Name);

      int rowOffset = 0;
      if (fmt.Type == "SFL" && fmtData.Subfile != null && fmtData.RecordNumber >= 0)
      {
        rowOffset = (fmtData.RecordNumber - fmtData.Subfile.FirstRecord - fmtData.Subfile.ScrollIndex) * fmtData.Subfile.FoldSize;
      }

      HostField field = CreateHostField(screen, fmtData, fmtField, rowOffset);
      field.OA.DataType = fmtField.DataType;
      field.OA.CCSID = fmtField.CCSID != 0 ? fmtField.CCSID : fmtData.CCSID;
      if (fmt.Type == "SFL")
      {
        field.OA.SubfileRow = fmtData.RecordNumber;
      }

      if (fmtField.Usage == Usage.Input || fmtField.Usage == Usage.Both)
      {
        field.HostAttribute = screen.OA.DefaultInputAttribute;
        field.FieldFormatWord = screen.OA.DefaultInputFFW;
        field.FieldFormatWord.FieldShiftEdit = GetFieldShift(fmtField.DataType);
        field.Class = FieldClass.EntryField;
      }
      else
      {
        field.HostAttribute = new HostAttribute(HostColors.Green) { IsProtected = true };
        field.Class = string.IsNullOrEmpty(fmtField.Name) ? FieldClass.Literal : FieldClass.OutputField;
      }

      if (fldData != null)
      {
        if (fldData.ID == 0)
        {
          fldData.ID = NextFieldDataID++;
        }
        field.OA.FieldDataID = fldData.ID;
      }

      var contexts = fmtField.Keywords.Select(keyword => new RecordFormatFieldKeywordcontext(this, keyword, screen, field, fmtData, fldData)
      {
        IsActive = EvaluateCondition(keyword.Condition, fmtData.Indicators, fmt.ScreenMode, OpenAccessJob.Logger)
      }).ToList();

      // Formats, edit codes and defaults first, then the value, then the other keywords.
      foreach (var context in contexts)
      {
        fmtField.PreApplyKeyword(context);
      }
      if (fldData != null)
      {
        ApplyFieldText(field, fmtData, fldData);
      }
      foreach (var context in contexts)
      {
        fmtField.ApplyKeyword(context);
      }

      return field;
    }

    /// <summary>
    /// The 5250 field shift of a DDS keyboard shift (data type) for input fields.
    /// </summary>
    private static FieldShiftEditCodes GetFieldShift(string dataType)
    {
      switch (dataType)
      {
        case "X": return FieldShiftEditCodes.AlphabeticOnly;
        case "N":
        case "F": return FieldShiftEditCodes.NumericShift;
        case "Y":
        case "M": return FieldShiftEditCodes.NumericData;
        case "W": return FieldShiftEditCodes.KatakanaShift;
        case "D": return FieldShiftEditCodes.DigitsOnly;
        case "S": return FieldShiftEditCodes.SignedNumeric;
        default: return FieldShiftEditCodes.AllCharacters;
      }
    }

    /// <summary>
    /// Shows the subfile's more marker, or its bottom marker at the end, right-aligned on the last
    /// subfile row. A blank marker shows nothing.
    /// </summary>
    private void CreateSubfileMarkerField(HostScreen screen, Subfile subfile)
    {
      if (subfile.RecordFormat == null || screen.OA.IsGenerated)
      {
        return;
      }
      string marker = subfile.IsAtEnd ? subfile.BottomMarker : subfile.MoreMarker;
      if (string.IsNullOrWhiteSpace(marker))
      {
        return;
      }

      int row = screen.WindowRow + subfile.RecordFormat.EndRow;
      int column = Math.Max(0, screen.WindowColumn + screen.WindowWidth - marker.Length - 1);
      CreateTextField(screen, row, column, marker, FieldClass.SubfileMarker, new HostAttribute(HostColors.White) { IsProtected = true });
    }

    /// <summary>
    /// Shows the current error message on the message row: the MSGLOC row, or else the last row of
    /// the window.
    /// </summary>
    private void CreateErrorField(HostScreen screen)
    {
      int row = screen.ErrorMessageRow >= 0 ? screen.ErrorMessageRow : screen.WindowRow + screen.WindowHeight - 1;
      int index = Math.Min(MessageScrollIndex, m_ErrorMessages.Count - 1);
      string text = m_ErrorMessages[index].Text ?? string.Empty;
      int width = screen.PSColumns - screen.WindowColumn - 1;
      if (text.Length > width)
      {
        text = text.Substring(0, width);
      }
      if (text.Length == 0)
      {
        return;
      }
      CreateTextField(screen, row, screen.WindowColumn + 1, text, FieldClass.Message, new HostAttribute(HostColors.White) { IsProtected = true, IsHighIntensity = true });
    }

    private void CreateTextField(HostScreen screen, int row, int column, string text, FieldClass fieldClass, HostAttribute hostAttribute)
    {
      HostField field = new HostField(screen);
      field.Row = field.OutRow = field.AlignRow = row;
      field.Column = field.OutColumn = field.AlignColumn = column;
      field.Length = field.OutLength = field.AlignLength = field.AlignWidth = text.Length;
      field.AlignHeight = 1;
      field.HostAttribute = hostAttribute;
      field.Class = fieldClass;
      field.Text = field.InitialText = text;
      field.IsOriginal = true;
      field.Flags |= 0x4u;
      screen.AddFieldAt(field, row, column);
      ApplyFieldToPresentationSpace(field);
    }
  }
}
