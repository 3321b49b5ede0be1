namespace as400recio
{
	/// <summary>
	/// MFC-style array of strings.
	/// </summary>
	public class CStringArray : CArray<CString>
	{
	}
}
