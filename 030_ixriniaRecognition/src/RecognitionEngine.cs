using System;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;
using ixrinia.Repository.Interfaces;
using ixrinia.Communications;
using ixrinia.Objects;
using System.Text;
using System.Diagnostics;
using System.Collections.Generic;

namespace ixrinia.Recognition
{
  /// <summary>
  /// Collection of methods used to recognise various aspects of the host
  /// screen.
  /// </summary>
  public partial class RecognitionEngine
  {
    /// <summary>
    /// The maximum number of menus expected on the host menu screen.
    /// </summary>
    private const int MAXMENUS = 81;

    /// <summary>
    /// Indexes 0 to 7 for the eight border pieces, corners and edges, ordered from the top-left
    /// corner to the bottom-right corner.
    /// </summary>
    public const int TL_CNR = 0;
    public const int T_EDGE = 1;
    public const int TR_CNR = 2;
    public const int L_EDGE = 3;
    public const int R_EDGE = 4;
    public const int BL_CNR = 5;
    public const int B_EDGE = 6;
    public const int BR_CNR = 7;

    public const int MINWIDTH = 10;
    public const int MINHEIGHT = 3;

    public const int BORDER_NONE = 0;
    public const int BORDER_REVCHAR = 1;
    public const int BORDER_REVATTR = 2;
    public const int BORDER_ATTR = 3;
    public const int BORDER_CHAR = 4;

    /// <summary>
    /// Sentinel values at the top of the uint range, counting down from 0xFFFFFFFF.
    /// </summary>
    public const uint PS_UNKNOWN = 0xFFFFFFFF;
    public const uint PS_MIXEDCOLORS = 0xFFFFFFFE;
    public const uint PS_MIXEDINTENSITY = 0xFFFFFFFD;

    private IRepository m_SidRepository;
    private HostScreenHistory m_HostScreenHistory;
    private uint m_Locale;		// Locale of our recognition.
    private Int16 m_HostPage;		// HostPage is for page break recognition.

    private HostScreen m_Screen;	// A copy of the host screen to scribble on.

    // These are used in recognising menu selections on the menu screen.
    private int m_ChoiceMapLength;
    /// <summary>
    /// DumpChoices reads the first m_ChoiceMapLength entries and draws Delimiter, Portal and
    /// LabelIO as '-', 'C' and 'D'.
    /// </summary>
    private FieldClass[] m_ChoiceMap;
    private int m_MenuEntry1;
    private int m_MenuEntry2;
    private int m_MenuItemCount;
    private int[] m_MenuFields;
    private int[] m_MenuNumbers;
    private bool m_IsMenuSuspect;
    private bool m_IsMenuKnown;
    private bool m_IsMenuIdentified;

    // These are used in recognising sub-screen fields.
    private int m_SubfileCount;
    private int m_iRowHdr;
    private int m_iRowTop;
    private int m_iMinHdr;
    private int m_iMinTop;
    private int m_iMaxTop;
    private int m_iRowBtm;
    private int m_iRowVary; // needed to offset the Y when writing a cell

    private int m_PromptCount;
    private bool m_IsHeaderKnown;
    private bool m_bIsHeaderMaybe;
    private bool m_IsSubfileKnown;
    private bool m_IsSubfileIdentified;
    private RowType[] m_RowType;
    private bool[] m_bRowSure;
    private uint[] m_dwRowColor;
    private int[] m_iRowEdit;
    private bool[] m_bRowText;
    private int[] m_iPatCnt;
    private int[] m_iPatLen;
    private int[] m_iPatVry;
    private uint[] m_pCell;

    // These are used in recognising sub-file fields.
    private List<ISubMarker> m_SubMarkers;
    private List<ICheckValue> m_CheckValues;
    private IBorder[] m_Borders;

    private List<FilterAggregate> m_Filters;

