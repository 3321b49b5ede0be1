using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;
using ixrinia.Analysis;
using ixrinia.Fields;

namespace ixrinia.Recognition {
	/// <summary>
	/// Logic for recognizing screen fields, both manual and automatic
	/// </summary>

    public partial class RecognitionEngine {
		#region Debug support

		/// <summary>
		/// TraceFields - Dumps fields
		/// </summary>
		/// <param name="prefixTitle">Custom title</param>
		/// <param name="pScr">Screen</param>
		/// <param name="enabled">Enable/Disable</param>
        public static void TraceFields(string prefixTitle, HostScreen pScr, bool enabled = true) {
	        // Callers can pass false to silence a dump without checking the log level themselves.
	        if (enabled == false) return;

            // Checking the category first avoids building the whole table when Warning is not
            // enabled for RecogEngine.
            if (!DebugSingleton.IsLogCategoryEnabled(LogCategory.RecogEngine, ixrinia.Utilities.Logging.LogLevel.Warning))     
		        return;

            // The writer is disposed at the end of the block, so the table is flushed as one unit.
            using (TraceWriter TrFile = new TraceWriter(LogCategory.RecogEngine, ixrinia.Utilities.Logging.LogLevel.Warning)) {

                TrFile.WriteLine(string.Format("FIELD DUMP: Fields = {0}", pScr.FieldCount));
		        // Column widths below must match this header; changing a width means changing the
		        // header and both separator lines.
		        TrFile.WriteLine("FLD|Idx|ID  |Par |*|CL|TY|SR  |SC  |SL |AR  |AC  |AL |AH|AW |Pr|Gr|Zor|ATTR |Lnk|Nxt|X  |Y  |CX |CY |FFW |TEXT");
		        TrFile.WriteLine("---+---+----+----+-+--+--+----+----+---+----+----+---+--+---+--+--+---+-----+---+---+---+---+---+---+----+----------------------------------------------------------------------------");

		        // The first column is the position in Fields, and the second is the field's own
		        // Index, which can differ.
		        for (int i = 0; i < pScr.FieldCount; i++) {
		        	HostField F = pScr.Fields[i];

		            TrFile.Write(string.Format("{0,3}|", i));
		            TrFile.Write(string.Format("{0,3}|", F.Index));
		            TrFile.Write(string.Format("{0,4}|", (int)F.ID));
		            // A field with no parent prints dashes so the row keeps its column alignment.
		            if (F.Parent!=null  ) TrFile.Write(string.Format("{0,4}|", (int)F.Parent.ID) );
		            else TrFile.Write("----|");
		            TrFile.Write(F.IsZapped?"*|":" |");
		            TrFile.Write(GetFieldClass(F)	+ "|");
		            TrFile.Write(GetFieldType(F)	+ "|");
		            TrFile.Write(string.Format("{0,4}|", F.Row));
		            TrFile.Write(string.Format("{0,4}|", F.Column));
		            TrFile.Write(string.Format("{0,3}|", F.Length));
		            TrFile.Write(string.Format("{0,4}|", F.AlignRow));
		            TrFile.Write(string.Format("{0,4}|", F.AlignColumn));
		            TrFile.Write(string.Format("{0,3}|", F.AlignLength));
		            TrFile.Write(string.Format("{0,2}|", F.AlignHeight));
		            TrFile.Write(string.Format("{0,3}|", F.AlignWidth));
		            TrFile.Write(string.Format("{0,2}|", F.GetSize()));
		            // A MINWIDTH of zero means it is unset and prints as dashes rather than 0.
		            if (F.GetShort(FieldPropertyCodes.MINWIDTH, 0) == 0)          TrFile.Write("--|");
		            else                                TrFile.Write(string.Format("{0,2}|", F.GetShort(FieldPropertyCodes.MINWIDTH, 0)));
		            // The next cell is padding that keeps the row aligned with the header.
		            TrFile.Write("   |");
		            // Uppercase means the attribute is set and lowercase means it is clear, in the
		            // order display, protected, underline, blink, reverse.
		            TrFile.Write(F.HostAttribute.IsDisplay?"V":"v");
					TrFile.Write(F.HostAttribute.IsProtected?"P":"p");
					TrFile.Write(F.HostAttribute.IsUnderlined?"U":"u");
					TrFile.Write(F.HostAttribute.IsBlinking?"B":"b");
					TrFile.Write(F.HostAttribute.IsReverseImage?"R":"r");
					if (F.Link != null) TrFile.Write(string.Format("|{0,3}|", F.Link.Index));
					else TrFile.Write("|---|");
					if (F.Next != null) TrFile.Write(string.Format("{0,3}|", F.Next.Index));
					else TrFile.Write("---|");
					// These four padded cells fill the X, Y, CX and CY columns of the header.
					TrFile.Write("   |");
					TrFile.Write("   |");
					TrFile.Write("   |");
					TrFile.Write("   |");
					// The format word prints as four hex digits, for example 0x0020 prints as
					// 0020.
					TrFile.Write(string.Format("{0:X4}|", F.FieldFormatWord.ToUInt16()));

					// TEXTEX takes priority, then TEXT, then the field's own Text.
					string pStr = "\"" + F.GetText(FieldPropertyCodes.TEXTEX, F.GetText(FieldPropertyCodes.TEXT, F.Text)) + "\"";
					// Quoted text longer than 30 characters is cut to 26 characters plus an
					// ellipsis and a closing quote, for 30 characters in all; it is not cut when
					// character 29 is a quote.
					if (pStr.Length > 30 && pStr[29] != '\x0022')
						pStr = pStr.Substring(0, 26) + "...\"";
					TrFile.Write(pStr);

					// Each lookup passes the previous result as its default, so the last property
					// present wins: UNMODPICTUREEX, then PICTURE, then PICTUREEX.
					pStr  = F.GetText(FieldPropertyCodes.PICTUREEX, "");
					pStr  = F.GetText(FieldPropertyCodes.PICTURE, pStr);
					pStr  = F.GetText(FieldPropertyCodes.UNMODPICTUREEX, pStr);

					if (!string.IsNullOrEmpty(pStr)) TrFile.Write(",PIC="     + pStr);
					if (!string.IsNullOrEmpty(F.OA.Name)) TrFile.Write(",OANAME=" + F.OA.Name);
					// Each flag must match all of its mask bits, so multi-bit masks print only
					// when every bit is set.
					if ((F.Flags & FieldFlags.ORIGINAL) == FieldFlags.ORIGINAL)      TrFile.Write(",ORIGINAL");
					if ((F.Flags & FieldFlags.SPLIT) == FieldFlags.SPLIT)	  TrFile.Write(",SPLIT");
					if ((F.Flags & FieldFlags.ADDED) == FieldFlags.ADDED)			  TrFile.Write(",ADDED");
					if ((F.Flags & FieldFlags.EXTRACTLEVEL) == FieldFlags.EXTRACTLEVEL) TrFile.Write(",EXTRACTL");
					if ((F.Flags & FieldFlags.FILTERED) == FieldFlags.FILTERED)
						TrFile.Write(",FILTERED");
					if ((F.Flags & FieldFlags.IDENTIFIED) == FieldFlags.IDENTIFIED)				TrFile.Write(",IDENTIFIED");
					if ((F.Flags & FieldFlags.SECTION) == FieldFlags.SECTION)			  TrFile.Write(",SECTION");
					if ((F.Flags & FieldFlags.GROUP) == FieldFlags.GROUP)				  TrFile.Write(",GROUP");
					if ((F.Flags & FieldFlags.NOALIGN) == FieldFlags.NOALIGN)			  TrFile.Write(",NOALIGN");
					if ((F.Flags & FieldFlags.NORESIZE) == FieldFlags.NORESIZE)			  TrFile.Write(",NORESIZE");
					if ((F.Flags & FieldFlags.KNOWN) == FieldFlags.KNOWN)				  TrFile.Write(",KNOWN");
					if ((F.Flags & FieldFlags.SAMEROW) == FieldFlags.SAMEROW)			  TrFile.Write(",SAMEROW");
					if ((F.Flags & FieldFlags.DATE) == FieldFlags.DATE)				     TrFile.Write(",DATE");
					if ((F.Flags & FieldFlags.OVERLAP) == FieldFlags.OVERLAP)			    TrFile.Write(",OVERLAPPED");
					// The INPUTRECOG flag is printed under the label ALLNULLS.
					if ((F.Flags & FieldFlags.INPUTRECOG) == FieldFlags.INPUTRECOG)			 TrFile.Write(",ALLNULLS");
					if (F.HostAttribute.IsNoData) TrFile.Write(",NODATA");
					if (F.IsRightToLeft) TrFile.Write(",RTL");
					// A record number of zero is treated as absent and is not printed.
					int recnum = F.GetLong(FieldPropertyCodes.RT5RECNUM, 0);
					if (recnum != 0) TrFile.Write(",RECNUM:" + recnum.ToString());

					TrFile.WriteLine();
		        }
                TrFile.WriteLine("---+---+----+----+-+--+--+----+----+---+----+----+---+--+---+--+--+---+-----+---+---+---+---+---+---+----+----------------------------------------------------------------------------");
		    }
        }

