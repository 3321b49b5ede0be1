// Stand-in for Squirrel.IUpdateManager (Squirrel.Windows package, not served here): only the members
// ixrinia calls.
using System;
using System.Threading.Tasks;

namespace Squirrel
{
	public interface IUpdateManager : IDisposable
	{
		/// <summary>
		/// Looks for releases newer than the installed one.
		/// </summary>
		Task<UpdateInfo> CheckForUpdate(bool ignoreDeltaUpdates = false, Action<int> progress = null);

		/// <summary>
		/// Installs the newest release and returns it (the installed one when there is none newer).
		/// </summary>
		Task<ReleaseEntry> UpdateApp(Action<int> progress = null);
	}
}
