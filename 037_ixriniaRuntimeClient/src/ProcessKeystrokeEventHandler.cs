/*
 * Handler that takes a keystroke string and returns a bool result.
 */
namespace ixrinia.RuntimeClient
{
	public delegate bool ProcessKeystrokeEventHandler(string keystroke);
}