    /// <summary>
    /// Looks only at protected fields that have text and are either not yet known or already link
    /// buttons, and whose text (after leading blanks) starts with `$bmp(` or `$run(`, in any case.
    /// Each such field becomes a LinkButton that the screen update skips.
    /// </summary>
    private void CheckEmbeddedCommands()
    {
      // Utilities.StringHelper.LeftTrim() only work on space, use TrimStart instead.
      for (int iField = 0; iField < m_Screen.FieldCount; iField++)
      {
        HostField F = m_Screen.Fields[iField];

        if (F.Class == FieldClass.LinkButton || !F.IsKnown)
        {
          string s;
          if (!F.IsProtected || !F.HasText)
            continue;

          s = F.Text.TrimStart(' ');

          if (!s.StartsWith("$bmp(", StringComparison.OrdinalIgnoreCase)
              && !s.StartsWith("$run(", StringComparison.OrdinalIgnoreCase))
            continue;

          // When the leading blanks are split off, the field at iField is treated as the blank
          // part and zapped, and processing moves to the next field, which is expected to hold the
          // command text.
          if (SplitLeadingSpaces(F))
          {
            F.zap();
            F = m_Screen.Fields[++iField];
          }
          
          F.Class = FieldClass.LinkButton;
          F.Flags |= FieldFlags.dontUpdateScreen;
          // Re-read the text because F may now be the split-off field.
          s = F.Text.TrimStart(' ');
          if (s.StartsWith("$bmp(", StringComparison.OrdinalIgnoreCase))
          {
            // Example: "$bmp(logo.bmp)" gives "logo.bmp)" here and "logo.bmp" after the cut at
            // ')'. With no ')', the whole remainder is kept as the picture name.
            string sText = s.Substring(5).TrimStart(' ');
            int pEnd = sText.IndexOf(')');
            if (pEnd != -1)
            {
              sText = sText.Substring(0, pEnd);
            }

            F.OutputText = sText;
            F.Text = "";
            F.Type = FieldType.PictureBox;
          }
          else if (s.StartsWith("$run(", StringComparison.OrdinalIgnoreCase))
          {
            // Example: "$run(Save,SAVEMAC)" splits at the comma into Text "Save" and OutputText
            // "SAVEMAC". With no comma, or no ')' after it, Text and OutputText are left as they
            // were, but the field still becomes a command button.
            string sText = s.Substring(5).TrimStart(' ');
            int pEnd = sText.IndexOf(',');

            if (pEnd != -1)
            {
              string sMacr0;
              sMacr0 = sText.Substring(pEnd + 1);
              sText = sText.Substring(0, pEnd);
              pEnd = sMacr0.IndexOf(')');
              if (pEnd != -1)
              {
                sMacr0 = sMacr0.Substring(0, pEnd);
                F.Text = sText;
                F.OutputText = sMacr0;
              }
            }

            F.Type = FieldType.CommandButton;
            F.m_iKey = 0;
          }
        }
      }
    }

