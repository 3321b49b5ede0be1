using System;
using System.Linq;
using ixrinia.Analysis;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;
using ixrinia.Resources;
using ixrinia.Fields;

namespace ixrinia.Recognition {
	/// <summary>
	/// Class for managing recognition screenids
	/// </summary>
	public class SidFind {
		/// <summary>	Minimum length of the screen id string		</summary>
		private const int MIN_SCRNID_LEN = 4;

		/// <summary>
		/// Looks for a default screen ID. If it finds one, it passes it in to the screen.
		/// </summary>
		/// <param name="screen">	HostScreen			</param>
		/// <param name="defaultScreenID">	ScreenID						</param>
		/// <returns>
		/// True if it succeeds, false if it fails. 
		/// </returns>
		public static bool ApplyDefaultScreenID(HostScreen screen, IScreenID defaultScreenID) {
            // The default applies only if every ID string is found; scanning stops at the
            // first ID string that is missing.
            bool bFoundDefaultScreenID = false;

			// Check to see if default screen id is somewhere on the screen
			foreach (IdString ids in defaultScreenID.IdStrings) {
				// The screen is a linear buffer, so cell index is row times columns plus column.
				// For example, row 2, column 5 on an 80-column screen is 165.
				int start = (ids.Row * screen.PSColumns) + ids.Column;
				int len = ids.Match.Length;
				bool actual_char_exists = false;

				// Check for screen id
				int i;
				// Each cell must carry the 0x00400000 bit. A cell with 0x00100000 is allowed only
				// at the first or last position.
				for (i = 0; i < len; ++i) {
					// Make sure we have a character there and not an attribute
					if ((screen.Cell(start + i) & 0x00400000u) == 0)
						break;
					if ((screen.Cell(start + i) & 0x00100000u) != 0) {
						if (i == 0 || i == len - 1)
							continue;
						break;
					}
					if (HostHelper.PS_DBCHAR(screen.Cell(start + i)) != ' ')
						actual_char_exists = true;
				}
				// Stop at the first ID string that isn't found on the screen
				if (!actual_char_exists || i != len) {
					bFoundDefaultScreenID = false;
					break;
				}
				// A result of true means every ID string matched.
				bFoundDefaultScreenID = true;
			}

			if (bFoundDefaultScreenID) {
				// Clear all existing screenid's, we are placing our own default
				ClearExistingScreenIDs(screen);

				// All ID strings are marked.
				foreach (IdString ids in defaultScreenID.IdStrings) {
					int start = (ids.Row * screen.PSColumns) + ids.Column;
					int end = ids.Match.Length;
					for (int i = 0; i < end; ++i) {
						screen.Map[start + i].IsScreenID = true;
					}
				}

				return true;
			} else
				return false;
		}

		/// <summary>
		/// Finds the best possible screen ID, and applies it to the screen.
		/// </summary>
		/// <param name="screen">	HostScreen			</param>
		/// <returns>
		/// True if it succeeds, false if it fails. 
		/// </returns>
		public static bool ApplyBestScreenID(HostScreen screen) {

			// Old marks are cleared first so only the new ID is flagged.
			ClearExistingScreenIDs(screen);

			// Setup score
			SCORES scores = new SCORES();
			SetupScores(scores, screen);

			// Find the best fit for the screen id.
			return FindScreenID(scores, screen);
		}

