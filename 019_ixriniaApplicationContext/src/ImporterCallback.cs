/*
 * Defines the import outcome kinds and the callback that reports each one with a message.
 */
namespace ixrinia.ApplicationContext
{
	public enum ImporterAction
	{
		Added,
		Updated,
		Removed
	}

	public delegate void ImporterCallback(ImporterAction action, string message);
}
