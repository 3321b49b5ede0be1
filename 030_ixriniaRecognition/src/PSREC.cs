using System.Runtime.InteropServices;

namespace ixrinia.Recognition
{
	/// <summary>
	/// Position at which text was extracted from map.
	/// </summary>

	[StructLayout(LayoutKind.Explicit, Size = 8)]
	public struct PSREC
	{
		/// <summary>
		/// Total number of bytes of PSREC.
		/// </summary>
		[FieldOffset(0)] public short sSize;

		/// <summary>
		/// Row position.
		/// </summary>
		[FieldOffset(2)] public short sRows;

		/// <summary>
		/// Column position.
		/// </summary>
		[FieldOffset(4)] public short sCols;

		/// <summary>
		/// Host cursor position at time of extract.
		/// </summary>
		[FieldOffset(6)] public short sCursor;
	}
}
