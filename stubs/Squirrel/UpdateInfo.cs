// Stand-in for Squirrel.UpdateInfo and Squirrel.ReleaseEntry (Squirrel.Windows package, not served
// here): only the members ixrinia reads.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Squirrel
{
	/// <summary>
	/// One release of the application.
	/// </summary>
	public class ReleaseEntry
	{
		public ReleaseEntry(string packageName, Version version)
		{
			PackageName = packageName;
			Version = version;
		}

		public string PackageName { get; }

		public Version Version { get; }
	}

	/// <summary>
	/// The installed release and those still to apply, oldest first.
	/// </summary>
	public class UpdateInfo
	{
		public UpdateInfo(ReleaseEntry currentlyInstalledVersion, IEnumerable<ReleaseEntry> releasesToApply)
		{
			CurrentlyInstalledVersion = currentlyInstalledVersion;
			ReleasesToApply = (releasesToApply ?? Enumerable.Empty<ReleaseEntry>()).ToList();
		}

		public ReleaseEntry CurrentlyInstalledVersion { get; }

		public List<ReleaseEntry> ReleasesToApply { get; }

		/// <summary>
		/// The release an update ends at: the newest to apply, else the installed one.
		/// </summary>
		public ReleaseEntry FutureReleaseEntry => ReleasesToApply.LastOrDefault() ?? CurrentlyInstalledVersion;
	}
}
