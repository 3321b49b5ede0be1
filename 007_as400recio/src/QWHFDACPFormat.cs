namespace as400recio
{
	/// <summary>
	/// Record format QWHFDACP of the DSPFD TYPE(*ACCPTH) output file (model QAFDACCP): one record
	/// per key field of each record format's access path (APNKYF key fields, names in APKEYF).
	/// The layout must match the host's model file.
	/// </summary>
	public class QWHFDACPFormat : RecordFormat
	{
		private static readonly object[][] FIELDS =
		{
			new object[] { "APRCEN", 1 }, new object[] { "APRDAT", 6 }, new object[] { "APRTIM", 6 },
			new object[] { "APFILE", 10 }, new object[] { "APLIB", 10 }, new object[] { "APFTYP", 1 },
			new object[] { "APFILA", 4 }, new object[] { "APMXD", 3 }, new object[] { "APFATR", 6 },
			new object[] { "APSYSN", 8 }, new object[] { "APASP", 3, 0 }, new object[] { "APRES", 4 },
			new object[] { "APMANT", 1 }, new object[] { "APUNIQ", 1 }, new object[] { "APKEYO", 1 },
			new object[] { "APSELO", 1 }, new object[] { "APACCP", 1 }, new object[] { "APNSCO", 5, 0 },
			new object[] { "APBOF", 10 }, new object[] { "APBOL", 10 }, new object[] { "APBOLF", 10 },
			new object[] { "APNKYF", 3, 0 }, new object[] { "APKEYF", 10 }, new object[] { "APKSEQ", 1 },
			new object[] { "APKSIN", 1 }, new object[] { "APKZD", 1 }, new object[] { "APKASQ", 1 }
		};

		public QWHFDACPFormat(int ccsid) : base("QWHFDACP")
		{
			QWHDRFFDFormat.addFields(this, FIELDS, ccsid);
		}
	}
}
