/*
 * Defines options for issuing keys and the reordering direction used by editors.
 */
namespace ixrinia.ApplicationContext
{
	public enum IssueKeyOptions
	{
		WaitForScreen,
		DontWaitForScreen
	}

	public enum Direction
	{
		Up,
		Down
	}
}
