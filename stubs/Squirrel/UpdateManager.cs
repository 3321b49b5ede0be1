// Stand-in for Squirrel.UpdateManager (Squirrel.Windows package, not served here). It downloads and
// applies nothing: every check finds the running release and no newer one, so no update is ever
// offered. RestartAppWhenExited starts the program again.
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace Squirrel
{
	public class UpdateManager : IUpdateManager
	{
		private readonly string m_ApplicationName;

		public UpdateManager(string urlOrPath, string applicationName = null, string rootDirectory = null)
		{
			UrlOrPath = urlOrPath;
			var entry = Assembly.GetEntryAssembly();
			m_ApplicationName = applicationName ?? entry?.GetName().Name ?? "application";
			RootDirectory = rootDirectory ?? AppDomain.CurrentDomain.BaseDirectory;
		}

		/// <summary>
		/// Where releases would be read from.
		/// </summary>
		public string UrlOrPath { get; }

		public string RootDirectory { get; }

		public Task<UpdateInfo> CheckForUpdate(bool ignoreDeltaUpdates = false, Action<int> progress = null)
		{
			progress?.Invoke(100);
			return Task.FromResult(new UpdateInfo(CurrentRelease(), null));
		}

		public Task<ReleaseEntry> UpdateApp(Action<int> progress = null)
		{
			progress?.Invoke(100);
			return Task.FromResult(CurrentRelease());
		}

		public void Dispose()
		{
		}

		/// <summary>
		/// Starts <paramref name="exeToStart"/> (a file name in the program's folder, by default the
		/// running program) with <paramref name="arguments"/> at once; the caller shuts this instance down
		/// right after (the real package waits for the exit).
		/// </summary>
		public static Task<Process> RestartAppWhenExited(string exeToStart = null, string arguments = null)
		{
			var exe = string.IsNullOrEmpty(exeToStart)
				? Process.GetCurrentProcess().MainModule.FileName
				: Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exeToStart);
			return Task.FromResult(Process.Start(new ProcessStartInfo(exe, arguments ?? string.Empty) { UseShellExecute = false }));
		}

		private ReleaseEntry CurrentRelease()
		{
			var version = Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(0, 0, 0);
			return new ReleaseEntry(m_ApplicationName, version);
		}
	}
}
