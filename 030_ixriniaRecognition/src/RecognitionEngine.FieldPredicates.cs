/*
 * Decides which screen role a host field can take (static text, title, menu item, prompt, output,
 * choices, entry, command entry, field marker, line of text), and holds helpers the engine uses
 * around those tests: index walkers that skip zapped or padding fields, trimmers for trailing dot
 * leaders and colons, and tables that turn a field class or type into a two-character code. Most
 * predicates check in the same order: a zapped field is rejected, a class already matching the
 * role is accepted, then protection, existing classification and text narrow the rest. IsChoices
 * is the one predicate that changes the field it tests. Index helpers return -1 when nothing
 * qualifies. Some helpers read the engine's current screen m_Screen, while others take the screen
 * as an argument.
 */
using System;
using ixrinia.Objects;
using ixrinia.Resources;
using ixrinia.Utilities;
using ixrinia.Repository.Interfaces;
namespace ixrinia.Recognition
{
	public partial class RecognitionEngine
	{
		/// <summary>
		/// Accepts a protected, non-zapped field whose class is still unset or equals the requested
		/// class, so a field already claimed by another class is never treated as static.
		/// </summary>
		private bool IsStatic(HostField field, FieldClass _class)
		{
			if (field.IsZapped || !field.IsProtected)
				return false;

			if (field.Class != 0 && field.Class != _class)
				return false;

			return true;
		}

		private bool IsTitle(HostField field)
		{
			if (field.IsZapped)
				return false;
			if (field.Class == FieldClass.PromptTitleField)
				return true;
			// This test comes before the protection check, so an unrecognised status title is
			// accepted even when unprotected.
			if (field.Class == FieldClass.StatusTitleField && 
				!field.IsRecognised)
				return true;		// Top line may not be protected
			if (!field.IsProtected) 
				return false;
			// A field already known is kept out of titles unless it was classed StationCo, which
			// stays open to reclassification here.
			if (field.IsKnown && field.Class != FieldClass.StationCo)
				return false;
			return field.HasText;
		}

		private bool IsMenuItem(HostField field)
		{
			if (field.IsZapped)
				return false;
			if (field.Class == FieldClass.MenuItem)
				return true;
			if (!field.IsProtected)
				return false;
			if (field.Class != 0 && field.Class != FieldClass.StationCo && field.IsKnown)
				return false;
			if (!field.HasText)
				return false;
			// SkipMenuPrefix gives -1 for empty text and 0 when there is no numeric prefix; both
			// are rejected below. Otherwise a letter must appear somewhere after the prefix, e.g.
			// "1. Display" passes at 'D' while "12 --" has no letter and fails.
			string text = field.Text;
			int iNext = SkipMenuPrefix(text);
			if (iNext <= 0)
				return false;
			if (iNext < text.Length)
			{
				while (iNext < text.Length)
				{
					if (char.IsLetter(text[iNext]))
						break;
					++iNext;
				}
				// If the prefix already reached the end of the text the loop is skipped and the
				// field still qualifies.
				if (iNext >= text.Length)
					return false;
			}
			return true;
		}

		private bool IsMenuText(HostField field)
		{
			if (field.IsZapped)
				return false;
			if (!field.IsProtected)
				return false;
			// Known fields are rejected unless their class is unset or MenuItem; any protected
			// text with at least one letter is then enough.
			if (field.Class != 0 && field.Class != FieldClass.MenuItem && field.IsKnown)
				return false;
			if (!field.HasText)
				return false;
			string text = field.Text;
			for (int ii = 0; ii < text.Length; ++ii)
			{
				if (char.IsLetter(text[ii]))
					return true;
			}
			return false;
		}