		/// <summary>
		/// Find a screen identifier
		/// </summary>
		/// <param name="scores">	The scoring parameters 						</param>
		/// <param name="screen">	HostScreen						</param>
		/// <returns>
		/// True if identifier was found, otherwise false
		/// </returns>
		private static bool FindScreenID(SCORES scores, HostScreen screen) {
			// BestMatch is the largest int and BestScore the smallest, so the first window always
			// wins.
			scores.BestMatch = int.MaxValue;
			scores.BestScore = int.MinValue;

			for (int i = 0; i < screen.PSRows; ++i) {
				// Windows are MIN_SCRNID_LEN cells wide. The last start excluded is PSColumns-4,
				// so that window is never considered.
				for (int j = 0; j < screen.PSColumns - (MIN_SCRNID_LEN); ++j) {
					int total = 0;
	
					// Total the minimum length from here
					for (int k = 0; k < MIN_SCRNID_LEN; ++k)
						total += scores.Scores[i, j + k];

					// The window sum minus Matches is compared with a strict greater-than, so on a
					// tie the earliest row and column win.
					if (total - scores.Matches[i, j] > scores.BestScore) {
						scores.BestMatch = scores.Matches[i, j];
						scores.BestScore = total - scores.Matches[i, j];
						scores.BestRow = i;
						scores.BestColumn = j;
					}
				}
			}

			// Adjust the final score to be the best score+best match
			int nRowStart = scores.BestRow * screen.PSColumns;
			// The right edge uses LogicalColumns while the row stride uses PSColumns.
			int nRowEnd = (scores.BestRow * screen.PSColumns) + (screen.LogicalColumns - 1);
			int beg = (scores.BestRow * screen.PSColumns) + scores.BestColumn;
			int end = beg + (MIN_SCRNID_LEN - 1);
			int loop;
			// The span grows left and right from the best window until an attribute cell or the
			// row edge.
			for (loop = beg; loop > nRowStart; --loop)
				if (screen.PS.Cell(loop - 1).IsAttribute)
					break;

			int loop2;
			for (loop2 = end; loop2 < nRowEnd; ++loop2)
				if (screen.PS.Cell(loop2 + 1).IsAttribute)
					break;

			// Associate this with the screen
			for (int j = loop; j <= loop2; ++j) {
				screen.Map[j].IsScreenID = true;
				// Cells that are marked get a score of -1.
				scores.Scores[j / screen.PSColumns, j % screen.PSColumns] = -1;
			}

			// This method always returns true, even when every score is negative.
			return true;
		}

