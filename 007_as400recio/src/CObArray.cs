namespace as400recio
{
	/// <summary>
	/// MFC-style array of CObject references, the backing store of Vector.
	/// </summary>
	public class CObArray : CArray<CObject>
	{
	}
}
