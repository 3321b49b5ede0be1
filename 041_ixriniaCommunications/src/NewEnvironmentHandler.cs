/*
 * Declares a delegate type that takes no arguments and returns nothing.
 */
using ixrinia.Objects;

namespace ixrinia.Communications
{
	public delegate void NewEnvironmentHandler();

}
