/*
 * Marks whether an open file was added or removed.
 */
namespace ixrinia.RuntimeClient
{
	public enum OpenFileChange
	{
		Added,
		Removed,
	}
}
