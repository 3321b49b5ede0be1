/*
 * Records where a script paused and why: the reason, the script name, the line and the position.
 */
using System;
using ixrinia.Runtime;

namespace ixrinia.WindowsScriptHost
{
	public struct BreakPointInfo
	{
		public BreakReason Reason;

		public String ScriptName;
		public uint Line;
		public uint Position;
	}
}
