using ixrinia.Utilities;

namespace ixrinia.Runtime
{
	/// <summary>
	/// The runtime's extension forms of StringHelper.SkipSpaces (the index of the first character
	/// at or after startIndex that is neither a space nor a NUL) and StringHelper.TrimTrailing.
	/// </summary>
	internal static class StringExtensions
	{
		public static int SkipSpaces(this string text, int startIndex)
		{
			return StringHelper.SkipSpaces(text, startIndex);
		}

		public static string TrimTrailing(this string text, char c)
		{
			return StringHelper.TrimTrailing(text, c);
		}
	}
}
