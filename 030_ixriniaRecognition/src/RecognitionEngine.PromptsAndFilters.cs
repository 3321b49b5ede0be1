/*
 * Recognition passes over the fields of m_Screen, which every method here reads except
 * CheckForPromptersAtSpinButton; ApplyFilters sets it from its field before filtering. Prompt and
 * marker passes classify short protected text next to input fields and trim trailing colons and
 * dots, zapping fields that only carried punctuation. The filter passes match each filter's search
 * string, with '?' capturing one character, against a trimmed window of a field's text; they can
 * record the match, split the field, reclassify it or a neighbour, and splice in replacement text.
 * CheckFunctionKeys scans the bottom rows for key lines, makes sure one Enter/OK button exists and
 * zaps duplicate buttons.
 */
using System;
using System.Diagnostics;
using System.Text;
using ixrinia.Communications;
using ixrinia.Fields;
using ixrinia.Fields.Interfaces;
using ixrinia.Objects;
using ixrinia.Repository.Interfaces;
using ixrinia.Resources;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;

namespace ixrinia.Recognition
{
	//--------------------------------------------------------------------------
	public partial class RecognitionEngine
	{
        //--------------------------------------------------------------------------
        private void CheckFieldMarkers()
        {
			// Only screens using graphical recognition get this pass. The loop bound keeps index i
			// + 2 valid.
			if (!HostScreen.IsGraphicalRecogition(m_Screen)) return;
			if (FULLDUMP)
				DebugSingleton.Trace(LogCategory.RecognitionEngine, ">>> Recognising field markers");
			for (int i = 0; i < m_Screen.FieldCount - 2; i++)
			{
				var pField = m_Screen.Fields[i];
				var pProtMarker = m_Screen.Fields[i + 1];
				if (IsPrompt(pField))
				{
					// The marker must be a single protected character on the prompt's row and not
					// excluded from the Label class.
					if (!pProtMarker.CantBe(FieldClass.Label) && pProtMarker.Row == pField.Row && pProtMarker.Length == 1 && pProtMarker.IsProtected)
					{
						if (!pProtMarker.HasText || pProtMarker.Text[0] == '>' || pProtMarker.Text[0] == '*')
						{
							var pInput = m_Screen.Fields[i + 2];
							// The marker has to sit two columns left of the input, for example a
							// '>' at column 20 before an input at column 22.
							if (pProtMarker.Row == pInput.Row && pProtMarker.Column == pInput.Column - 2)
							{
								if (IsEntry(pInput) || IsOutput(pInput))
								{
									pProtMarker.Class = FieldClass.Label;
									pProtMarker.Type = FieldType.Label;
									if (pProtMarker.HasText)
										pProtMarker.Flags |= FieldFlags.IgnoreCut;
									// Together with the loop increment, this resumes at the field
									// after the input, so neither the marker nor the input is
									// tested as a prompt.
									i += 2;
								}
							}
						}
					}
				}
			}
        }

