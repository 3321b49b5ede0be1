namespace as400recio
{
	/// <summary>
	/// Record format QWHDRFFD of the DSPFFD output file (model QADSPFFD): one record per field
	/// of each record format of the file described. Character fields are text in the given
	/// CCSID; numeric fields are zoned decimal. The layout must match the host's model file.
	/// </summary>
	public class QWHDRFFDFormat : RecordFormat
	{
		/// <summary>
		/// Name, then length for text, or digits and decimal positions for zoned fields (a
		/// third entry marks a zoned field).
		/// </summary>
		private static readonly object[][] FIELDS =
		{
			new object[] { "WHFILE", 10 }, new object[] { "WHLIB", 10 }, new object[] { "WHCRTD", 7 },
			new object[] { "WHFTYP", 1 }, new object[] { "WHCNT", 5, 0 }, new object[] { "WHDTTM", 13 },
			new object[] { "WHNAME", 10 }, new object[] { "WHSEQ", 13 }, new object[] { "WHTEXT", 50 },
			new object[] { "WHFLDN", 5, 0 }, new object[] { "WHRLEN", 5, 0 }, new object[] { "WHFLDI", 10 },
			new object[] { "WHFLDE", 10 }, new object[] { "WHFOBO", 5, 0 }, new object[] { "WHIBO", 5, 0 },
			new object[] { "WHFLDB", 5, 0 }, new object[] { "WHFLDO", 2, 0 }, new object[] { "WHFLDP", 2, 0 },
			new object[] { "WHFTXT", 50 }, new object[] { "WHRCDE", 3, 0 }, new object[] { "WHRFIL", 10 },
			new object[] { "WHRLIB", 10 }, new object[] { "WHRFMT", 10 }, new object[] { "WHRFLD", 10 },
			new object[] { "WHCHD1", 20 }, new object[] { "WHCHD2", 20 }, new object[] { "WHCHD3", 20 },
			new object[] { "WHFLDT", 1 }, new object[] { "WHFIOB", 1 }, new object[] { "WHECDE", 2 },
			new object[] { "WHEWRD", 32 }, new object[] { "WHVCNE", 3, 0 }, new object[] { "WHNFLD", 5, 0 },
			new object[] { "WHNIND", 2, 0 }, new object[] { "WHSHFT", 1 }, new object[] { "WHALTY", 1 },
			new object[] { "WHALIS", 30 }, new object[] { "WHDFTL", 5, 0 }, new object[] { "WHDFT", 30 },
			new object[] { "WHCHRI", 1 }, new object[] { "WHCTNT", 1 }, new object[] { "WHFONT", 10 },
			new object[] { "WHCSWD", 3, 1 }, new object[] { "WHCSHI", 3, 1 }, new object[] { "WHBCNM", 10 },
			new object[] { "WHBCUH", 2, 0 }, new object[] { "WHMAP", 1 }, new object[] { "WHMAPS", 5, 0 },
			new object[] { "WHMAPL", 5, 0 }, new object[] { "WHSYSN", 8 }, new object[] { "WHRES1", 10 },
			new object[] { "WHSQLT", 1 }, new object[] { "WHHEX", 1 }, new object[] { "WHPNTS", 3, 0 },
			new object[] { "WHCCSID", 5, 0 }, new object[] { "WHFMT", 4 }, new object[] { "WHSEP", 1 },
			new object[] { "WHVARL", 1 }, new object[] { "WHALLC", 5, 0 }, new object[] { "WHNULL", 1 }
		};

		public QWHDRFFDFormat(int ccsid) : base("QWHDRFFD")
		{
			addFields(this, FIELDS, ccsid);
		}

		internal static void addFields(RecordFormat format, object[][] fields, int ccsid)
		{
			foreach (object[] field in fields)
			{
				var name = new CString((string)field[0]);
				if (field.Length == 3)
				{
					format.addFieldDescription(new ZonedDecimalFieldDescription(new AS400ZonedDecimal((int)field[1], (int)field[2]), name));
				}
				else
				{
					format.addFieldDescription(new CharacterFieldDescription(new AS400Text((int)field[1], ccsid, 'A'), name));
				}
			}
		}
	}
}