		/// <summary>
		/// Setup scores
		/// </summary>
		/// <param name="scores">	The scoring parameters	</param>
		/// <param name="screen">	HostScreen</param>
		private static void SetupScores(SCORES scores, HostScreen screen) {
			// Starting with the 0x00400000 bit set lets cells before the first attribute keep
			// their score.
			uint curr_psattr = 0x00400000u;

			// Setup initial scores
			for (int i = 0; i < screen.PSRows; ++i) {
				for (int j = 0; j < screen.PSColumns; ++j) {
                    int index = (i * screen.PSColumns) + j;

                    switch (screen.Map[index].Class) {
                        case FieldClass.BoilerText:
                        case FieldClass.ColumnHeader:
                        case FieldClass.GroupHead:
                        case FieldClass.NoSpace:
                        case FieldClass.Link:
                        case FieldClass.Picture:
                        case FieldClass.Section:
                        case FieldClass.SelectText:
                        case FieldClass.WinIcon:
                            scores.Scores[i, j] = -1;
                            break;
                        case FieldClass.Opt:
                            scores.Scores[i, j] = 1;
                            break;
                        case FieldClass.Date:
                        case FieldClass.DateTime:
                            scores.Scores[i, j] = 10;
                            break;
                        case FieldClass.Label:
                        case FieldClass.TableHead:
                        case FieldClass.LabelHigh:
                        case FieldClass.RuleHorz:
                        case FieldClass.RuleVert:
                        case FieldClass.Time:
                            scores.Scores[i, j] = 7;
                            break;
                        default:
                            scores.Scores[i, j] = 4;
                            break;
                    }

					// Non-attribute cells score 1 more, and 3 more if they are not blank.
					if (screen.PS.Cell(index).IsAttribute)
						curr_psattr = screen.PS[index];
					else {
						scores.Scores[i, j] += 1;

						if (screen.PS.Cell(index).Character != ' ')
							scores.Scores[i, j] += 2;
					}

					// Increase if row is near top of screen
					switch (i - screen.WindowRow) {
                        case 0:
                            scores.Scores[i, j] += 3;
				            break;
                        case 1:
                            scores.Scores[i, j] += 2;
				            break;
                        default:
                            scores.Scores[i, j] -= 1;
				            break;
					}

					// Check current input field
					if (screen.Map[index].IsIdentified)
						scores.Scores[i, j] += 5;

					// If bPSAttr_DBCS, make sure it is set, no attribs are set.
					if ((curr_psattr & 0x00400000u) == 0)
						scores.Scores[i, j] = -1;
				}
			}

			// Adjust scores
			for (int i = 0; i < screen.PSRows; ++i) {
				for (int j = 0; j < screen.PSColumns; ++j) {
					// Find end of line for the scoring
					int count = j;
					int altPos = (i * screen.PSColumns) + j;
					// This scans to the next attribute or the row end, then trims trailing blanks
					// back.
					while (count < screen.PSColumns) {
						if (screen.PS.Cell(altPos).IsAttribute)
							break;
						++count;
						++altPos;
					}

					int beg_j = count -= 1;
					--altPos;
					while (count > j) {
						if (screen.PS.Cell(altPos).Character != ' ')
							break;
						--count;
						--altPos;
					}

					if (count > j) {
						int pos = (i * screen.PSColumns) + j;
						bool bLowerCase = false;
						bool bUpperCase = false;
						bool bNumeric = false;
						bool bSpace = false;
						bool bValidChars = true;
						// Whitespace, or any character outside letters, digits and $@#._-, makes
						// add_score zero later.
						for (int k = pos; k <= altPos; ++k) {
							char ch = screen.PS.Cell(k).Character;
							if (char.IsWhiteSpace(ch)) {
								bSpace = true;
								bValidChars = false;
							} else if (char.IsDigit(ch))
								bNumeric = true;
							else if (char.IsLetter(ch)) {
								if (char.IsUpper(ch))
									bUpperCase = true;
								else
									bLowerCase = true;
							} else if ("$@#._-".IndexOf(ch) < 0)
								bValidChars = false;
						}

						int score = 0;
						int add_score = 0;

						if (bSpace)
							--add_score;

						// Simple common sense checks,
						// should also be extended any time we want to exclude
						// a particular pattern
						if (!bUpperCase && !bLowerCase) {
							// A run with no letters loses 10 in score, which the valid-character
							// rule does not cancel.
							score -= 10;
						} else {
							if (bUpperCase && !bLowerCase)
								add_score += 2;

							if (bNumeric)
								++add_score;

							char ch = screen.PS.Cell(pos).Character;
							if (char.IsDigit(ch))
								add_score -= 1;
							else if (char.IsLetter(ch) || "$#@".IndexOf(ch) >= 0) {
								++add_score;
								if (char.IsDigit(screen.PS.Cell(altPos).Character))
									++add_score;
							}
						}

						// A run length of 4 to 10 characters gains 1.
						if (count - j + 1 >= MIN_SCRNID_LEN
							&& count - j + 1 <= 10
							)
							++add_score;

						// Only valid with matched chars
						if (!bValidChars)
							add_score = 0;

						// Attributes
						if (screen.PS.Cell(pos).IsProtected
							&& screen.PS.Cell(pos).IsUnderlined)
							score += 2;

						// Special check against a label ending with ::
						if (screen.PS.Cell(altPos).Character == ':') {
							add_score = 0;
							for (int k = count, max = Math.Min(screen.PSColumns, count + 1 + 10); k < max; ++k)
								scores.Scores[i, k] -= 10;
						}

						while (j <= count) {
							scores.Scores[i, j] += score + add_score;
							++j;
						}
						// The loop moves j to the run's last cell, and the for loop's increment
						// then steps past it.
						j = beg_j;
					}
				}
			}
		}

        /// <summary>
        /// Clear existing screen IDs.
        /// </summary>
        /// <param name="screen">The screen.</param>
        private static void ClearExistingScreenIDs(HostScreen screen) {
            for (int i = 0; i < (screen.PSRows * screen.PSColumns); i++) {
                screen.Map[i].IsScreenID = false;
            }
        }

        private class SCORES {
			public int[,] Scores { get; }

			public int[,] Matches { get; }

		    public int BestScore { get; set; }

		    public int BestMatch { get; set; }

		    public int BestRow { get; set; }

		    public int BestColumn { get; set; }

		    public SCORES() {
				// The fixed size allows at most 27 rows by 132 columns; larger screens overflow
				// these arrays.
				Scores = new int[27, 132];	
				Matches = new int[27, 132];	
			}
		}
	}	// end class SidFind
}	// end namespace ixrinia.Recognition