    /// <summary>
    /// Picks at most one field as the error message (class ErrInfo, type ErrorMessage). It also
    /// decides whether the screen carries the HostErrMsg and HasFnKeys flags. erow holds a field
    /// index, not a row.
    /// </summary>
    private void CheckErrorLine()
    {
      int iField;
      int j;
      int iRow;
      int iFirst;
      int iLast;
      int erow = -1;
      bool bIdentified = false;
      bool bNotSure = false;
      bool bTelnetID = false;

      if (RecognitionEngine.FULLDUMP)
        DebugSingleton.Trace(LogCategory.StatusInformation,
          ">>> Recognising error message");

      // On 25- and 28-row screens the last row (24 or 27) is taken as the error row, which puts
      // the method into the telnet-row branch below.
      if (m_Screen.LogicalRows == 25 || m_Screen.LogicalRows == 28)
        m_Screen.ErrorMessageRow = m_Screen.LogicalRows - 1;
      
      // Both flags are cleared first so that only this pass sets them, except on open access
      // screens.
      if (!m_Screen.IsOpenAccessScreen)
      {
        m_Screen.RemoveFlag(ScreenFlags.HostErrMsg);
        m_Screen.RemoveFlag(ScreenFlags.HasFnKeys);
      }

      // A field already classed ErrInfo wins outright, and any later ErrInfo fields are zapped so
      // that only one message remains.
      for (iField = 0; iField < m_Screen.FieldCount; iField++)
      {
        HostField F = m_Screen.Fields[iField];
        if (F.Is(FieldClass.ErrInfo))
        {
          if (!bIdentified)
          {
            bIdentified = true;
            erow = iField;
            if (RecognitionEngine.DEBUG_ERRMSG)
              DebugSingleton.Trace(LogCategory.StatusInformation,
                string.Format("+++ Identified error message located at field {0}", iField));
          }
          else
            F.zap(); // remove extra copies of the error message
        }
      }

      // When an error row is known, only that row is examined. A row outside WindowRow-1 to
      // WindowRow+WindowHeight switches on the telnet field tests. Example: WindowRow 2,
      // WindowHeight 20 accepts rows 1 to 22, so row 23 sets bTelnetID.
      if (m_Screen.ErrorMessageRow != -1)
      {
        bNotSure = true;
        if (m_Screen.ErrorMessageRow < m_Screen.WindowRow - 1 ||
          m_Screen.ErrorMessageRow > m_Screen.WindowRow + m_Screen.WindowHeight)
          bTelnetID = true;

        if (RecognitionEngine.DEBUG_ERRMSG)
          DebugSingleton.Trace(LogCategory.StatusInformation,
            string.Format("+++ Telnet says error line is row {0}", m_Screen.ErrorMessageRow));
      }

      int iFirstRow = -1;
      int iLastRow = -1;

      // Scanning starts at the known error row, or else at the last row of the window.
      int iRow2;
      if (m_Screen.ErrorMessageRow != -1)
        iRow2 = m_Screen.ErrorMessageRow;
      else
        iRow2 = m_Screen.WindowRow + m_Screen.WindowHeight - 1;

      // Look for function key row containing CHSI/CIMSG
      //
      for (iRow = iRow2; !bIdentified && !bNotSure && iRow >= 0; iRow--)
      {
        // This loop runs only when nothing is identified yet and no error row is known. Walking up
        // from iRow2, it collects the first unbroken band of rows that hold a protected
        // non-padding field. iLastRow gets the lowest of those rows and iFirstRow the highest, and
        // the walk stops at the first row above the band without one.
        if (m_Screen.RowCount(iRow) == 0)
          continue;

        iFirst = m_Screen.RowFirst(iRow);
        iLast = m_Screen.RowLast(iRow);

        // Find out if this row is protected.
        HostField F = null;
        for (iField = iFirst; iField <= iLast; iField++)
        {
          F = m_Screen.Fields[iField];
          if (!F.Is(FieldClass.Padding) && F.Is(FieldClass.Protected))
            break;
        }

        // If at least one field is protected then this is a function key line.
        if (iField <= iLast)
        {
          if (iLastRow == -1)
            iLastRow = F.Row;
          iFirstRow = F.Row;
        }
        else if (iFirstRow != -1)
          break; // Error message pattern not found. Break out.
      }

      // With no band found, the search is bounded two rows above iRow2 (row 21 when iRow2 is 23),
      // and iLastRow stays -1 so no row is skipped.
      if (iFirstRow == -1)
        iFirstRow = iRow2 - 2;

      if (RecognitionEngine.DEBUG_ERRMSG)
        DebugSingleton.Trace(LogCategory.StatusInformation,
          string.Format("+++ Function key range is row {0} to row {1}", iFirstRow, iLastRow));

      // Look for a CIMSG protected field (excluding function keys).
      for (iRow = iRow2; !bIdentified && iRow >= 0; iRow--)
      {
        // With a known error row, the first pass examines just that row and the next pass breaks
        // out.
        if (bNotSure)
        {
          if (iRow != m_Screen.ErrorMessageRow)
            break;
        }
        else
        {
          // Otherwise, once the scan is more than one row above the band, the method returns
          // without marking any field, which also skips the last-row fallback below. Rows inside
          // the band are skipped as function key rows.
          if (iRow < iFirstRow - 1)
            return;

          if (iLastRow != -1 && (iRow >= iFirstRow && iRow <= iLastRow))
            continue;
        }

        if (m_Screen.RowCount(iRow) == 0)
          continue;

        iFirst = m_Screen.RowFirst(iRow);
        iLast = m_Screen.RowLast(iRow);
        if (RecognitionEngine.DEBUG_ERRMSG)
          DebugSingleton.Trace(LogCategory.StatusInformation,
            string.Format("+++ Scanning row {0} for an error message (fields {1} to {2})", iRow, iFirst, iLast));
        
        for (iField = iFirst; !bIdentified && iField <= iLast; iField++)
        {
          HostField F = m_Screen.Fields[iField];
          // In normal mode, zapped and padding fields are skipped, and the first unprotected,
          // empty or ErrInfo-excluded field ends the search on this row.
          if (!bTelnetID)
          {
            if (F.IsZapped || F.IsPadding() || F.Is(FieldClass.Padding))
              continue;

            if (!F.IsProtected ||
              F.CantBe(FieldClass.ErrInfo) || F.Length == 0)
            {
              if (RecognitionEngine.DEBUG_ERRMSG)
                DebugSingleton.Trace(LogCategory.StatusInformation,
                  string.Format("+++ Field {0} can't be an error message", iField));
              break;
            }
          }
          else
          {
            if (!F.IsVisible ||
              F.IsNot(FieldClass.Padding))
              continue;

            if (!F.IsProtected || F.Length == 0)
            {
              if (RecognitionEngine.DEBUG_ERRMSG)
                DebugSingleton.Trace(LogCategory.StatusInformation,
                  string.Format("+++ Field {0} can't be an error message", iField));
              break;
            }
          }

          if (!bNotSure)
          {
            // The candidate must be longer than 30 characters and cover at least half the window
            // width, using integer percent. With width 80, a length of 40 gives 50 and passes,
            // while 39 gives 48 and fails.
            if (F.Length <= 30 ||
              F.Length * 100 / m_Screen.WindowWidth < 50)
            {
              if (RecognitionEngine.DEBUG_ERRMSG)
                DebugSingleton.Trace(LogCategory.StatusInformation,
                  string.Format("+++ Field {0} is too small", iField));
              break;
            }

            // Every later field on the row must be padding, zapped, or protected with no text or
            // just "+". Anything else rejects the candidate.
            for (j = iField + 1; j <= iLast; j++)
            {
              HostField F2 = m_Screen.Fields[j];
              if (!F2.IsPadding() && !F2.IsZapped &&
                (!F2.IsProtected || (F2.HasText && F2.Text != "+")))
                break;
            }
            if (j <= iLast)
            {
              if (RecognitionEngine.DEBUG_ERRMSG)
                DebugSingleton.Trace(LogCategory.StatusInformation,
                  string.Format("+++ Field {0} could be, but field {1} is something else", iField, j));
              break;
            }
          }

          if (!bNotSure)
          {
            // A candidate at or above the top of the band is rejected if it is empty, dark green,
            // or starts with something other than a letter.
            if (F.Row <= iFirstRow &&
              (!F.HasText ||
              HostColors.DarkGreen == F.HostAttribute.Color ||
              (F.Text.Length > 0 && !Char.IsLetter(F.Text[0]))))
              break;
          }

          // Setting bIdentified stops both the field and row loops.
          erow = iField;
          bIdentified = true;
          if (RecognitionEngine.DEBUG_ERRMSG)
            DebugSingleton.Trace(LogCategory.StatusInformation,
              string.Format("+++ Suitable error message found at field {0}", iField));
        } // End of "for iField" scanning fields on error message row iRow2.
      } // End of "for iRow" scanning screen rows looking for error messages.

      // If error message still not found, look on the last logical row next
      // to the line number.
      if (!bIdentified)
      {
        // Fallback: take the first protected field with text on iRow2. In normal mode that field
        // must not be of the Padding class.
        if (m_Screen.RowCount(iRow2) == 0)
          return;

        iFirst = m_Screen.RowFirst(iRow2);
        iLast = m_Screen.RowLast(iRow2);
        
        for (iField = iFirst; iField <= iLast; iField++)
        {
          HostField F = m_Screen.Fields[iField];
          if (F.HasText && F.IsProtected && F.Length != 0)
          {
            if (!bTelnetID)
            {
              if (!F.Is(FieldClass.Padding))
                break;
            }
            else if (!F.IsNot(FieldClass.Padding))
              break;
          }
        }

        // No such field means the screen has no error message.
        if (iField > iLast)
          return;

        erow = iField;
        if (RecognitionEngine.DEBUG_ERRMSG)
          DebugSingleton.Trace(LogCategory.StatusInformation,
            string.Format("+++ No error message found, assuming field {0}", erow));

        if (m_Screen.Fields[erow].CantBe(FieldClass.ErrInfo))
        {
          if (RecognitionEngine.DEBUG_ERRMSG)
            DebugSingleton.Trace(LogCategory.StatusInformation, "+++ Can't be an error message");
          return;
        }
      }

      HostField EF = m_Screen.Fields[erow];

      // A field found by the telnet row is dropped if CheckFunctionKeyField scores it above 0, or
      // if it is visible but all blank (FirstNonBlank reaches the end of the text).
      if (bTelnetID)
      {
        bool bDummy = true;
        if (CheckFunctionKeyField(erow, ref bDummy, false) > 0)
        {
          if (RecognitionEngine.DEBUG_ERRMSG)
            DebugSingleton.Trace(LogCategory.StatusInformation,
              string.Format("+++ Error line field {0} looks more like function keys on the previous screen", erow));
          return;
        }

        if (EF.IsVisible)
        {
          string sTxt = EF.Text;
          if (Utilities.StringHelper.FirstNonBlank(sTxt) >= sTxt.Length)
            return;
        }
      }

      // The class is set even when the field is then zapped for having no text.
      EF.Class = FieldClass.ErrInfo;

      if (!bTelnetID && !EF.HasText)
      {
        EF.zap(); // No text.
      }
      else
      {
        // We've got a valid error message.
        // Clean up its trailing spaces and mark off all the trailing fn keys.
        EF.Text = EF.Text.TrimEnd();
        EF.Type = FieldType.ErrorMessage;
        EF.UnZap();
        EF.Flags |= FieldFlags.dontUpdateScreen;
        m_Screen.AddFlag(ScreenFlags.HostErrMsg);
      }

      // Walks back from the last field on the row toward the message, and only the first field it
      // considers is tested. If that field is a protected one-character field at column
      // WindowColumn+WindowWidth-2 (column 79 for column 1, width 80) holding nothing or "+", it
      // is zapped as a PictureBox, and "+" sets HasFnKeys.
      iLast = m_Screen.RowLast(EF.Row);
      for (j = iLast; j > erow; j--)
      {
        HostField F = m_Screen.Fields[j];
        if (bTelnetID || !F.IsZapped)
        {
          if (!F.IsProtected || F.Length != 1 ||
            F.Column != m_Screen.WindowColumn + m_Screen.WindowWidth - 2 ||
            (F.HasText && F.Text != "+"))
            break;
          if (F.HasText)
            m_Screen.AddFlag(ScreenFlags.HasFnKeys);
          F.Class = FieldClass.PictureBox;
          F.zap();
          break;
        }
      }

      // A trailing "+" inside the message also marks more function keys. For example, "Invalid
      // value. +" becomes "Invalid value.".
      if (EF.HasText)
      {
        string sTrimTxt = EF.Text.Trim(' ');
        if (sTrimTxt.EndsWith("+", StringComparison.Ordinal))
        {
          sTrimTxt = (sTrimTxt.Substring(0, sTrimTxt.Length - 1)).TrimEnd();
          m_Screen.AddFlag(ScreenFlags.HasFnKeys);
        }
        EF.Text = sTrimTxt;
      }
    }