		private bool IsPrompt(HostField field)
		{
			if (field.IsZapped)
				return false;
			if (field.Is(FieldClass.PromptField))
				return true;

			HostScreen screen = field.Screen;

			// Protected text is treated as a prompt only when the screen allows it; a field
			// explicitly classed as a prompt was accepted above regardless of this setting.
			if (!screen.RecogniseExFieldPrompts)
				return false;
			if (!field.IsProtected || !field.HasText)
				return false;
			if (field.Is(FieldClass.StationCo))
				return true;
			if (field.IsNot(FieldClass.Unknown))
				return false;

			// Rejects text that starts with a digit, either directly or after a leading decimal
			// symbol plus one more character, e.g. with symbol "," both ",5" and ",x5" are refused
			// as numbers.
			string decimalSymbol = screen.DecimalSymbol;
			string txt = field.Text.TrimStart(' ');
			int iPos = 0;
			if (txt.StartsWith(decimalSymbol, StringComparison.OrdinalIgnoreCase) && 
				txt.Length > decimalSymbol.Length)
			{
				iPos = decimalSymbol.Length;
				if (char.IsDigit(txt[iPos]))
					return false;
				++iPos;
			}
			if (iPos < txt.Length && char.IsDigit(txt[iPos]))
				return false;
			// Skips leading dots and the blanks after each one, so text made only of dot leaders
			// such as ". . ." is not a prompt.
			iPos = 0;
			while (iPos < txt.Length)
			{
				if (txt[iPos] != '.')
					break;
				iPos = StringHelper.FirstNonBlank(txt, iPos + 1);
			}
			if (iPos >= txt.Length)
				return false;
			return true;
		}

		private bool IsOutput(HostField field)
		{
			if (field.IsZapped)
				return false;
			if (field.Class == FieldClass.OutputField)
				return true;
			if (!field.IsProtected)
				return false;
			// On open-access screens only fields carrying an open-access name can become output.
			if (field.Screen.IsOpenAccessScreen && field.OA.Name == null)
				return false;
			if (field.IsKnown)
				return false;
			if (field.Is(FieldClass.PromptField))
				return false;					//Could be a prompt combined with an output
			// Reverse-image and underlined protected text is left for other classes.
			if (field.HostAttribute.IsReverseImage)
				return false;
			if (field.HostAttribute.IsUnderlined)
				return false;
			return true;
		}

		private bool IsChoices(HostField field)
		{
			if (field.IsZapped)
				return false;
			if (field.Class == FieldClass.ChoiceField || field.Class == FieldClass.ChoiceDown || field.Class == FieldClass.StationCo)
				return true;
			if (!field.IsProtected)
				return false;
			if (field.Class != FieldClass.Unknown)
			{
				if (field.IsKnown)
				{
					// A known but unrecognised menu item is turned back into choice text: flag
					// bits 0x04 and 0x10 are cleared and ChoiceValues is folded into the text,
					// e.g. ChoiceValues "1" and Text "Display" become "1=Display" with
					// ChoiceValues emptied.
					if (field.Class == FieldClass.MenuItem && !field.IsRecognised) {
						field.Flags &= ~0x04u;
						field.Flags &= ~0x10u;
						field.Text = field.ChoiceValues + "=" + field.Text;
						field.ChoiceValues = "";
						return true;
					}
					return false;
				}
				if (field.Is(FieldClass.PromptField))			// Not a field not already recognized as a prompt
					return false;
				if (field.IsAdded)			// Not a recognized menu item
					return false;
			}
			// Unclassified protected text becomes choices only when the screen enables that
			// recognition.
			if (!field.HasText)
				return false;
			if (!field.Screen.RecogniseExFieldChoices)
				return false;
			return true;
		}

		private bool IsEntry(HostField field)
		{
			if (field.IsZapped)
				return false;
			if (field.Class == FieldClass.EntryField || field.Class == FieldClass.MultiEntryField || 
				field.Class == FieldClass.ComboBoxField || field.Class == FieldClass.OptionBoxClass || 
				field.Class == FieldClass.PromptedEntryField || field.Class == FieldClass.PowerCmdEntry || 
				field.Class == FieldClass.GridColumnField)
				return true;
			// Past the explicit entry classes, only an unprotected field that is unset,
			// FormDrawField_OLD or NumericClass counts as entry.
			if (field.IsProtected)
				return false;
			if (field.Class != 0 && field.Class != FieldClass.FormDrawField_OLD && field.Class != FieldClass.NumericClass)
				return false;
			return true;
		}

