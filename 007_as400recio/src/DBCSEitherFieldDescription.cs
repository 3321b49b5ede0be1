namespace as400recio
{
	/// <summary>
	/// A DBCS-either field (DDS type E): all single-byte or all double-byte text. The CCSID is that of its AS400Text.
	/// </summary>
	public class DBCSEitherFieldDescription : VariableLengthFieldDescription
	{
		public DBCSEitherFieldDescription(AS400Text dataType, CString name) : base(dataType, name)
		{
			ccsid_ = Integer.toString(dataType.getCcsid());
		}
	}
}