    /// <summary>
    /// Graphical recognition only. Finds an unknown field that IsChoices accepts, directly followed
    /// by a LabelIO field, and makes it a Portal linked to the nearest earlier non-zapped
    /// unprotected field.
    /// </summary>
    private void CheckSplitChoices()
    {
      int iField;

      if (!HostScreen.IsGraphicalRecogition(m_Screen))
        return;

      if (RecognitionEngine.FULLDUMP)
        DebugSingleton.Trace(LogCategory.StatusInformation,
          ">>> Recognising split choices");

      // Clears possChoicesPortal everywhere first, so only pairs found in this pass carry it when
      // CheckChoiceLinks tests it.
      for (iField = 0; iField < m_Screen.FieldCount; iField++)
        m_Screen.Fields[iField].Flags &= ~FieldFlags.possChoicesPortal;

      for (iField = 0; iField < m_Screen.FieldCount - 1; iField++)
      {
        HostField F1 = m_Screen.Fields[iField];

        HostField F2 = m_Screen.Fields[iField + 1];

        // Check for text field next to choices field.
        if (F1.Class != FieldClass.UnKnown ||
          F2.Class != FieldClass.LabelIO ||
          !IsChoices(F1))
          continue;

        HostField PF = null;
        int j;

        // Find preceding non-protected field.
        for (j = iField - 1; j >= 0; j--)
        {
          PF = m_Screen.Fields[j];
          if (!PF.IsZapped && !PF.IsProtected)
            break;
        }

        // With no earlier input field, the pair is left unchanged.
        if (j < 0)
          continue;

        F1.Class = FieldClass.Portal;
        F1.Flags |= (FieldFlags.possAttrsPortal | FieldFlags.possChoicesPortal);
        F1.Link = PF;
      }
    }

