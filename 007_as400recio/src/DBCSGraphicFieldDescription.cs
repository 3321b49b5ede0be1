namespace as400recio
{
	/// <summary>
	/// A DBCS-graphic field (DDS type G): double-byte text without shift characters. The CCSID is that of its AS400Text.
	/// </summary>
	public class DBCSGraphicFieldDescription : VariableLengthFieldDescription
	{
		public DBCSGraphicFieldDescription(AS400Text dataType, CString name) : base(dataType, name)
		{
			ccsid_ = Integer.toString(dataType.getCcsid());
		}
	}
}
