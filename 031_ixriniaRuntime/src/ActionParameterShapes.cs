using System;

namespace ixrinia.Runtime
{
	// The older ways of declaring actions and their parameters, still written by the actions of
	// ixrinia.Actions. The ActionParameterInfo and ActionInfo constructors map them onto the
	// current ActionParameterFlags / AF_ flag layout.

	/// <summary>
	/// How an older-style parameter is written: Numeric maps to an integer parameter and
	/// Expression to one with the expression builder; Text, ComputedText and None are plain text.
	/// The redirect bits have no counterpart in the current layout and are not kept.
	/// </summary>
	[Flags]
	public enum ActionParameterType : uint
	{
		None = 0,
		Text = 0x1,
		Numeric = 0x2,
		Expression = 0x4,
		ComputedText = 0x8,
		RedirectA = 0x10,
		NoRedirectA = 0x20
	}

	/// <summary>
	/// Whether an older-style parameter is read or written; maps to ActionParameterFlags.In/Out.
	/// </summary>
	public enum ParameterUsage : uint
	{
		Input = (uint)ActionParameterFlags.In,
		Output = (uint)ActionParameterFlags.Out
	}

	/// <summary>
	/// Editing capabilities of an older-style parameter, added to its flags.
	/// </summary>
	[Flags]
	public enum Capabilities : uint
	{
		None = 0
	}

	/// <summary>
	/// The group an older-style action is listed under. It is kept in the high byte of the action
	/// flags, clear of the AF_ bits.
	/// </summary>
	public enum ActionGroup : uint
	{
		Generic = 0x01000000,
		Logic = 0x02000000,
		Execution = 0x03000000,
		CommunicationsGeneric = 0x04000000,
		Database = 0x05000000
	}

	/// <summary>
	/// Older-style action flags. LimitedAvailability marks an action offered only in some
	/// products; it is a bit of its own and does not grant AF_AVAILSTD.
	/// </summary>
	[Flags]
	public enum ActionFlags : uint
	{
		None = 0,
		LimitedAvailability = 1 << 19
	}
}