		//--------------------------------------------------------------------------
		private void CheckFieldPrompts()
		{
			if (!HostScreen.IsGraphicalRecogition(m_Screen)) return;
			if (FULLDUMP)
				DebugSingleton.Trace(LogCategory.RecognitionEngine, ">>> Recognising prompt fields");
			for (var i = 0; i < m_Screen.FieldCount; i++)
			{
				var pField = m_Screen.Fields[i];
				if (pField.IsZapped)
					continue;
				if (pField.HasText && IsPrompt(pField))
				{
					var text = pField.Text;
					var firstNonBlank = StringHelper.FirstNonBlank(text);
					// The scan runs on the text without leading blanks; firstNonBlank is kept so
					// the trim below can map scan offsets back onto pField.Text.
					var scanText = text.Substring(firstNonBlank);

					// A prompt made of one punctuation character is classed as Prompt at once and
					// is not trimmed.
					if (scanText == "-"
							|| scanText == "("
							|| scanText == ")"
							|| scanText == "["
							|| scanText == "]"
							|| scanText == "."
							|| scanText == ":"
							)
					{
						pField.Class = FieldClass.Prompt;
						continue; // for loop
					}

					var isDisplayIntent = false;
					// Exactly three trailing dots, not four or more, mark display intent, which
					// later stops IgnoreCut from being set.
					if (scanText.EndsWith("...", StringComparison.Ordinal)
							&& !scanText.EndsWith("....", StringComparison.Ordinal)
							)
					{
						isDisplayIntent = true;
					}

					// Walks back over trailing spaces, dots and colons; for "Name :" eow stops on
					// 'e' at index 3.
					var eow = scanText.Length - 1;
					while (eow >= 0 && " .:".IndexOf(scanText[eow]) != -1)
					{
						eow--;
					}

					// eow >= 0 means the text holds some character other than a space, dot or
					// colon.
					if (eow >= 0) { // colon found 
						// eow now points just past the word; the spaces counted from here are the
						// gap before any colon or dots.
						eow++; // position after colon
						var postColonSpaces = 0;
						while (eow < scanText.Length && scanText[eow] == ' ')
						{
							postColonSpaces++;
							eow++;
						}
						// Spaces reaching the end of the field count one extra for the field
						// boundary, so "Name   " gives 4.
						if (eow >= scanText.Length)  // same field case
						{
							postColonSpaces++;
						}

						// Scanning goes on only if fewer than five spaces follow the word, or if
						// the spaces end at a colon.
						if (postColonSpaces < 5 || (eow < scanText.Length && scanText[eow] == ':'))
						{
							// is there a prompt form "xxxx:  . . "?
							var dots = 0;
							var bol = eow;
							var i0 = i;

							// Counts dots and spaces from bol. When they run to the end of the
							// text, the scan can continue into the next field, so dot leaders
							// split across fields are joined.
							while (i0 < m_Screen.FieldCount)
							{
								for (; bol < scanText.Length; bol++)
								{
									if (scanText[bol] == '.')
										dots++;
									else if (scanText[bol] != '.' && scanText[bol] != ' ')
										break;
								}
								// Any other character stops the dot leader inside this text.
								if (bol < scanText.Length) break;

								// On the first pass this is pField itself; after a hop it is the
								// last absorbed field.
								var pFollowingField0 = m_Screen.Fields[i0];
								HostField pFollowingField = null;
								string pfollowingtext = null;
								if (bol >= scanText.Length && i0 < m_Screen.FieldCount - 1)
								{   //if we reached the end of the string
									pFollowingField = m_Screen.Fields[i0 + 1];
									// A continuation must be protected, non-zapped text on the
									// same row that starts one or two columns past the end of the
									// previous field and begins with a dot.
									if (!pFollowingField.IsZapped && pFollowingField.HasText && pFollowingField.IsProtected &&
									   pFollowingField.Row == pFollowingField0.Row &&
									   pFollowingField.Column > pFollowingField0.Column + pFollowingField0.Length &&
									   pFollowingField.Column < pFollowingField0.Column + pFollowingField0.Length + 3)
									{
										pfollowingtext = pFollowingField.Text;
										if (pfollowingtext.Length == 0 || pfollowingtext[0] != '.')
											pfollowingtext = null;
									}
								}

								if (bol >= scanText.Length && pfollowingtext != null)
								{
									var idotlength = pfollowingtext.Length;

									// Trailing spaces are dropped before the check; any character
									// other than a space, dot or colon sets idotlength to -1 so
									// the lengths cannot match.
									while (idotlength > 0 && pfollowingtext[idotlength - 1] == ' ')
										idotlength--;
									for (var i1 = 0; i1 < idotlength; i1++)
									{
										if (pfollowingtext[i1] != ' ' && pfollowingtext[i1] != '.' && pfollowingtext[i1] != ':')
										{
											idotlength = -1;
											break;
										}
									}
									// The field is absorbed only when its trimmed length equals
									// its Length. Scanning then restarts at offset 0 of its text.
									if (idotlength == pFollowingField.Length)
									{
										i0++;
										scanText = pfollowingtext;
										bol = 0;
									}
									else
										break;
								}
								else
									break;
							}

							// is there a prompt form "xxxx:"?
							var isColonFound = false;
							// A colon right after the dots, or in place of them, marks the "xxxx:"
							// form; bol skips past it.
							if (bol < scanText.Length && scanText[bol] == ':')
							{
								isColonFound = true;
								bol++;
							}
							else if (bol >= scanText.Length && i0 < m_Screen.FieldCount - 1)
							{
								// If the text has run out, the next field can supply the colon
								// under the same adjacency rules, as long as it starts with ':'.
								var fld0 = m_Screen.Fields[i0];
								var fld = m_Screen.Fields[i0 + 1];
								if (!fld.IsZapped && fld.HasText && fld.IsProtected &&
									fld.Row == fld0.Row &&
									fld.Column > fld0.Column + fld0.Length &&
									fld.Column < fld0.Column + fld0.Length + 3 &&
									fld.Text.Length > 0 && fld.Text[0] == ':')
								{
									i0++;
									scanText = fld.Text;
									bol = 1;
									isColonFound = true;
								}
							}

							// is there an input field following?
							bol = StringHelper.FirstNonBlank(scanText, bol);
							// When fields were absorbed and non-blank text is left after the
							// colon, the prompt is not classed; the outer loop jumps past the
							// absorbed fields.
							if (i0 > i && bol < scanText.Length)
							{
								i = i0;
							}
							else
							{
								// see if the input field is on the same row as the prompt
								var _i = i0 + 1;
								// Zapped fields are skipped when looking for the field after the
								// prompt. It must lie on the prompt's row or an earlier one.
								for (; _i < m_Screen.FieldCount; _i++)
								{
									if (!m_Screen.Fields[_i].IsZapped)
										break;
								}
								if (_i < m_Screen.FieldCount && m_Screen.Fields[_i].Row <= pField.Row)
								{
									// One dot straight after the word is rejected. For "Name." eow
									// is 4, postColonSpaces is 0 and dots is 1, so text ending in
									// a full stop is not taken as a prompt.
									if (dots != 1 || postColonSpaces != 0)
									{
										if (isColonFound)
											isDisplayIntent = false;
										// A colon directly after the word, with no dots, is
										// dropped, so "Name:" alone is not classed here.
										if (dots == 0 && isColonFound && postColonSpaces == 0)
											isColonFound = false;
										if (dots > 0 || isColonFound)
										{
											// Example: "Name :" with no leading blanks gives eow
											// 5, one space and a colon, so it becomes a Prompt
											// with IgnoreCut. Its text is trimmed to "Name ".
											pField.Class = FieldClass.Prompt;
											if (!isDisplayIntent)
											{
												if (isColonFound || dots > 1)
													pField.Flags |= FieldFlags.IgnoreCut;
											}

											// trim the colon off the prompt if present
											pField.Text = pField.Text.Substring(0, firstNonBlank + eow);

											// Absorbed continuation fields are zapped from the
											// last back to i + 1; the outer loop later skips them
											// as zapped.
											while (i0 > i)
											{
												var pExtraField = m_Screen.Fields[i0];
												if (DEBUG_PROMPTS)
													DebugSingleton.Trace(LogCategory.RecognitionEngine, string.Format("Extra fields - deleting field {0}", i0));
												pExtraField.Class = FieldClass.Prompt;
												pExtraField.zap();
												i0--;
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}

		//--------------------------------------------------------------------------
		private void CheckForPromptersAtSpinButton(HostField pSpin)
		{
			// Works on the spin button's own screen, which need not be m_Screen.
			var pScreen = pSpin.Screen;

			for (var i = 0; i < pScreen.FieldCount; i++)
			{
				var fld = pScreen.Fields[i];
				if (fld.Class == FieldClass.Adjacent)
				{
					// Each Adjacent field aligned with the spin button is moved one align column
					// right.
					if (fld.AlignColumn == pSpin.AlignColumn && fld.AlignRow == pSpin.AlignRow)
						fld.m_iAlignCol++;
				}
			}
		}

		//--------------------------------------------------------------------------
		private ICheckValue GetDefaultCheckValue()
		{
			// First pass: the first check value that lists m_Locale exactly and whose
			// DefaultForLocale is not false.
			var i = 0;
			for (; i < m_CheckValues.Count; i++)
			{
				int j = 0;
				for (; j < m_CheckValues[i].Locales.Count; j++)
				{
					if (m_CheckValues[i].Locales[j] == m_Locale &&
						m_CheckValues[i].DefaultForLocale != false)
					{
						break;
					}
				}
				if (j < m_CheckValues[i].Locales.Count)
					break;
			}
			if (i < m_CheckValues.Count)
				return m_CheckValues[i];

			// Second pass: the same search for the locale's group, run only when the group differs
			// from the locale.
			var group = LocaleInfo.GetLocaleGroup(m_Locale);
			if (group != m_Locale)
			{
				for (i = 0; i < m_CheckValues.Count; i++)
				{
					int j = 0;
					for (; j < m_CheckValues[i].Locales.Count; j++)
					{
						if (m_CheckValues[i].Locales[j] == group &&
							m_CheckValues[i].DefaultForLocale != false)
						{
							break;
						}
					}
					if (j < m_CheckValues[i].Locales.Count)
						break;
				}
			}
			// If the group equalled the locale, i still equals Count from the first pass, so this
			// falls through.
			if (i < m_CheckValues.Count)
				return m_CheckValues[i];

			// Last pass: any check value whose SupportsLocale accepts the locale; null when none
			// qualifies.
			i = 0;
			for (; i < m_CheckValues.Count; i++)
			{
				if (m_CheckValues[i].SupportsLocale(m_Locale) &&
					m_CheckValues[i].DefaultForLocale != false)
				{
					break;
				}
			}
			return i < m_CheckValues.Count ? m_CheckValues[i] : null;
		}

        //--------------------------------------------------------------------------
        public bool ApplyFilters(HostField field)
        {
            m_Screen = field.Screen;

            // Records are copied from the repository before matching so the filters used are
            // current.
            CopyRecordsFromRepository();

            // identifyFields is false, so matches only rewrite text. Nothing is reclassified or
            // recorded as a filter location, and the result reports whether a replacement was
            // made.
            return SearchFilters(field.Index, false);
        }

		//--------------------------------------------------------------------------
		private void CheckFilters(bool bAll)
		{
			if (FULLDUMP)
				DebugSingleton.Trace(LogCategory.RecognitionEngine, ">>> Recognising filters");

			for (var i = 0; i < m_Screen.FieldCount; i++)
			{
				var pField = m_Screen.Fields[i];
				if (!pField.IsZapped && pField.HasText && pField.IsProtected)
				{
					// Unless bAll is set, only fields that are neither original nor known are
					// filtered.
					if (bAll || !pField.IsOriginal)
					{
						if (bAll || !pField.IsKnown)
						{
							// A field that a replacement emptied is zapped.
							if (SearchFilters(i, true) && !pField.HasText)
							{
								pField.zap();
							}
						}
					}
				}
			}
		}

		//--------------------------------------------------------------------------
		private bool SearchFilters(int iField, bool identifyFields)
		{
			var filtersWereApplied = false;
			var field = m_Screen.Fields[iField];
			var find = new FindInfo { Text = field.Text };

			for (var i = 0; i < m_Filters.Count; i++)
			{
				int t;
				var pFilterAggregate = m_Filters[i];
                var pFilter = pFilterAggregate.Filter();

                // Filters with search type 0 fire at most once; WasApplied is only called below
                // when identifyFields is true.
                if (pFilter.SearchTypeInt == 0)
                {
                    if (pFilterAggregate.IsApplied())
                        continue; // for
                }

				var end = pFilter.SearchString.Length - 1;
				find.StartIndex = 0;
                // Search strings shorter than three characters, or ending in ".." or ". .", match
                // against the whole text; otherwise IgnoreDots sets the length.
                if (end < 2 ||
					(pFilter.SearchString[end] == '.' && pFilter.SearchString[end - 1] == '.') ||
					(pFilter.SearchString[end] == '.' && pFilter.SearchString[end - 1] == ' ' && pFilter.SearchString[end - 2] == '.'))
				{
					find.TextLength = find.Text.Length - find.StartIndex;
				}
				else
				{
					find.TextLength = IgnoreDots(find.Text) - find.StartIndex;
				}

				// if bracketted by exact number of spaces in filter, and exact number of spaces are present in field:
				var spaces = 0;
				// Text keeps only as many trailing spaces as the search string has. Example:
				// filter "OK " against "OK   " has f2End 3 and spaces 1, so TextLength drops by 2.
				for (t = end; t >= 0 && pFilter.SearchString[t] == ' '; t--)
				{
					spaces++;
				}
				var f2End = 0;
				for (t = find.TextLength - 1; t >= 0 && (find.Text[t] == ' '); t--)
				{
					f2End++;
				}
				var adj = Math.Max(0, f2End - spaces);
				find.TextLength -= adj;

				spaces = 0;
				// Leading spaces are handled the same way by moving StartIndex: " OK" against "
				// OK" moves StartIndex to 2.
				for (t = 0; t < pFilter.SearchString.Length && pFilter.SearchString[t] == ' '; t++)
				{
					spaces++;
				}
				var f2Start = 0;
				for (t = 0; t < find.Text.Length && (find.Text[t] == ' '); t++)
				{
					f2Start++;
				}
				adj = Math.Max(0, f2Start - spaces);

				find.StartIndex += adj;
				find.TextLength -= adj;

				// the following measurement is checked with info.TextLength in the Find method.
				// empty text length with a spaces filter should not match
				if (find.TextLength == 0)
					continue;

				// A nonzero column type counts from the window's right edge. With WindowColumn 0
				// and width 80, start 5 gives column 4 and end 3 from the right gives 77. Reversed
				// bounds are swapped.
				if (pFilter.StartColumn != 0)
				{
					var start = pFilter.StartColumn;
					if (pFilter.StartColumnType != 0)
						start = -start;
					var end1 = pFilter.EndColumn;
					if (pFilter.EndColumnType != 0)
						end1 = -end1;
					start = start < 0 ? m_Screen.WindowColumn + m_Screen.WindowWidth + start : m_Screen.WindowColumn + start - 1;
					end1 = end1 < 0 ? m_Screen.WindowColumn + m_Screen.WindowWidth + end1 : m_Screen.WindowColumn + end1 - 1;
					if (end1 < start)
					{
						var swap = start;
						start = end1;
						end1 = swap;
					}
					// The test uses the trimmed start of the text, before any match offset is
					// known.
					if (field.Column + find.StartIndex < start || field.Column + find.StartIndex > end1)
					{
						continue; // for
					}
				}
				if (pFilter.StartRow != 0)
				{
					var start = pFilter.StartRow;
					if (pFilter.StartRowType != 0)
						start = -start;
					var end2 = pFilter.EndRow;
					if (pFilter.EndRowType != 0)
						end2 = -end2;
					start = start < 0 ? m_Screen.WindowRow + m_Screen.WindowHeight + start : m_Screen.WindowRow + start - 1;
					end2 = end2 < 0 ? m_Screen.WindowRow + m_Screen.WindowHeight + end2 : m_Screen.WindowRow + end2 - 1;
					if (end2 < start)
					{
						var swap = start;
						start = end2;
						end2 = swap;
					}
					int row = field.Row;
					// For a non-original CareWare field, the end row of its linked prompt is used
					// when that row lies above the field.
					if (!field.IsOriginal && field.Is(FieldClass.CareWare))
					{
						var pPrompt = field.Link;
						if (pPrompt != null)
						{
							var endOfPrompt = pPrompt.Row + pPrompt.Height;
							if (endOfPrompt < row) // prompt above input field?
								row = endOfPrompt;
						}
					}

					if (row < start || row > end2)
					{
						continue; // for
					}
				}

				find.FindString = pFilter.SearchString;
				find.FindLength = find.FindString.Length;
				// An escaped "\?" counts as one character, so FindLength is the length the pattern
				// matches in the text.
				for (t = 0; t < find.FindString.Length - 1; t++)
				{
					if (find.FindString[t] == '\\' && find.FindString[t + 1] == '?')
						find.FindLength--;
				}
				find.IsLeadingWildcard = pFilter.LeadingWildCard;
				find.IsTrailingWildcard = pFilter.TrailingWildCard;
				find.IsCaseSensitive = pFilter.CaseSensitive;
				find.ReplaceString = pFilter.ReplaceString;
				find.ReplaceType = pFilter.ReplaceTypeInt;

				var fFindAgain = true;
				// The loop repeats only for search type 2 after a replacement, so every occurrence
				// in the field is rewritten in turn.
				while (fFindAgain)
				{
					fFindAgain = false;
					if (Find(ref find))
					{
						var convertedSomething = 0;
						var shouldWeTestForConvertedSomething = false;

						if (identifyFields)
						{
							pFilterAggregate.WasApplied();

							// The location is the matched column: field column + trimmed start +
							// match offset.
							var location = new FilterLocation(pFilter, field.Row, field.Column + find.StartIndex + find.MatchedOffset);
							m_Screen.m_FilterLocations.Add(pFilter, location);

                            DebugSingleton.Trace(LogCategory.RulesOfRecognition, LogLevel.Info, string.Format(">>> Recognising rules filters: found matched text '{0}' at Row  {1} Column {2}",
                                                                                                 find.FindString, field.Row, field.Column));

							if (pFilter.ThisType != 0)
							{
								if (pFilter.IsIdentifyMatched)
								{
									// With IsIdentifyMatched, the field is split so the match
									// becomes its own field. First it is split before the match
									// and the new field taken; then it is split after the match
									// when text is left over.
									if (find.StartIndex + find.MatchedOffset > 0)
									{
										m_Screen.SplitField(field, find.StartIndex + find.MatchedOffset);
										find.TextLength -= find.MatchedOffset;
										find.StartIndex = find.MatchedOffset = 0;
										iField++;
										field = m_Screen.Fields[iField];
										find.Text = field.Text;
									}
									if (find.FindLength < find.TextLength)
									{
										m_Screen.SplitField(field, find.FindLength);
										find.TextLength = find.FindLength;
									}
								}
								// ConvertClass returns 1 on success; results are OR-ed so one
								// success is enough.
								convertedSomething |= ConvertClass(iField, 0, pFilter.ThisType, true);
								shouldWeTestForConvertedSomething = true;
							}
							if (pFilter.PreviousType != 0)
							{
								convertedSomething |= ConvertClass(iField, -1, pFilter.PreviousType, pFilter.IsPreviousPadding);
								shouldWeTestForConvertedSomething = true;
							}
							if (pFilter.NextType != 0)
							{
								convertedSomething |= ConvertClass(iField, 1, pFilter.NextType, pFilter.IsNextPadding);
								shouldWeTestForConvertedSomething = true;
							}
						}

						if (pFilter.ReplaceTypeInt != 0)
						{

                            bool shouldConvert = false;

                            // A replacement needs at least one class conversion to succeed, unless
                            // no conversion was requested at all. That is always so when
                            // identifyFields is false.
                            if (shouldWeTestForConvertedSomething)
                            {
                                if (convertedSomething > 0)
                                {
                                    shouldConvert = true;
                                }
                            }
                            else
                            {
                                // All filters in the set return zero and there is a replacement to make.
                                shouldConvert = true;
                            }

                            if (shouldConvert)
                            {
                                ConvertText(iField, find);
								filtersWereApplied = true;
								// if contnuous add character to this field and try again
								find.Text = field.Text;
								find.TextLength = find.Text.Length;
								for (t = 0; t < find.Text.Length && find.Text[t] == ' '; t++)
								{
								}
								find.StartIndex = t;
								find.TextLength -= t;
								if (pFilter.SearchTypeInt == 2 && find.TextLength > 0)
								{
									fFindAgain = true;
								}
							}
						}
					}
				}
			}
			return filtersWereApplied;
		}

		//--------------------------------------------------------------------------
		private bool Find(ref FindInfo find)
		{
			// The text window must be at least as long as the pattern.
			if (find.TextLength < find.FindLength)
				return false;

			// Without a leading wildcard, the match is anchored at StartIndex; without a trailing
			// one as well, it must fill the window exactly.
			if (!find.IsLeadingWildcard)
			{
				if (!FindText(ref find, find.Text, find.StartIndex))
					return false;
				if (!find.IsTrailingWildcard && find.TextLength != find.FindLength)
					return false;
				find.MatchedOffset = 0;
				return true;
			}
			// With only a leading wildcard, the match is anchored at the end of the window.
			if (!find.IsTrailingWildcard)
			{
				if (!FindText(ref find, find.Text, find.StartIndex + find.TextLength - find.FindLength))
					return false;
				find.MatchedOffset = find.TextLength - find.FindLength;
				return true;
			}

			// With both wildcards, every offset is tried and the first match wins. MatchedOffset
			// is relative to StartIndex.
			for (var i = 0; i <= find.TextLength - find.FindLength; i++)
			{
				if (FindText(ref find, find.Text, find.StartIndex + i))
				{
					find.MatchedOffset = i;
					return true;
				}
			}
			return false;
		}

		//--------------------------------------------------------------------------
		private bool FindText(ref FindInfo find, string text, int startIndex)
		{
			// Captures are reset on every attempt, so after a failed offset they hold only the
			// later, successful match.
			find.MatchedLength = 0;
			find.MatchedChars = new char[find.FindString.Length];
			int iFind = 0;
			int iText = startIndex;
			while (iFind < find.FindString.Length)
			{
				if (iText >= text.Length)
					return false;
				// '?' matches any character and records it in order for ConvertText.
				if (find.FindString[iFind] == '?')
				{
					find.MatchedChars[find.MatchedLength] = text[iText];
					find.MatchedLength++;
				}
				else if ((iFind < find.FindString.Length - 1) && find.FindString[iFind] == '\\' && find.FindString[iFind + 1] == '?')
				{
					// "\?" uses two pattern characters to match one literal '?' in the text.
					iFind++;
					if (text[iText] != '?')
						return false;
				}
				else
				{
					if (find.FindString[iFind] != text[iText])
					{
						// Unless the filter is case sensitive, characters compare after
						// Char.ToUpper.
						if (find.IsCaseSensitive || Char.ToUpper(find.FindString[iFind]) != Char.ToUpper(text[iText]))
							return false;
					}
				}
				iFind++;
				iText++;
			}
			return true;
		}

		//--------------------------------------------------------------------------
		private int ConvertClass(int iField, int iDir, FieldClass _class, bool bAllowPadding)
		{
			var result = -1;

			if (iField < 0 || iField >= m_Screen.FieldCount)
				return 0;

			// result 0 needs a protected target, 1 an unprotected one, 2 (Hyperlink) either; -1
			// covers all other classes, with no protection check.
			switch (_class)
			{
                case FieldClass.Prompt:
				case FieldClass.NonStandard1:
				case FieldClass.NonStandard2:
				case FieldClass.NonStandard3:
				case FieldClass.Text:
				case FieldClass.Numeric:
				case FieldClass.Combo:
				case FieldClass.AttentionKey:
				case FieldClass.Hilite:
				case FieldClass.Button:
				case FieldClass.Label:
				case FieldClass.Box:
				case FieldClass.Underline:
				case FieldClass.Highlight:
				case FieldClass.IconButton:
				case FieldClass.ConstantText:
				case FieldClass.Menu:
				case FieldClass.MenuItem:
				case FieldClass.Hotspot:
					result = 0;
					break;
                case FieldClass.PromptedArrow:
				case FieldClass.Caption:
				case FieldClass.Square:
				case FieldClass.Round:
				case FieldClass.Diamond:
				case FieldClass.Rectangle:
				case FieldClass.Graphical:
				case FieldClass.ComboItem:
				case FieldClass.Edit:
				case FieldClass.DropDownEdit:
				case FieldClass.CheckBox:
					result = 1;
					break;
				case FieldClass.Hyperlink:
					result = 2;
					break;
				default:
					break;
			}

			// iDir -1 or 1 moves to the neighbour. With padding allowed, protected empty fields
			// that are not underlined are skipped; running off either end returns 0.
			while (iDir != 0)
			{
				iField += iDir;
				if (iField < 0 || iField >= m_Screen.FieldCount)
					return 0;
				var fld = m_Screen.Fields[iField];
                if(fld.IsProtected && !fld.HasText && !fld.HostAttribute.IsUnderlined && bAllowPadding == true)
				    continue;
				break;
			}
			var field = m_Screen.Fields[iField];
			// A field that is already identified counts as a success and is left unchanged.
			if (field.IsIdentified)
				return 1;
			if (result == 0 && !field.IsProtected)
				return 0;
			if (result == 1 && field.IsProtected)
				return 0;
			if (_class == (FieldClass)PS_UNKNOWN)
			{
				m_Screen.AddFlag(ScreenFlags.PropsAdded);
				return 1;
			}

			// Known or zapped fields are not reclassified but still count as a success.
			if (!field.IsKnown && !field.IsZapped)
			{
				field.Class = _class;
				field.Flags |= FieldFlags.IdentifiedByRules;
				if (!field.IsProtected || field.IsVisible)
					field.Flags |= FieldFlags.IgnoreCut;
			}
			return 1;
		}

		//--------------------------------------------------------------------------
		private void ConvertText(int iField, FindInfo find)
		{
			var field = m_Screen.Fields[iField];
			var sb = new StringBuilder();
			int j = 0;
			int i;

			// Builds the replacement: "\?" gives a literal '?', each bare '?' takes the next
			// captured character, and anything else is copied.
			for (i = 0; i < find.ReplaceString.Length; i++)
			{
				if ((i < find.ReplaceString.Length - 1) && find.ReplaceString[i] == '\\' && find.ReplaceString[i + 1] == '?')
				{
					i++;
					sb.Append('?');
				}
				else if (find.ReplaceString[i] == '?')
				{
					sb.Append(find.MatchedChars[j]);
					j++;
				}
				else
				{
					sb.Append(find.ReplaceString[i]);
				}
			}

			// Replace type 1 swaps in the whole field text.
			if (find.ReplaceType == 1)
			{
				field.Text = sb.ToString();
				return;
			}

			var oldText = field.Text;

			// Otherwise the matched span is spliced. Example: "F3=Exit" with pattern "F?=" and
			// replacement "PF?:" becomes "PF3:Exit".
			var startIndex = find.StartIndex + find.MatchedOffset;
			var newText = startIndex > 0 ? oldText.Substring(0, startIndex) : string.Empty;

			newText += sb.ToString();

			if (startIndex + find.FindLength < oldText.Length)
			{
				newText += oldText.Substring(startIndex + find.FindLength);
			}

			field.Text = newText;
		}

		//--------------------------------------------------------------------------
		private void RemoveUnusedProperties(HostScreen pScr, HostField field)
		{
			for (var iField = field.Index; iField < pScr.FieldCount; iField++)
			{
				var pField = pScr.Fields[iField];
				// Only the field itself, and AiDescription fields with the same position and
				// length, are cleaned.
				if (pField == field || pField.Is(FieldClass.AiDescription))
				{
					if (pField.Row == field.Row && pField.Column == field.Column && pField.Length == field.Length)
					{
						// A mnemonic equal to the field text, or a key equivalency equal to the
						// field's own key, adds nothing and is removed. An empty AIOutput is
						// removed, and the three boolean flags are removed when set.
						if (pField.GetText(FieldPropertyCodes.MnemonicText, "") == field.Text)
							pField.RemoveProperty(FieldPropertyCodes.MnemonicText);
						if (pField == field &&
							pField.Key == pField.GetShort(FieldPropertyCodes.KeyEquivalency, (short)0))
						{
							pField.RemoveProperty(FieldPropertyCodes.KeyEquivalency);
						}
						if (string.IsNullOrEmpty(pField.GetText(FieldPropertyCodes.AIOutput, "")))
							pField.RemoveProperty(FieldPropertyCodes.AIOutput);
						if (pField.GetBoolean(FieldPropertyCodes.InNegativeList, false))
							pField.RemoveProperty(FieldPropertyCodes.InNegativeList);
						if (pField.GetBoolean(FieldPropertyCodes.InPositiveList, false))
							pField.RemoveProperty(FieldPropertyCodes.InPositiveList);
						if (pField.GetBoolean(FieldPropertyCodes.DontMove, false))
							pField.RemoveProperty(FieldPropertyCodes.DontMove);
					}
				}
			}
		}

		//--------------------------------------------------------------------------
		private void CheckFunctionKeys()
		{
			var keysFound = 0;
			var enterKeyFound = -1;
			var okKeyFound = -1; // a temporary ENTER key to be promoted to OK key if none other found
			var addEnter = false; // don't add an ENTER key to mask field unless it is explicitly desired
			var isScannable = true;

			if (FULLDUMP)
				DebugSingleton.Trace(LogCategory.RecognitionEngine, ">>> Recognising function keys");

			// The bottom window row is scanned first. The scan covers up to five rows, or reaches
			// up to the first Button's row if that lies higher.
			var firstRowToInspect = m_Screen.WindowRow + m_Screen.WindowHeight - 1;
			var cutoffRowToInspect = firstRowToInspect - 4;
			var lastRowWithButton = firstRowToInspect;

			for (int i = 0; i < m_Screen.FieldCount; i++)
			{
				var fld = m_Screen.Fields[i];
				if (fld.Is(FieldClass.Button))
				{
					lastRowWithButton = fld.Row;
					cutoffRowToInspect = Math.Min(cutoffRowToInspect, fld.Row);
					break;
				}
			}
			// search contigous rows starting from the window's bottom + 1
			for (var iRow = firstRowToInspect; iRow >= cutoffRowToInspect; iRow--)
			{
				var isLineAFunctionKeyLine = CheckFunctionKeyLine(iRow, ref isScannable);
				// Once keys are found, a row without keys ends the scan if it is at or above the
				// first Button's row.
				if (isLineAFunctionKeyLine == 0 && keysFound > 0)
				{
					if (iRow <= lastRowWithButton) break;
				}
				if (isLineAFunctionKeyLine > 0)
				{
					// A key line on the cutoff row extends the scan by one row, so a contiguous
					// block of key lines is read in full.
					if (iRow == cutoffRowToInspect && cutoffRowToInspect > 0)
						cutoffRowToInspect--;
				}
				keysFound += isLineAFunctionKeyLine;
			}

			// find instance of Enter key
			if (DEBUG_FNCKEY)
				DebugSingleton.Trace(LogCategory.RecognitionEngine, "+++ Searching for Ok button insertion point");

			for (int i = 0; i < m_Screen.FieldCount; i++)
			{
				var fld = m_Screen.Fields[i];
				if (fld.IsZapped)
					continue;
				if (FieldClass.Button == fld.Class)
				{
					var key = fld.Key;
					// A zero-length button with no key is treated as Enter; a KeyEquivalency
					// property overrides the key.
					if (key == 0 && fld.Length == 0)
						key = (int)VirtualKey.Enter;
					fld.Key = fld.GetShort(FieldPropertyCodes.KeyEquivalency, (short)key);
					if (fld.Key == (int)VirtualKey.Enter)
					{
						// enterKeyFound ends at the last Enter button. okKeyFound takes the first
						// Enter button that was not added, unless another button already set it.
						enterKeyFound = i;
						if (!fld.IsAdded && okKeyFound == -1)
							okKeyFound = i;
					}

					// process updated buttons
					// look for blank "OK" placeholder button and/or a temporary Enter key button
					else if (fld.Length == 0 && fld.Column == 0) // use "All Rows" rule
					{
						enterKeyFound = i;
					}
					else if (okKeyFound == -1)
					{
						okKeyFound = i;
					}
				}
			}
			HostField pentF = null;
			if (enterKeyFound != -1)
			{
				pentF = m_Screen.Fields[enterKeyFound];
				// A zero-length Enter placeholder becomes a known, added function key.
				if (pentF.Length == 0)
				{
					pentF.Type = FieldType.FunctionKey;
					pentF.Flags |= FieldFlags.KNOWN | FieldFlags.ADDED;
				}
			}

			HostField pOkF = null;
			if (okKeyFound == -1)
			{
				if (DEBUG_FNCKEY)
					DebugSingleton.Trace(LogCategory.RecognitionEngine, "+++ No keys, found, inserting Enter at the end");
			}
			else
				pOkF = m_Screen.Fields[okKeyFound];


			if (!addEnter && m_Screen.HasPS)
			{
				HostField pField = null;
				if (enterKeyFound != -1)
				{
					// An Enter button on the same row as the OK candidate serves as the OK button
					// where it is.
					if (okKeyFound != -1 && pentF?.Row == pOkF?.Row)
					{
						// use temporary Enter key as OK button
						pField = pentF;
					}
					if (pField == null)
					{
						// Otherwise the Enter button is moved with MoveField and given the row of
						// the field at okKeyFound + 1, or row 99 when there is no candidate.
						pField = m_Screen.MoveField(enterKeyFound, okKeyFound);
						pField.Row = (okKeyFound == -1) ? 99 : m_Screen.Fields[okKeyFound + 1].Row;  // default values for added key
					}
				}
				else
				{
					// With no Enter button, a new zero-length Enter key is created at the same
					// position rules, with a unique ID.
					pField = m_Screen.NewField(okKeyFound);
					pField.Key = (int)VirtualKey.Enter;
					pField.Row = (okKeyFound == -1) ? 99 : m_Screen.Fields[okKeyFound + 1].Row;
					pField.Column = (okKeyFound == -1) ? 99 : m_Screen.Fields[okKeyFound + 1].Column;
					pField.Length = 0;
					pField.ID = m_Screen.GetUniqueFieldID();
				}
				pField.Class = FieldClass.Button;
				pField.Type = FieldType.FunctionKey;
				pField.m_iAlignRow = pField.Row;
				pField.m_iAlignCol = pField.Column;
				pField.Flags |= 33563664u;
				// A zero-length Enter button with no mnemonic text property is labelled "OK" with
				// mnemonic 'O'.
				if (pField.Key == (int)VirtualKey.Enter && pField.Length == 0 && !pField.IsSet((ushort)FieldPropertyCodes.MnemonicText))
				{
					pField.m_cMnemonic = 'O';
					pField.Text = "OK";
				}
				if (pField.Length == 0)
				{
					pField.Flags |= FieldFlags.IDENTIFIED | FieldFlags.ADDED;
				}
				pField.setAttrs(6356992u);
				// Runs after the text is set, so a mnemonic equal to "OK" is dropped.
				RemoveUnusedProperties(m_Screen, pField);
			}

			if (DEBUG_FNCKEY)
				DebugSingleton.Trace(LogCategory.RecognitionEngine, "+++ Searching for duplicate keys");

			// find duplicate keys (with the same text or same key value)
			for (var fclass = 0; fclass < m_Screen.FieldCount - 1; fclass++)
			{
				var pFClass = m_Screen.Fields[fclass];

				if (pFClass.IsZapped || (pFClass.Class != FieldClass.Button))
					continue; // for

				for (var i = fclass + 1; i < m_Screen.FieldCount; i++)
				{
					var pField = m_Screen.Fields[i];

					if (pField.IsZapped || (pField.Class != FieldClass.Button))
						continue; // for

					var fClassText = pFClass.GetText(FieldPropertyCodes.MnemonicText, pFClass.Text);
					var fieldText = pField.GetText(FieldPropertyCodes.MnemonicText, pField.Text);
					// Texts (mnemonic text when set) are compared ignoring case. If initial texts
					// differ, both are restored and compared again case sensitively, so texts that
					// differ only after editing are kept.
					if (String.Compare(fClassText, fieldText, StringComparison.InvariantCultureIgnoreCase) == 0)
					{
						if (pFClass.InitialText == pField.InitialText)
						{
							pFClass.zap();
						}
						else
						{
							// Does the trick with text like "&OK" vs "&OK Now" that causes duplicates
							pFClass.Text = pFClass.InitialText;
							pField.Text = pField.InitialText;
							fClassText = pFClass.GetText(FieldPropertyCodes.MnemonicText, pFClass.Text);
							fieldText = pField.GetText(FieldPropertyCodes.MnemonicText, pField.Text);

							if (fClassText == fieldText)
							{
								pFClass.zap();
							}
						}
					}
					// Buttons with the same effective key are duplicates whatever their text.
					if (pFClass.GetShort(FieldPropertyCodes.KeyEquivalency, (short)pFClass.Key) ==
						pField.GetShort(FieldPropertyCodes.KeyEquivalency, (short)pField.Key))
					{
						pFClass.zap();
					}
				} // end for j
			} // end for i

			m_Screen.ResetRows();
			m_Screen.ApplyTempProps();
		}
	} // RecognitionEngine
}
