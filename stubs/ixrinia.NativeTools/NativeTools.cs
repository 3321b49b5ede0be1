// Stand-in for the native IDE tools (ixrinia.NativeTools, a C++/CLI assembly that is not in the tree):
// the three dialogs the IDE opens. Each tells the user that the tool is not part of this build and
// ends as a cancelled dialog.
using System;
using System.Windows.Forms;

namespace ixrinia.NativeTools
{
	internal static class NativeToolStandIn
	{
		internal static bool Show(IntPtr owner, string tool)
		{
			var text = tool + " is a native tool that is not part of this build.";
			if (owner != IntPtr.Zero)
			{
				MessageBox.Show(new WindowHandle(owner), text, tool, MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			else
			{
				MessageBox.Show(text, tool, MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			return false;
		}

		private class WindowHandle : IWin32Window
		{
			public WindowHandle(IntPtr handle) { Handle = handle; }
			public IntPtr Handle { get; }
		}
	}

	/// <summary>
	/// The deployment wizard (stand-in).
	/// </summary>
	public class DeploymentWizard
	{
		public bool ShowDialog()
		{
			return NativeToolStandIn.Show(IntPtr.Zero, "Deployment Wizard");
		}
	}

	/// <summary>
	/// Merges another repository into the solution's (stand-in).
	/// </summary>
	public class MergeRepository
	{
		public MergeRepository(string iniFile)
		{
			IniFile = iniFile;
		}

		public string IniFile { get; }

		public bool ShowDialog(IntPtr window)
		{
			return NativeToolStandIn.Show(window, "Merge Repository");
		}
	}

	/// <summary>
	/// Plays a recorded test against the solution (stand-in).
	/// </summary>
	public class TestPlayer
	{
		public TestPlayer(string iniFile)
		{
			IniFile = iniFile;
		}

		public string IniFile { get; }

		public bool ShowDialog(IntPtr window, string test)
		{
			return NativeToolStandIn.Show(window, "Test Player");
		}
	}
}
