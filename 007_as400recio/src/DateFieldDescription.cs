/*
 * Keeps a date field's DATFMT and DATSEP values beside the base field description. Getters return
 * a new CString built from the stored value, and setters store the given instance and refuse null.
 */
namespace as400recio
{
	/// <summary>
	/// A date field (DDS type L) held as text, with its DATFMT and DATSEP keywords.
	/// </summary>
	public class DateFieldDescription : FieldDescription
	{
		/// <summary>
		/// Default-constructed, so getDATFMT has a value to build from before any setter runs.
		/// </summary>
		private CString dateFormat_ = new CString();
		private CString dateSeparator_ = new CString();

		public DateFieldDescription(AS400Text dataType, CString name) : base(dataType, name)
		{
		}

		public CString getDATFMT()
		{
			return new CString(dateFormat_);
		}

		public CString getDATSEP()
		{
			return new CString(dateSeparator_);
		}

		public void setDATFMT(CString dateFormat)
		{
			dateFormat_ = dateFormat ?? throw new NullPointerException("dateFormat");
		}

		public void setDATSEP(CString dateSeparator)
		{
			dateSeparator_ = dateSeparator ?? throw new NullPointerException("dateSeparator");
		}

		/// <summary>
		/// Writes the default value held by the base class.
		/// </summary>
		public void setDFT(CString defaultValue)
		{
			defaultValue_ = defaultValue ?? throw new NullPointerException("defaultValue");
		}
	}
}
