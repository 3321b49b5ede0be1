namespace as400recio
{
	/// <summary>
	/// A DBCS-only field (DDS type J): shifted double-byte text only. The CCSID is that of its AS400Text.
	/// </summary>
	public class DBCSOnlyFieldDescription : VariableLengthFieldDescription
	{
		public DBCSOnlyFieldDescription(AS400Text dataType, CString name) : base(dataType, name)
		{
			ccsid_ = Integer.toString(dataType.getCcsid());
		}
	}
}