		/// <summary>
		/// Write the presentation space to a trace file
		/// </summary>
		/// <param name="ps">Presentation space</param>
        internal static void TracePS(ixrinia.Communications.PresentationSpace ps) {
	        // This uses the SidDump category at its default level, separate from the field dump.
	        if (!DebugSingleton.IsLogCategoryEnabled(LogCategory.SidDump))     
		        return;

            using (TraceWriter TrFile = new TraceWriter(LogCategory.SidDump)) {

		        ps.Print(TrFile);

            }
        }

        #endregion
        #region Nested classes
		/// <summary>
		/// FilterAggregate - Filter aggregator
		/// </summary>
		private class FilterAggregate {
			/// <summary>	Our I filter reference 			    </summary>
			private IFilter m_Filter;
			/// <summary>	Our applied flag  			        </summary>
			private bool m_Applied;

			/// <summary>
			/// Initializes a new instance of the FilterAggregate class
			/// </summary>
			/// <param name="filter">	Specifies the filter to use (polymorphic)</param>
			public FilterAggregate(IFilter filter) {
				// A filter starts out not applied, and WasApplied is the only thing that sets the
				// flag.
				m_Filter = filter;
				m_Applied = false;
			}
			/// <summary>
			/// Filters this object
			/// </summary>
			/// <returns>
			/// An IFilter
			/// </returns>
			public IFilter Filter() { return m_Filter; }
			/// <summary>
			/// Query if 'this' is applied
			/// </summary>
			/// <returns>
			/// true if applied, false if not
			/// </returns>
			public bool IsApplied() { return m_Applied; }
			/// <summary>
			/// Was applied
			/// </summary>
			public void WasApplied() { m_Applied = true; }
		}