    /// <summary>
    /// Same test as the three-argument overload, with the end position thrown away.
    /// </summary>
    private bool CheckChoiceRange(string text, int start)
    {
      int pEnd = 0;

      return CheckChoiceRange(text, start, ref pEnd);
    }

    /// <summary>
    /// Accepts a range that starts exactly at start. It is either two single letters joined by '-'
    /// ("A-Z", where the second letter must end the text or be followed by a blank), or two
    /// optionally signed numbers with optional decimal parts using the screen's DecimalSymbol.
    /// Blanks are allowed around the '-'. pEnd gets the index of the range's last character.
    /// Example: "1-99" gives pEnd 3.
    /// </summary>
    private bool CheckChoiceRange(string text, int start, ref int pEnd)
    {
      int cp = start;

      if (cp >= text.Length)
        return false;

      if (Char.IsLetter(text[cp]))
      {
        cp = Utilities.StringHelper.FirstNonBlank(text, cp + 1);
        if (cp >= text.Length || text[cp] != '-')
          return false;

        cp = Utilities.StringHelper.FirstNonBlank(text, cp + 1);
        if (cp >= text.Length)
          return false;

        if (!Char.IsLetter(text[cp]))
          return false;

        cp++;
        if (cp >= text.Length || text[cp] == ' ')
        {
          pEnd = cp - 1;
          return true;
        }

        return false;
      }

      if (text[cp] == '-')
        cp++;

      if (cp >= text.Length || !Char.IsDigit(text[cp]))
        return false;

      for (cp++; cp < text.Length && Char.IsDigit(text[cp]); cp++)
      {
      }

      string sDecSymbol = m_Screen.DecimalSymbol;

      // The bound keeps the symbol comparison inside the text: cp plus the symbol length must not
      // pass the end.
      if (cp < text.Length - sDecSymbol.Length + 1 &&
        String.Compare(sDecSymbol, 0, text,
        cp, sDecSymbol.Length, StringComparison.OrdinalIgnoreCase) == 0)
      {
        cp += sDecSymbol.Length;

        if (cp >= text.Length || !Char.IsDigit(text[cp]))
          return false;

        for (cp++; cp < text.Length && Char.IsDigit(text[cp]); cp++)
        {
        }
      }

      cp = Utilities.StringHelper.FirstNonBlank(text, cp);
      if (cp >= text.Length || text[cp] != '-')
        return false;

      cp = Utilities.StringHelper.FirstNonBlank(text, cp + 1);
      if (cp >= text.Length)
        return false;

      if (text[cp] == '-')
        cp++;

      if (cp >= text.Length || !Char.IsDigit(text[cp]))
        return false;

      for (cp++; cp < text.Length && Char.IsDigit(text[cp]); cp++)
      {
      }

      // Unlike the first number, a decimal symbol not followed by a digit is backed off rather
      // than failing, so "1-5." ends at the 5.
      if (cp < text.Length - sDecSymbol.Length + 1 &&
        String.Compare(sDecSymbol, 0, text,
        cp, sDecSymbol.Length, StringComparison.OrdinalIgnoreCase) == 0)
      {
        cp += sDecSymbol.Length;
        if (cp >= text.Length || !Char.IsDigit(text[cp]))
        {
          cp -= sDecSymbol.Length;
        }
        else
        {
          for (cp++; cp < text.Length && Char.IsDigit(text[cp]); cp++)
          {
          }
        }
      }

      pEnd = cp - 1;
      return true;
    }

