/*
 * Declares an internal, parameterless delegate type with no return value, visible only inside this
 * assembly.
 */
using System.Runtime.CompilerServices;

namespace ixrinia.RuntimeClient.Internal
{
	internal delegate void OnReloadSettingsHandler();

}
