using System;

namespace ixrinia.RuntimeClient
{
	/// <summary>
	/// Bit flags; HideAll is ~0 so it also covers flags added later.
	/// </summary>
	[Flags]
	public enum HideToolbars
	{
		HideNone = 0,
		HideTitle = 1 << 0,
		HideMenu = 1 << 1,
		HideTool = 1 << 2,
		HideAni = 1 << 3,
		HideMacro = 1 << 4,
		HideFunctionKeys = 1 << 5,
		HideStatus = 1 << 6,
		HideTitleFullScreen = 1 << 7,
		HideMenuFullScreen = 1 << 8,
		HideFunctionKeysFullScreen = 1 << 9,
		HideStatusFullScreen = 1 << 10,
		// The tools that move and size a client: the SmartFrame (015) always hides them, its page places the clients.
		HideBoundsManipulationTools = 1 << 11,
		HideAll = ~0,
		None = HideNone
	}
}