    /// <summary>
    /// Finds the code/description delimiter, trying '=' first, then '-', then '.', with
    /// parenthesised text skipped. pEnd1 gets the end of the code and pEnd2 the end of its
    /// description. Example: "A=Add, C=Change" from 0 finds '=' at 1. The next '=' is at 8, and
    /// backing up over "C" and the blank gives 6, then trimming ',' and blanks gives pEnd2 4
    /// ("Add") and pEnd1 0.
    /// </summary>
    private bool CheckChoiceEqual(string text, int start,
     ref int pEnd1, ref int pEnd2)
    {
      int cp;
      int cp2;
      int cp3;
      string ss;

      cp = SearchChoice(text, start, "=");
      if (cp == -1)
        cp = SearchChoice(text, start, "-");

      if (cp == -1)
      {
        if ((cp = SearchChoice(text, start, ".")) != -1)
        {
          // The "." variant must be followed by a blank, and no blank may
          // come before the delimiter.
          if (cp >= text.Length - 1)
            return false;

          if (text[cp + 1] != ' ')
            return false;

          // The "." delimiter is rejected when the first blank anywhere in the text comes before
          // it.
          int nBlank = text.IndexOf(' ');
          if (nBlank < text.Length && nBlank < cp)
            return false;
        }
      }

      if (cp == -1)
        return false;

      ss = text[cp].ToString();
      cp2 = SearchChoice(text, cp + 1, ss);
      if (cp2 != -1)
      {
        // When another choice follows, the end is moved back over blanks and then over that next
        // choice's code, to the blank or comma that separates them.
        cp2--; // move back to before the delimiter

        for (; cp2 > cp; cp2--)
        {
          if (text[cp2] != ' ')
            break;
        }

        for (; cp2 > cp; cp2--)
        {
          if (text[cp2] == ' ' || text[cp2] == ',')
            break;
        }
      }
      else
        cp2 = SearchChoice(text, cp + 1, ",");

      // With neither another delimiter nor a comma, the description runs to the end of the text.
      if (cp2 == -1)
        cp2 = text.Length - 1;

      for (cp3 = cp; cp3 > start; cp3--)
      {
        if (text[cp3] != ss[0] && text[cp3] != ' ')
          break;
      }

      for (; cp2 > cp3; cp2--)
      {
        if (text[cp2] != ' ' && text[cp2] != ',')
          break;
      }

      pEnd1 = cp3;
      pEnd2 = cp2;
      return true;
    }

    /// <summary>
    /// Ends the current choice at the first comma, or else at " or " (matched case-insensitively),
    /// then backs over commas and blanks. "Yes, No" and "Yes or No" both give pEnd 2.
    /// </summary>
    private bool CheckChoiceComma(string text, int start, ref int pEnd)
    {
      int cp;

      cp = SearchChoice(text, start, ",");
      if (cp == -1)
      {
        cp = SearchChoice(text, start, " or ");
        if (cp == -1)
          return false;
      }

      for (; cp > start; cp--)
      {
        if (text[cp] != ',' && text[cp] != ' ')
          break;
      }

      pEnd = cp;
      return true;
    }

    private bool CheckChoiceSlash(string text, int start, ref int pEnd)
    {
      int cp;

      // Text that IsDateFormat scores as 2, the same test FilterChoices uses for dates, is not
      // split on '/'.
      if (Utilities.ValidateDate.IsDateFormat(text.Substring(start)) == 2)
        return false;

      cp = SearchChoice(text, start, "/");
      if (cp == -1)
        return false;

      // Backs from the slash over slashes and blanks. "Y / N" gives pEnd 0, but a blank inside the
      // choice itself, as in "Yes no/X", rejects it.
      for (; cp >= start; cp--)
      {
        if (text[cp] != '/' && text[cp] != ' ')
          break;
      }

      for (int i = start; i <= cp; i++)
      {
        if (text[i] == ' ')
          return false;
      }

      pEnd = cp;
      return true;
    }

    /// <summary>
    /// Splits at the first blank only when the next non-blank character is a comma or digit. "1 2
    /// 3" gives pEnd 0, while "A B" fails.
    /// </summary>
    private bool CheckChoiceSpace(string text, int start, ref int pEnd)
    {
      int cp = SearchChoice(text, start, " ");
      if (cp == -1)
        return false;

      int cp2 = Utilities.StringHelper.FirstNonBlank(text, cp);
      if (cp2 >= text.Length)
        return false;
      
      if (text[cp2] == ',' || Char.IsDigit(text[cp2]))
      {
        pEnd = cp - 1;
        return true;
      }

      return false;
    }

    /// <summary>
    /// Case-insensitive ordinal search that jumps over text in parentheses. For "Yes (a,b), No",
    /// searching for "," returns 9, not 6. An unclosed '(' ends the search with -1.
    /// </summary>
    private int SearchChoice(string text, int start, string find)
    {
      for (int i = start; i <= text.Length - find.Length; i++)
      {
        if (String.Compare(find, 0, text, i, find.Length, StringComparison.OrdinalIgnoreCase) == 0)
          return i;

        if (text[i] == '(')
        {
          for (; i < text.Length && text[i] != ')'; i++)
          {
          }
          if (i >= text.Length)
            break;
        }
      }

      return -1;
    }

