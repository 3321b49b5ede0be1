/*
 * Signature for a callback that takes no arguments and returns nothing.
 */
namespace ixrinia.RuntimeClient
{
	public delegate void CompletedEventHandler();
}