		private bool IsCmdEntry(HostField field)
		{
			if (field.IsZapped)
				return false;
			if (field.Class == FieldClass.CommandEntry)
				return true;
			if (field.IsProtected)
				return false;
			if (field.Class != 0)
				return false;
			// Only unclassified unprotected fields with an output length of at least 40 count as
			// command lines; shorter ones are left for ordinary entry.
			if (field.OutLength < 40)
				return false;
			return true;
		}

		private bool IsMenuEntry(HostField field)
		{
			if (field.IsZapped)
				return false;
			if (field.Class == FieldClass.EntryField || field.Class == FieldClass.PromptedEntryField || field.Class == FieldClass.MenuEntry)
				return true;
			if (field.IsProtected)
				return false;
			if (field.Class != 0)
				return false;
			return true;
		}

		/// <summary>
		/// Does not test IsZapped. Accepts a protected one-character field whose character is
		/// '&gt;', '*' or ':', or that has no text at all.
		/// </summary>
		private bool IsFldMarker(HostField field)
		{
			if (field.Class == FieldClass.PromptMidfield)
				return true;
			if (field.Class != 0)
				return false;
			if (!field.IsProtected)
				return false;
			if (field.Length != 1)
				return false;
			if (field.HasText)
			{		
				if (field.Text[0] != '>' && field.Text[0] != '*' && field.Text[0] != ':')
					return false;
			}
			return true;
		}

		/// <summary>
		/// Decides whether text reads like a sentence: any '.' or ',' makes it true at once; a gap
		/// of two or more blanks between words makes it false; otherwise it needs at least three
		/// words and more than half of them starting with a character equal to its lower-case form,
		/// which includes digits and punctuation.
		/// </summary>
		public static bool IsLineOfText(HostField field)
		{
			if (field.IsZapped || !field.HasText)
				return false;

			// Starts at 1 because the first word has no space before it; each run of spaces before
			// another word adds one more.
			int iSpaceCount = 1;
			int iSpaceInLower = 0;
			string text = field.Text;
			int ii = StringHelper.FirstNonBlank(text);
			// The first word is tested here because the loop only looks at words after a blank.
			if (ii < text.Length && text[ii] == char.ToLower(text[ii]))
				++iSpaceInLower;
			for (; ii < text.Length; ++ii)
			{
				if (text[ii] == '.' || text[ii] == ',')
					return true;
				if (text[ii] == ' ')
				{
					int iCount = 0;
					while (ii < text.Length && text[ii] == ' ')
					{
						++iCount;
						++ii;
					}
					// Blanks at the end of the text are ignored; only a wide gap followed by more
					// text rejects it.
					if (ii < text.Length && iCount >= 2)
						return false;
					if (ii >= text.Length)
						break;
					++iSpaceCount;
					if (text[ii] == char.ToLower(text[ii]))
						++iSpaceInLower;
				}
			}
			if (iSpaceCount <= 2)
				return false;
			// Example "the quick Brown fox": 4 words, 3 lower-case, 300/4 = 75 > 50, so true; "To
			// Be or" gives 1 of 3, 33, so false.
			if (((iSpaceInLower * 100) / iSpaceCount) > 50)		// More than half
				return true;

			return false;
		}

		/// <summary>
		/// Counts leading and trailing blanks: true when there are at least two leading blanks and
		/// at most one trailing, or any leading blanks and none trailing. "  123 " is right
		/// aligned; " 12 " is not.
		/// </summary>
		private bool IsRightAligned(HostField field)
		{
			int iLeftSpace = 0;
			int iRightSpace = 0;
			int ii;

			if (!field.HasText)
				return false;
			for (ii = 0; ii < field.Text.Length; ++ii)
			{
				if (field.Text[ii] != ' ')
					break;
				++iLeftSpace;
			}
			for (ii = field.Text.Length - 1; ii >= 0; --ii)
			{
				if (field.Text[ii] != ' ')
					break;
				++iRightSpace;
			}
			if ((iLeftSpace > 1 && iRightSpace <= 1) || (iLeftSpace > 0 && iRightSpace == 0))
				return true;
			return false;
		}