    /// <summary>
    /// Graphical recognition only. Walks rows bottom-up, merging a single-field prompt row into the
    /// multi-field prompt row just below it. prow is the head prompt's field index and phead the
    /// row its text now starts on.
    /// </summary>
    private void CheckMultiplePrompts()
    {
      int i;
      int prow = -1;
      int phead = -1;
      if (!HostScreen.IsGraphicalRecogition(m_Screen))
        return;

      if (RecognitionEngine.FULLDUMP)
        DebugSingleton.Trace(LogCategory.StatusInformation,
          ">>> Recognising continued prompts");

      for (int r = m_Screen.LogicalRows - 1; r >= 0; r--)
      {
        if (m_Screen.RowCount(r) == 0)
          continue;

        int iFirst = m_Screen.RowFirst(r);
        int iLast = m_Screen.RowLast(r);

        HostField RF;
        
        // Add up the non-zapped fields.
        int nonz = 0;
        int firstnonz = -1;
        for (i = iFirst; i <= iLast; i++)
        {
          RF = m_Screen.Fields[i];
          if (!RF.IsZapped)
          {
            if (nonz == 0)
              firstnonz = i;
            nonz++;
          }
        }

        // Rows with no fields, or only zapped fields, leave the current head in place.
        if (nonz == 0)
          continue;

        RF = m_Screen.Fields[firstnonz];
        // A row with several live fields starts a new head if its first live field is a Prompt,
        // and clears the head otherwise.
        if (nonz > 1)
        {
          if (RF.Class == FieldClass.Prompt)
          {
            prow = firstnonz;
            phead = RF.Row;
          }
          else
            prow = -1;
          continue;
        }

        // This is just the end of a prompt - does it follow the prompt we're
        // cascading as para-continuation?
        if (prow == -1)
          continue;

        HostField PF;
        PF = m_Screen.Fields[prow];
        if (!IsPrompt(RF))
        {
          prow = -1;
          continue;
        }

        // The lone prompt must sit on the row directly above, start 1 to 4 columns left of the
        // head's text and share its attribute. Example: "Enter the" at text column 5 over
        // "Customer name" at column 8 gives "Enter the Customer name".
        if (RF.Row == phead - 1)
        {
          int rnc = RF.textCol();
          int pnc = PF.textCol();
          if (rnc >= pnc - 4 && (rnc < pnc) && PF.HostAttribute == RF.HostAttribute)
          {
            PF.Text = RF.Text + " " + PF.Text.TrimStart();
            PF.m_iAlignCol = RF.Column;
            RF.Class = FieldClass.Prompt;
            RF.zap();
            // Moving phead up lets a further row above keep extending the same prompt.
            phead = r;
            continue;
          }
        }

        if (RF.Class == FieldClass.Prompt)
          prow = firstnonz;
        else
          prow = -1;
      }
    }

    /// <summary>
    /// Traces the choice text and a one-character-per-entry picture of m_ChoiceMap ('?' for any
    /// other class), but only when FULLDUMP is on. choices.Substring(index) is evaluated only then.
    /// </summary>
    private void DumpChoices(string choices, int index, string message)
    {
      StringBuilder cq = new StringBuilder();
      if (FULLDUMP)
      {
        DebugSingleton.Trace(LogCategory.StatusInformation,
          String.Format("------- {0}", message));
        DebugSingleton.Trace(LogCategory.StatusInformation,
          String.Format("Now at: {0}", choices.Substring(index)));

        DebugSingleton.Trace(LogCategory.StatusInformation,
          String.Format("Choice: {0}", choices));
      }
      for (int i = 0; i < m_ChoiceMapLength; i++)
      {
        switch (m_ChoiceMap[i])
        {
          case FieldClass.Delimiter:
            cq.Append('-');
            continue;
          case FieldClass.Portal:
            cq.Append('C');
            continue;
          case FieldClass.LabelIO:
            cq.Append('D');
            continue;
        }
        cq.Append('?');
      }
      if (FULLDUMP)
        DebugSingleton.Trace(LogCategory.StatusInformation, String.Format("        {0}", cq));
    }

    /// <summary>
    /// Marks with possChoicesIODesc the Portal and LabelIO fields linked to choicesField, except
    /// those the screen's filter switches drop. The flag is only ever added here, never removed.
    /// </summary>
    private void FilterChoices(HostField choicesField)
    {
      int choiceFieldsCount = 0;
      int dateChoicesCount = 0;
      int choicesCount = 0;
      bool hasUpper = false;
      int i;

      // First pass counts only linked fields with at least two characters. It notes whether any
      // starts with '*' and is all upper case, and how many look like dates.
      for (i = 0; i < m_Screen.FieldCount; i++)
      {
        HostField F = m_Screen.Fields[i];
        if ((F.Class == FieldClass.Portal || F.Class == FieldClass.LabelIO) &&
          (F.Link == choicesField && F.HasText && F.Text.Length >= 2))
        {
          choicesCount++;
          if (F.Text[0] == '*' && F.Text.ToUpper() == F.Text)
            hasUpper = true;
          if (Utilities.ValidateDate.IsDateFormat(F.Text) == 2)
            dateChoicesCount++;
        }
      }

      for (i = 0; i < m_Screen.FieldCount; i++)
      {
        HostField F = m_Screen.Fields[i];
        if ((F.Class == FieldClass.Portal || F.Class == FieldClass.LabelIO) &&
           F.Link == choicesField)
        {
          // Example: with FilterSmart on, a "*ALL" entry causes "ABC" to stay unflagged.
          if (m_Screen.FilterSmart && hasUpper && (F.Text.Length == 0 || F.Text[0] != '*'))
            continue;
          if (m_Screen.FilterDateFmt && Utilities.ValidateDate.IsDateFormat(F.Text) == 2 && dateChoicesCount < 2)
            continue;
          // A numeric range is dropped when more than one choice was counted, or when ChkIntRange
          // rejects it.
          if (m_Screen.FilterNumRange && CheckChoiceRange(F.Text, 0) && (choicesCount > 1 || !ChkIntRange("", F.Text, true)))
            continue;

          F.Flags |= FieldFlags.possChoicesIODesc;
        }
      }
    }

