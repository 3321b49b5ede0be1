namespace as400recio
{
	/// <summary>
	/// A character field (DDS type A), fixed or variable length. The CCSID is that of its AS400Text.
	/// </summary>
	public class CharacterFieldDescription : VariableLengthFieldDescription
	{
		public CharacterFieldDescription(AS400Text dataType, CString name) : base(dataType, name)
		{
			ccsid_ = Integer.toString(dataType.getCcsid());
		}
	}
}
