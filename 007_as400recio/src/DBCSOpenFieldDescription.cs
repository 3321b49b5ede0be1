namespace as400recio
{
	/// <summary>
	/// A DBCS-open field (DDS type O): single-byte text with shifted double-byte parts. The CCSID is that of its AS400Text.
	/// </summary>
	public class DBCSOpenFieldDescription : VariableLengthFieldDescription
	{
		public DBCSOpenFieldDescription(AS400Text dataType, CString name) : base(dataType, name)
		{
			ccsid_ = Integer.toString(dataType.getCcsid());
		}
	}
}