		/// <summary>
		/// Returns the first non-zapped index from iStart to iEnd inclusive, or -1; an iEnd of -1
		/// stands for the last field.
		/// </summary>
		private int NextNonZapped(HostScreen screen, int iStart, int iEnd)
		{
			if (iEnd == -1)
				iEnd = screen.FieldCount - 1;
			while (iStart <= iEnd)
			{
				if (!screen.Fields[iStart].IsZapped)
					break;
				iStart++;
			}
			if (iStart > iEnd)
				return -1;
			return iStart;
		}

		/// <summary>
		/// Walks backward from iStart down to iEnd inclusive; unlike the forward helper, iEnd has
		/// no -1 shorthand here.
		/// </summary>
		private int PrevNonZapped(HostScreen screen, int iStart, int iEnd)
		{
			while (iStart >= iEnd)
			{
				if (!screen.Fields[iStart].IsZapped)
					break;
				--iStart;
			}
			if (iStart < iEnd)
				return -1;
			return iStart;
		}

		/// <summary>
		/// Same walk as NextNonZapped but also steps over fields that report themselves as padding.
		/// </summary>
		private int NextNonPadding(HostScreen screen, int iStart, int iEnd)
		{
			if (iEnd == -1)
				iEnd = screen.FieldCount - 1;
			while (iStart <= iEnd)
			{
				HostField field = screen.Fields[iStart];
				if (!field.IsZapped && !field.IsPadding())
					break;
				iStart++;
			}
			if (iStart > iEnd)
				return -1;
			return iStart;
		}