		#region FindInfo structure
		/// <summary>
		/// FindInfo - Find information block
		/// </summary>
		public struct FindInfo {
			/// <summary>	The text to find 					</summary>
			public string		Text;
			/// <summary>	Number of chars in the text to find	</summary>
			public int		TextLength;
			/// <summary>	Zero-based index of the start 		</summary>
			public int		StartIndex;
			/// <summary>	The find string  					</summary>
			public string		FindString;
			/// <summary>	Number of chars in the find string	</summary>
			public int		FindLength;
			/// <summary>	The is leading wildcard  			</summary>
			public bool		IsLeadingWildcard;
			/// <summary>	Indicates whether the trailing wildcard			</summary>
			public bool		IsTrailingWildcard;
			/// <summary>	The is case sensitive  				</summary>
			public bool		IsCaseSensitive;
			/// <summary>	The matched chars  					</summary>
			public char[]	MatchedChars;
			/// <summary>	Number of matched chars  			</summary>
			public int		MatchedLength;
			/// <summary>	The matched offset  				</summary>
			public int		MatchedOffset;
			/// <summary>	The replace string  				</summary>
			public string	ReplaceString;
			/// <summary>	Type of the replace  				</summary>
			public int		ReplaceType;
		}
		#endregion

		#region RowType enumeration
		/// <summary>
		/// RowType 
		/// </summary>
		private enum RowType {
			/// <summary>
			/// These numeric values are explicit, so reordering the members does not change them.
			/// </summary>
			Empty = 0,
			Unset = Empty,
			Option = 1,
			Dunno = 2,
			Used = 3,
			SubfileOption = 4,
			SubfileData = 5,
			SubfileMarker = 6,
			SubfileHeader = 7,
		}
		#endregion
		#endregion
    }
}
