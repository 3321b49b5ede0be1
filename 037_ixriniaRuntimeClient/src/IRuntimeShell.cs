/*
 * Gives access to the runtime shell's menu model.
 */
using ixrinia.ApplicationContext;
using ixrinia.Communications;
using ixrinia.Utilities.UI;

namespace ixrinia.RuntimeClient
{
	public interface IRuntimeShell
	{
		IRuntimeMenusViewModel Menus { get; }
	}
}
