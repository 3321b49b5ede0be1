/*
 * Handler for a raw key event that returns a bool result.
 */
using ixrinia.Utilities;

namespace ixrinia.RuntimeClient
{
	public delegate bool RawKeyEventHandler(object sender, RawKeyEventArgs args);
}