    /// <summary>
    /// Graphical recognition only. Filters each portal's linked choices first. Then for each portal
    /// it gathers the LabelIO fields after it, up to the next Portal, as the description, and adds
    /// the choice to both the portal and its linked entry field.
    /// </summary>
    private void CheckChoiceLinks()
    {
      int i;
      if (!HostScreen.IsGraphicalRecogition(m_Screen))
        return;

      if (RecognitionEngine.FULLDUMP)
        DebugSingleton.Trace(LogCategory.StatusInformation,
          ">>> Recognising choice links");

      // First filter the choices.
      for (i = 0; i < m_Screen.FieldCount; i++)
      {
        HostField F = m_Screen.Fields[i];
        if (F.Is(FieldClass.Portal))
        {
          if (F.Link != null)
            FilterChoices(F.Link);
        }
      }

      for (i = 0; i < m_Screen.FieldCount; i++)
      {
        HostField F = m_Screen.Fields[i];
        if (F.IsNot(FieldClass.Portal))
          continue;

        // Portals not flagged by CheckSplitChoices and not already recognised go back to UnKnown.
        if ((F.Flags & FieldFlags.possChoicesPortal) != FieldFlags.possChoicesPortal &&
          !F.IsRecognised)
        {
          // Does not appear to be a portal to choices.
          F.Class = FieldClass.UnKnown;
          continue;
        }

        if (!F.HasText || !F.IsVisible)
        {
          F.zap();
          continue;
        }
        // A portal with no usable entry field is shown as a descriptive label.
        if (F.Link == null || !IsEntry(F.Link))
        {
          F.Flags |= FieldFlags.possChoicesIODesc;
          F.Type = FieldType.Label;
          continue;
        }

        string choices = F.Text;
        string cp = "";
        int j;
        for (j = i + 1; j < m_Screen.FieldCount; j++)
        {
          HostField N = m_Screen.Fields[j];

          if (N.Is(FieldClass.Portal))
            break;

          if (N.Is(FieldClass.LabelIO))
          {
            if (N.HasText && N.IsVisible)
            {
              // The first description part loses leading blanks and one leading '=', '-' or '.'.
              // For example, " = Yes" gives "Yes". Later parts are joined with a blank.
              if (cp.Length == 0)
              {
                string cp2 = N.Text;
                int cp3 = Utilities.StringHelper.FirstNonBlank(cp2);
                if (cp3 < cp2.Length)
                {
                  if (cp2[cp3] == '=' || cp2[cp3] == '-' || cp2[cp3] == '.')
                    ++cp3;
                }
                cp3 = Utilities.StringHelper.FirstNonBlank(cp2, cp3);
                if (cp3 < cp2.Length)
                  cp = cp2.Substring(cp3);
              }
              else
                cp = cp + " " + N.Text;
            }

            // Each LabelIO field, even an empty or hidden one, is absorbed into the portal's width
            // and zapped.
            F.m_iAlignWidth += N.AlignWidth;
            N.zap();
          }
        }

        if (!String.IsNullOrEmpty(cp))
          F.Flags |= FieldFlags.possChoicesIODesc;
        else if ((F.Flags & FieldFlags.possChoicesIODesc) != FieldFlags.possChoicesIODesc)
          continue;

        bool bCanHaveChoices = true;
        // Choices are added only when the entry field has no OA Range or Values and accepts every
        // character of the portal text.
        if (F.Link.OA.Range != null || F.Link.OA.Values != null)
        {
          bCanHaveChoices = false;
        }
        else
        {
          string ps2 = choices;
          for (int k = 0; k < ps2.Length; k++)
          {
            var chars = ps2[k];
            if (!F.Link.IsValidCharacter(chars))
            {
              bCanHaveChoices = false;
              break;
            }
          }
        }

        if (bCanHaveChoices)
        {
          F.AddChoice(choices, cp);
          F.Link.AddChoice(choices, cp);
        }

        // Resumes the outer loop at the field that stopped the scan, skipping the absorbed
        // descriptions.
        i = j - 1;
      }
    }

    /// <summary>
    /// Sets isBlankAbove on the first visible, non-zapped, non-padding field of a row when one or
    /// more blank rows lie directly above it. i counts those blank rows, so rows 3 and 4 blank mark
    /// the first such field on row 5. Row 0 is never marked.
    /// </summary>
    private void CheckFieldGroups()
    {
      int i = 0;

      if (RecognitionEngine.FULLDUMP)
        DebugSingleton.Trace(LogCategory.StatusInformation,
          ">>> Recognising field groups");

      for (int r = 0; r < m_Screen.LogicalRows; r++)
      {
        if (m_Screen.RowCount(r) == 0)
        {
          i++;
          continue;
        }
        int iFirst = m_Screen.RowFirst(r);
        int iLast = m_Screen.RowLast(r);
        bool bIsBlankRow = true;
        HostField F = null;
        for (int k = iFirst; k <= iLast; k++)
        {
          F = m_Screen.Fields[k];
          if (F.IsZapped || !F.IsVisible || !F.IsNotPadding())
            continue;

          bIsBlankRow = false;
          break;
        }

        if (bIsBlankRow)
        {
          i++;
          continue;
        }

        if (i > 0)
          F.Flags |= FieldFlags.isBlankAbove;
        i = 0;
      }
    }
  }
}