		private int PrevNonPadding(HostScreen screen, int iStart, int iEnd)
		{
			while (iStart >= iEnd)
			{
				HostField field = screen.Fields[iStart];
				if (!field.IsZapped && !field.IsPadding())
					break;
				--iStart;
			}
			if (iStart < iEnd)
				return -1;
			return iStart;
		}

	
		/// <summary>
		/// Advances iField past a run of consecutive fields that already have class _class and
		/// still pass IsStatic; iField is changed, and true returned, only when at least one field
		/// was skipped.
		/// </summary>
		private bool SkipStatics(HostScreen screen, ref int iField, FieldClass _class)
		{
			int iField2;
			for (iField2 = iField; iField2 < screen.FieldCount; ++iField2)
			{
				HostField field = screen.Fields[iField2];
				if (field.Class != _class || !IsStatic(field, _class))
					break;
			}
			if (iField2 != iField)
			{
				iField = iField2;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns -1 for empty text, 0 when the text does not start with a menu number, otherwise
		/// the index after the number and its following blanks. A number is one to three digits
		/// followed by '.', a blank or '&gt;'.
		/// </summary>
		private int SkipMenuPrefix(string text)
		{
			int iFrom;

			if (string.IsNullOrEmpty(text))
				return -1;
			iFrom = StringHelper.FirstNonBlank(text);
			if (iFrom < text.Length)
			{
				if (!char.IsDigit(text[iFrom]))
					return 0;
				iFrom++;	//First digit seen
			}
			if (iFrom < text.Length && char.IsDigit(text[iFrom]))
				iFrom++;	//Second digit seen
			if (iFrom < text.Length && char.IsDigit(text[iFrom]))
				iFrom++;	//Third digit seen
			// "1234 X" is rejected here because a fourth digit follows.
			if (iFrom < text.Length && char.IsDigit(text[iFrom]))
				return 0;	//Only 3 allowed
			if (iFrom < text.Length && text[iFrom] == '.')
			{
				iFrom++;
				// A digit right after the dot means a decimal value, e.g. "3.5", not a menu
				// number.
				if (iFrom < text.Length && char.IsDigit(text[iFrom]))
					return 0;	//. alone - Imply skip (example 333.333)
			}
			else
			{
				// Digits alone, such as "12", or digits followed by a letter, such as "12A", do
				// not form a prefix.
				if (iFrom >= text.Length)
					return 0;	//End of Text - Do not qualify as menu item
				if (text[iFrom] != ' ' && text[iFrom] != '>')
					return 0;
			}
			iFrom = StringHelper.FirstNonBlank(text, iFrom);		// Skip Blanks
			return iFrom;
		}

		private string TrimDots(string text)
		{
			bool bTrimmed = false;
			return TrimDots(text, ref bTrimmed);
		}

		/// <summary>
		/// Removes a trailing dot leader, with an optional final colon, and the blanks before it;
		/// text is returned unchanged and trimmed left false when no leader is found.
		/// </summary>
		private string TrimDots(string text, ref bool trimmed)
		{
			trimmed = false;
			if (string.IsNullOrEmpty(text))
				return text;
			int ii = text.Length - 1;
			while (ii >= 0 && text[ii] == ' ')
				--ii;
			if (ii < 0)
				return text;
			// A colon is dropped only together with dots; "Name:" alone is returned as is.
			if (text[ii] == ':')
			{
				--ii;
				while (ii >= 0 && text[ii] == ' ')
					--ii;
				if (ii < 0)
					return text;
			}
			if (text[ii] != '.')
				return text;
			if (ii > 0)
			{
				// Contiguous dots: "Name......:" backs up to 'e' and becomes "Name".
				if (text[ii - 1] == '.')
				{
					while (ii >= 0 && text[ii] == '.')
						--ii;
				}
				else if (text[ii - 1] == ' ')
				{
					// Spaced dots are stepped over in ". " pairs: "Name . ." walks from the last
					// dot to 'e' and becomes "Name".
					while (ii > 0)
					{
						if (text[ii] != '.' || text[ii - 1] != ' ')
							break;
						ii -= 2;
					}
				}
				else
					return text;
			}
			while (ii >= 0 && text[ii] == ' ')
				--ii;
			// Text made entirely of dots and blanks is returned whole rather than emptied.
			if (ii < 0)
				return text;
			text = text.Substring(0, ii + 1);
			trimmed = true;
			return text;
		}

		private string TrimColon(string text, bool checkForPreceedingSpaceOrColon)
		{
			bool bTrimmed = false;
			return TrimColon(text, checkForPreceedingSpaceOrColon, ref bTrimmed);
		}

		/// <summary>
		/// Removes one final colon and any blanks after it, keeping blanks before it. With the
		/// check on, the colon goes only when preceded by a blank or '.', or when it is the first
		/// character: "Name:" stays, "Name :" becomes "Name ".
		/// </summary>
		private string TrimColon(string text, bool checkForPreceedingSpaceOrColon, ref bool trimmed)
		{
			trimmed = false;
			if (string.IsNullOrEmpty(text))
				return text;
			int ii = text.Length - 1;
			while (ii >= 0 && text[ii] == ' ')
				--ii;
			if (ii < 0)
				return text;
			if (text[ii] != ':')
				return text;
			if (checkForPreceedingSpaceOrColon && 
				ii > 0 && text[ii - 1] != ' ' && text[ii - 1] != '.')
				return text;
			text = text.Substring(0, ii);
			trimmed = true;
			return text;
		}

		/// <summary>
		/// Runs the same backward scan as TrimDots but returns the length of text left before the
		/// leader instead of a substring; "Name......:" gives 4, text without a leader gives its
		/// full length, and text of only dots and blanks gives 0.
		/// </summary>
		private int IgnoreDots(string text)
		{
			if (string.IsNullOrEmpty(text))
				return 0;
			int ii = text.Length - 1;
			while (ii >= 0 && text[ii] == ' ')
				--ii;
			if (ii >= 0 && text[ii] == ':')
			{
				--ii;
				while (ii >= 0 && text[ii] == ' ')
					--ii;
			}
			if (ii < 0 || text[ii] != '.')
				return text.Length;
			if (ii > 0)
			{
				if (text[ii - 1] == '.')
				{
					while (ii >= 0 && text[ii] == '.')
						--ii;
				}
				else if (text[ii - 1] == ' ')
				{
					while (ii > 0)
					{
						if (text[ii] != '.' || text[ii - 1] != ' ')
							break;
						ii -= 2;
					}
				}
				else
					return text.Length;
			}
			while (ii >= 0 && text[ii] == ' ')
				--ii;
			return ii + 1;
		}

		private bool IsValidIndex(int index)
		{
			return (index >= 0 && index < m_Screen.FieldCount);
		}

		private bool IsIndexInRange(int index, int startIndex, int endIndex)
		{
			// Bounds may be given in either order and are inclusive: index 5 with bounds 7 and 3
			// is in range.
			int lowIndex = Math.Min(startIndex, endIndex);
			int highIndex = Math.Max(startIndex, endIndex);

			return (index >= lowIndex && index <= highIndex);
		}

		private bool IsIndexBefore(int index, int endIndex)
		{
			// On right-to-left screens reading order runs toward lower indices, so "before" means
			// a higher index.
			return (m_Screen.IsRightToLeft) ? (index > endIndex) : (index < endIndex);
		}

		/// <summary>
		/// Maps a field class to a two-character code, with "!!" for unlisted classes. Codes are
		/// not unique, e.g. "DF" and "PR" each cover two classes, so a code cannot be mapped back
		/// to a single class.
		/// </summary>
		private static string GetFieldClass(HostField field)
		{
			switch (field.Class)
			{
				case FieldClass.Unknown:			return "??";
				case FieldClass.HeadingField:		return "==";
				case FieldClass.NotAControl:		return "--";
				case FieldClass.FrameTitleField:	return "FX";
				case FieldClass.FormDrawField:		return "DF";
				case FieldClass.PromptTitleField:	return "TI";
				case FieldClass.StatusTitleField:	return "SI";
				case FieldClass.FunctionKeysField:	return "FK";
				case FieldClass.ErrorTitleField:	return "ER";
				case FieldClass.ErrorMsgFiled:		return "EM";
				case FieldClass.InvertedField:		return "IN";
				case FieldClass.HiTextField:		return "HT";
				case FieldClass.StationCo:			return "OP";
				case FieldClass.MenuHeading:		return "MH";
				case FieldClass.MenuItem:			return "MI";
				case FieldClass.MenuDescription:	return "MD";
				case FieldClass.MenuEntry:			return "ME";
				case FieldClass.PromptField:		return "PR";
				case FieldClass.PromptMidfield:		return "FM";
				case FieldClass.OutputField:		return "OU";
				case FieldClass.EntryField:			return "EF";
				case FieldClass.MultiEntryField:	return "ML";
				case FieldClass.ComboBoxField:		return "CB";
				case FieldClass.GridColumnField:	return "CX";
				case FieldClass.OptionBoxClass:		return "RB";	//Radio-Button
				case FieldClass.ChoiceField:		return "CH";
				case FieldClass.ChoiceDown:			return "CD";
				case FieldClass.DictEntryField:		return "CP";
				case FieldClass.CommandEntry:		return "CE";
				case FieldClass.SubList:			return "SF";
				case FieldClass.SubHeading:			return "SH";
				case FieldClass.ScrollBar:			return "SC";
				case FieldClass.ScrollThumb:		return "SM";
				case FieldClass.SubOption:			return "SO";
				case FieldClass.SubDescription:		return "SD";
				case FieldClass.LineField:			return "LN";
				case FieldClass.LegalNotice:		return "$E";
				case FieldClass.FunctKeyField:		return "FP";
				case FieldClass.FormDrawField_OLD:	return "DF";
				case FieldClass.UnderlinedField:	return "UR";
				case FieldClass.GroupBoxField:		return "GB";
				case FieldClass.SmartSelectField:	return "IM";	//Picturebox
				case FieldClass.ButtonGroup:		return "PB";
				case FieldClass.MenuButton:			return "HY";
				case FieldClass.IncrementField:		return "SP";	//Up-Down
				case FieldClass.CheckField:			return "FC";
				case FieldClass.ListBox:			return "LB";
				case FieldClass.DataField:			return "DA";
				case FieldClass.PromptedEntryField:	return "PE";
				case FieldClass.PowerCmdEntry:		return "PC";
				case FieldClass.ActiveXField:		return "AX";
				case FieldClass.NumericClass:		return "NC";
				case FieldClass.BackupField:		return "LV";	//ListView
				case FieldClass.IMSTopStatusField:	return "IL";
				case FieldClass.TreeView:			return "TV";
				case FieldClass.ProgressBar:		return "PR";
				case FieldClass.ScrollBarField:		return "SB";
				case FieldClass.TrackBar:			return "TR";
				case FieldClass.TabControl:			return "TC";
				case FieldClass.TabPage:			return "TP";
				case FieldClass.Panel:				return "PA";
				case FieldClass.NarrativeField:		return "NA";
				case FieldClass.NavigationGroup:	return "NG";
				case FieldClass.Placeholder:		return "PL";
				case FieldClass.MessageField:		return "GM";
				case FieldClass.MenuBarClass:		return "BC";
				case FieldClass.StatusBar:			return "GP";
				case FieldClass.RibbonTab:			return "HL";
				case FieldClass.SmartNav:			return "IF";
				case FieldClass.PromptPlusField:	return "+P";
				default:							return "!!";
			}
		}

		/// <summary>
		/// Maps a field type to a two-character code, with "!!" for unlisted types. The same code
		/// can mean something else in GetFieldClass, e.g. "CH" is CheckBox here but ChoiceField
		/// there.
		/// </summary>
		private static string GetFieldType(HostField field)
		{
			switch (field.Type)
			{
				case FieldType.Unknown:			return "??";
				case FieldType.NotAControl:		return "--";
				case FieldType.MenuButton:		return "MI";	// MenuItem
				case FieldType.Label:			return "ST";	// StaticText
				case FieldType.OutputField:		return "OU";
				case FieldType.Frame:			return "GB";
				case FieldType.OptionButton:	return "RB";
				case FieldType.CheckBox:		return "CH";
				case FieldType.CommandButton:	return "PB";	// PushButton
				case FieldType.TextBox:			return "EN";
				case FieldType.MLE:				return "ML";
				case FieldType.ComboBox:		return "CB";
				case FieldType.ErrorMessage:	return "ER";
				case FieldType.DataGrid:		return "DG";
				case FieldType.DataGridHeader:	return "DH";
				case FieldType.DataGridCell:	return "DC";
				case FieldType.SubfileOption:	return "SO";
				case FieldType.Line:			return "LN";
				case FieldType.UpDown:			return "SP";	// SpinButton
				case FieldType.DateCombo:		return "DF";
				case FieldType.PictureBox:		return "IM";	// Image
				case FieldType.ListBox:			return "LB";
				case FieldType.FunctionKey:		return "FK";
				case FieldType.Data:			return "DA";
				case FieldType.NumericCombo:	return "NC";
				case FieldType.ListView:		return "LV";
				case FieldType.ImageList:		return "IL";
				case FieldType.ActiveX:			return "AX";
				case FieldType.TreeView:		return "TV";
				case FieldType.ProgressBar:		return "PR";
				case FieldType.ScrollBar:		return "SB";
				case FieldType.TrackBar:		return "TR";
				case FieldType.TabControl:		return "TC";
				case FieldType.TabPage:			return "TP";
				case FieldType.Panel:			return "PA";
				case FieldType.CommandEntry:	return "CE";
				case FieldType.SmartNav:		return "SN";
				case FieldType.SmartNavGroup:	return "SG";
				case FieldType.Placeholder:		return "PH";
				case FieldType.GoogleMap:		return "GM";
				case FieldType.GoogleBarChart:	return "BC";
				case FieldType.GooglePieChart:	return "GP";
				case FieldType.Html:			return "HL";
				case FieldType.IFrame:			return "IF";
				case FieldType.EmulatorEntry:	return "EE";
				default:						return "!!";
			}
		}
	}
}
