/*
 * Flags for which save-prompt buttons are enabled; values can be combined.
 */
using System;

namespace ixrinia.RuntimeClient
{
	[Flags]
	public enum EnabledButtons
	{
		None = 0,
		Save = 1,
		DontSave = 2,
	}
}
